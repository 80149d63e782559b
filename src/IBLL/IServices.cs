namespace EMSPR.IBLL
{
    public interface IAuth_AuthorizationService : IBaseService<Model.Auth_Authorization> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_DelegationService : IBaseService<Model.Auth_Delegation> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_External_User_ProfileService : IBaseService<Model.Auth_External_User_Profile> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_Internal_User_ProfileService : IBaseService<Model.Auth_Internal_User_Profile> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_MenuService : IBaseService<Model.Auth_Menu> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_RoleService : IBaseService<Model.Auth_Role> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_UserService : IBaseService<Model.Auth_User> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IAuth_User_RelationService : IBaseService<Model.Auth_User_Relation> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_AgreementService : IBaseService<Model.Base_Agreement> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Agreement_DetailService : IBaseService<Model.Base_Agreement_Detail> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_BranchService : IBaseService<Model.Base_Branch> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Branch_CodeService : IBaseService<Model.Base_Branch_Code> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_CityService : IBaseService<Model.Base_City> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_City_Main_OfficeService : IBaseService<Model.Base_City_Main_Office> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_City_OMService : IBaseService<Model.Base_City_OM> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_DI_Basic_InfoService : IBaseService<Model.Base_DI_Basic_Info> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_DictionaryService : IBaseService<Model.Base_Dictionary> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_DivisionService : IBaseService<Model.Base_Division> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_End_UserService : IBaseService<Model.Base_End_User> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Gross_MarginService : IBaseService<Model.Base_Gross_Margin> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_HolidayService : IBaseService<Model.Base_Holiday> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_KeyAccountService : IBaseService<Model.Base_KeyAccount> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_LoAService : IBaseService<Model.Base_LoA> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_LoA_PGService : IBaseService<Model.Base_LoA_PG> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_MLFBService : IBaseService<Model.Base_MLFB> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_MLFB_MDService : IBaseService<Model.Base_MLFB_MD> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_MLFB_Vendor_ContactService : IBaseService<Model.Base_MLFB_Vendor_Contact> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_MailService : IBaseService<Model.Base_Mail> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Main_Office_RegionService : IBaseService<Model.Base_Main_Office_Region> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Main_Office_Region_DGService : IBaseService<Model.Base_Main_Office_Region_DG> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_OEM_Biz_DetailService : IBaseService<Model.Base_OEM_Biz_Detail> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_OEM_Business_ScopeService : IBaseService<Model.Base_OEM_Business_Scope> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_OEM_ListService : IBaseService<Model.Base_OEM_List> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_PAB_Basic_InfoService : IBaseService<Model.Base_PAB_Basic_Info> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_PGListService : IBaseService<Model.Base_PGList> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Product_GroupService : IBaseService<Model.Base_Product_Group> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_ProvinceService : IBaseService<Model.Base_Province> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Region_CodeService : IBaseService<Model.Base_Region_Code> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_SGA_Quota_RecordService : IBaseService<Model.Base_SGA_Quota_Record> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sold_ToService : IBaseService<Model.Base_Sold_To> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sold_To_ContactService : IBaseService<Model.Base_Sold_To_Contact> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sold_To_Regional_BAService : IBaseService<Model.Base_Sold_To_Regional_BA> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sold_To_SalesService : IBaseService<Model.Base_Sold_To_Sales> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sold_To_Ship_To_MappingService : IBaseService<Model.Base_Sold_To_Ship_To_Mapping> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Sys_ParameterService : IBaseService<Model.Base_Sys_Parameter> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_Transfer_HistoryService : IBaseService<Model.Base_Transfer_History> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_VBEZService : IBaseService<Model.Base_VBEZ> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IBase_View_ManagementService : IBaseService<Model.Base_View_Management> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface ICOM_EmailNoticeService : IBaseService<Model.COM_EmailNotice> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IDG_PG1_PG2_MappingService : IBaseService<Model.DG_PG1_PG2_Mapping> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IDG_Project_Change_LogService : IBaseService<Model.DG_Project_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IFS_FileManagerService : IBaseService<Model.FS_FileManager> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_CommentsService : IBaseService<Model.Proc_Comments> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_DG_Project_CPInfo_DTService : IBaseService<Model.Proc_DG_Project_CPInfo_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_DG_Project_EPCInfo_DTService : IBaseService<Model.Proc_DG_Project_EPCInfo_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_DG_Project_PGInfo_DTService : IBaseService<Model.Proc_DG_Project_PGInfo_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_DG_Project_RegistryService : IBaseService<Model.Proc_DG_Project_Registry> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_DG_Project_Registry_DTService : IBaseService<Model.Proc_DG_Project_Registry_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_ForecastService : IBaseService<Model.Proc_Forecast> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Forecast_FrozenService : IBaseService<Model.Proc_Forecast_Frozen> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_OfferService : IBaseService<Model.Proc_Offer> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Offer_DTService : IBaseService<Model.Proc_Offer_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Offer_WinService : IBaseService<Model.Proc_Offer_Win> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_OrderService : IBaseService<Model.Proc_Order> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Order_DTService : IBaseService<Model.Proc_Order_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pab_BathOrderService : IBaseService<Model.Proc_Pab_BathOrder> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pab_OrderService : IBaseService<Model.Proc_Pab_Order> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pab_Order_DTService : IBaseService<Model.Proc_Pab_Order_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pab_Product_Change_LogService : IBaseService<Model.Proc_Pab_Product_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pab_Ship_ReceiveService : IBaseService<Model.Proc_Pab_Ship_Receive> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pre_OrderService : IBaseService<Model.Proc_Pre_Order> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Pre_Order_DTService : IBaseService<Model.Proc_Pre_Order_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Project_Change_LogService : IBaseService<Model.Proc_Project_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Project_RegistryService : IBaseService<Model.Proc_Project_Registry> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Project_Registry_DTService : IBaseService<Model.Proc_Project_Registry_DT> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_Project_Registry_TempService : IBaseService<Model.Proc_Project_Registry_Temp> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IProc_SOService : IBaseService<Model.Proc_SO> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface ITASKSEND_TEMPService : IBaseService<Model.TASKSEND_TEMP> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_AttachmentService : IBaseService<Model.V_Attachment> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Auth_RoleService : IBaseService<Model.V_Auth_Role> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_AgreementService : IBaseService<Model.V_Base_Agreement> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_BranchService : IBaseService<Model.V_Base_Branch> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_City_Main_OfficeService : IBaseService<Model.V_Base_City_Main_Office> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_City_OMService : IBaseService<Model.V_Base_City_OM> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_DI_Basic_InfoService : IBaseService<Model.V_Base_DI_Basic_Info> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_LoAService : IBaseService<Model.V_Base_LoA> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_MLFB_Vendor_ContactService : IBaseService<Model.V_Base_MLFB_Vendor_Contact> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_MailService : IBaseService<Model.V_Base_Mail> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_Main_Office_RegionService : IBaseService<Model.V_Base_Main_Office_Region> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_Main_Office_Region_DGService : IBaseService<Model.V_Base_Main_Office_Region_DG> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Base_PAB_Basic_InfoService : IBaseService<Model.V_Base_PAB_Basic_Info> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_DG_Change_LogService : IBaseService<Model.V_DG_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_DG_Product_Change_LogService : IBaseService<Model.V_DG_Product_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Pab_Product_Change_LogService : IBaseService<Model.V_Pab_Product_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Proc_Forecast_QtyService : IBaseService<Model.V_Proc_Forecast_Qty> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Proc_Forecast_VolService : IBaseService<Model.V_Proc_Forecast_Vol> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Project_Change_LogService : IBaseService<Model.V_Project_Change_Log> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Project_RegistryService : IBaseService<Model.V_Project_Registry> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_Project_TaskService : IBaseService<Model.V_Project_Task> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_ShipTOInfoService : IBaseService<Model.V_ShipTOInfo> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IV_User_InfoService : IBaseService<Model.V_User_Info> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_AttachmentService : IBaseService<Model.WF_Attachment> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_DefinitionService : IBaseService<Model.WF_Definition> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_Definition_HistService : IBaseService<Model.WF_Definition_Hist> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_Predefined_NodesService : IBaseService<Model.WF_Predefined_Nodes> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_Tech_ReviewService : IBaseService<Model.WF_Tech_Review> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface IWF_Tech_Review_HisService : IBaseService<Model.WF_Tech_Review_His> {     public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
    public interface Idic_countryService : IBaseService<Model.dic_country> { }
}
