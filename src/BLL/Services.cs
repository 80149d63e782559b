using EMSPR.IBLL;
using EMSPR.Model;

namespace EMSPR.BLL
{
    public class Auth_AuthorizationService : BaseService<Auth_Authorization>, IAuth_AuthorizationService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_DelegationService : BaseService<Auth_Delegation>, IAuth_DelegationService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_External_User_ProfileService : BaseService<Auth_External_User_Profile>, IAuth_External_User_ProfileService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_Internal_User_ProfileService : BaseService<Auth_Internal_User_Profile>, IAuth_Internal_User_ProfileService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_MenuService : BaseService<Auth_Menu>, IAuth_MenuService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_RoleService : BaseService<Auth_Role>, IAuth_RoleService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_UserService : BaseService<Auth_User>, IAuth_UserService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Auth_User_RelationService : BaseService<Auth_User_Relation>, IAuth_User_RelationService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_AgreementService : BaseService<Base_Agreement>, IBase_AgreementService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Agreement_DetailService : BaseService<Base_Agreement_Detail>, IBase_Agreement_DetailService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_BranchService : BaseService<Base_Branch>, IBase_BranchService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Branch_CodeService : BaseService<Base_Branch_Code>, IBase_Branch_CodeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_CityService : BaseService<Base_City>, IBase_CityService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_City_Main_OfficeService : BaseService<Base_City_Main_Office>, IBase_City_Main_OfficeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_City_OMService : BaseService<Base_City_OM>, IBase_City_OMService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_DI_Basic_InfoService : BaseService<Base_DI_Basic_Info>, IBase_DI_Basic_InfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_DictionaryService : BaseService<Base_Dictionary>, IBase_DictionaryService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_DivisionService : BaseService<Base_Division>, IBase_DivisionService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_End_UserService : BaseService<Base_End_User>, IBase_End_UserService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Gross_MarginService : BaseService<Base_Gross_Margin>, IBase_Gross_MarginService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_HolidayService : BaseService<Base_Holiday>, IBase_HolidayService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_KeyAccountService : BaseService<Base_KeyAccount>, IBase_KeyAccountService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_LoAService : BaseService<Base_LoA>, IBase_LoAService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_LoA_PGService : BaseService<Base_LoA_PG>, IBase_LoA_PGService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_MLFBService : BaseService<Base_MLFB>, IBase_MLFBService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_MLFB_MDService : BaseService<Base_MLFB_MD>, IBase_MLFB_MDService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_MLFB_Vendor_ContactService : BaseService<Base_MLFB_Vendor_Contact>, IBase_MLFB_Vendor_ContactService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_MailService : BaseService<Base_Mail>, IBase_MailService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Main_Office_RegionService : BaseService<Base_Main_Office_Region>, IBase_Main_Office_RegionService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Main_Office_Region_DGService : BaseService<Base_Main_Office_Region_DG>, IBase_Main_Office_Region_DGService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_OEM_Biz_DetailService : BaseService<Base_OEM_Biz_Detail>, IBase_OEM_Biz_DetailService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_OEM_Business_ScopeService : BaseService<Base_OEM_Business_Scope>, IBase_OEM_Business_ScopeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_OEM_ListService : BaseService<Base_OEM_List>, IBase_OEM_ListService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_PAB_Basic_InfoService : BaseService<Base_PAB_Basic_Info>, IBase_PAB_Basic_InfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_PGListService : BaseService<Base_PGList>, IBase_PGListService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Product_GroupService : BaseService<Base_Product_Group>, IBase_Product_GroupService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_ProvinceService : BaseService<Base_Province>, IBase_ProvinceService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Region_CodeService : BaseService<Base_Region_Code>, IBase_Region_CodeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_SGA_Quota_RecordService : BaseService<Base_SGA_Quota_Record>, IBase_SGA_Quota_RecordService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sold_ToService : BaseService<Base_Sold_To>, IBase_Sold_ToService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sold_To_ContactService : BaseService<Base_Sold_To_Contact>, IBase_Sold_To_ContactService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sold_To_Regional_BAService : BaseService<Base_Sold_To_Regional_BA>, IBase_Sold_To_Regional_BAService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sold_To_SalesService : BaseService<Base_Sold_To_Sales>, IBase_Sold_To_SalesService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sold_To_Ship_To_MappingService : BaseService<Base_Sold_To_Ship_To_Mapping>, IBase_Sold_To_Ship_To_MappingService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Sys_ParameterService : BaseService<Base_Sys_Parameter>, IBase_Sys_ParameterService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_Transfer_HistoryService : BaseService<Base_Transfer_History>, IBase_Transfer_HistoryService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_VBEZService : BaseService<Base_VBEZ>, IBase_VBEZService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Base_View_ManagementService : BaseService<Base_View_Management>, IBase_View_ManagementService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class COM_EmailNoticeService : BaseService<COM_EmailNotice>, ICOM_EmailNoticeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class DG_PG1_PG2_MappingService : BaseService<DG_PG1_PG2_Mapping>, IDG_PG1_PG2_MappingService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class DG_Project_Change_LogService : BaseService<DG_Project_Change_Log>, IDG_Project_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class FS_FileManagerService : BaseService<FS_FileManager>, IFS_FileManagerService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_CommentsService : BaseService<Proc_Comments>, IProc_CommentsService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_DG_Project_CPInfo_DTService : BaseService<Proc_DG_Project_CPInfo_DT>, IProc_DG_Project_CPInfo_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_DG_Project_EPCInfo_DTService : BaseService<Proc_DG_Project_EPCInfo_DT>, IProc_DG_Project_EPCInfo_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_DG_Project_PGInfo_DTService : BaseService<Proc_DG_Project_PGInfo_DT>, IProc_DG_Project_PGInfo_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_DG_Project_RegistryService : BaseService<Proc_DG_Project_Registry>, IProc_DG_Project_RegistryService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_DG_Project_Registry_DTService : BaseService<Proc_DG_Project_Registry_DT>, IProc_DG_Project_Registry_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_ForecastService : BaseService<Proc_Forecast>, IProc_ForecastService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Forecast_FrozenService : BaseService<Proc_Forecast_Frozen>, IProc_Forecast_FrozenService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_OfferService : BaseService<Proc_Offer>, IProc_OfferService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Offer_DTService : BaseService<Proc_Offer_DT>, IProc_Offer_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Offer_WinService : BaseService<Proc_Offer_Win>, IProc_Offer_WinService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_OrderService : BaseService<Proc_Order>, IProc_OrderService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Order_DTService : BaseService<Proc_Order_DT>, IProc_Order_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pab_BathOrderService : BaseService<Proc_Pab_BathOrder>, IProc_Pab_BathOrderService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pab_OrderService : BaseService<Proc_Pab_Order>, IProc_Pab_OrderService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pab_Order_DTService : BaseService<Proc_Pab_Order_DT>, IProc_Pab_Order_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pab_Product_Change_LogService : BaseService<Proc_Pab_Product_Change_Log>, IProc_Pab_Product_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pab_Ship_ReceiveService : BaseService<Proc_Pab_Ship_Receive>, IProc_Pab_Ship_ReceiveService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pre_OrderService : BaseService<Proc_Pre_Order>, IProc_Pre_OrderService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Pre_Order_DTService : BaseService<Proc_Pre_Order_DT>, IProc_Pre_Order_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Project_Change_LogService : BaseService<Proc_Project_Change_Log>, IProc_Project_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Project_RegistryService : BaseService<Proc_Project_Registry>, IProc_Project_RegistryService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Project_Registry_DTService : BaseService<Proc_Project_Registry_DT>, IProc_Project_Registry_DTService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_Project_Registry_TempService : BaseService<Proc_Project_Registry_Temp>, IProc_Project_Registry_TempService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class Proc_SOService : BaseService<Proc_SO>, IProc_SOService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class TASKSEND_TEMPService : BaseService<TASKSEND_TEMP>, ITASKSEND_TEMPService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_AttachmentService : BaseService<V_Attachment>, IV_AttachmentService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Auth_RoleService : BaseService<V_Auth_Role>, IV_Auth_RoleService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_AgreementService : BaseService<V_Base_Agreement>, IV_Base_AgreementService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_BranchService : BaseService<V_Base_Branch>, IV_Base_BranchService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_City_Main_OfficeService : BaseService<V_Base_City_Main_Office>, IV_Base_City_Main_OfficeService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_City_OMService : BaseService<V_Base_City_OM>, IV_Base_City_OMService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_DI_Basic_InfoService : BaseService<V_Base_DI_Basic_Info>, IV_Base_DI_Basic_InfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_LoAService : BaseService<V_Base_LoA>, IV_Base_LoAService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_MLFB_Vendor_ContactService : BaseService<V_Base_MLFB_Vendor_Contact>, IV_Base_MLFB_Vendor_ContactService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_MailService : BaseService<V_Base_Mail>, IV_Base_MailService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_Main_Office_RegionService : BaseService<V_Base_Main_Office_Region>, IV_Base_Main_Office_RegionService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_Main_Office_Region_DGService : BaseService<V_Base_Main_Office_Region_DG>, IV_Base_Main_Office_Region_DGService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Base_PAB_Basic_InfoService : BaseService<V_Base_PAB_Basic_Info>, IV_Base_PAB_Basic_InfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_DG_Change_LogService : BaseService<V_DG_Change_Log>, IV_DG_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_DG_Product_Change_LogService : BaseService<V_DG_Product_Change_Log>, IV_DG_Product_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Pab_Product_Change_LogService : BaseService<V_Pab_Product_Change_Log>, IV_Pab_Product_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Proc_Forecast_QtyService : BaseService<V_Proc_Forecast_Qty>, IV_Proc_Forecast_QtyService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Proc_Forecast_VolService : BaseService<V_Proc_Forecast_Vol>, IV_Proc_Forecast_VolService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Project_Change_LogService : BaseService<V_Project_Change_Log>, IV_Project_Change_LogService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Project_RegistryService : BaseService<V_Project_Registry>, IV_Project_RegistryService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_Project_TaskService : BaseService<V_Project_Task>, IV_Project_TaskService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_ShipTOInfoService : BaseService<V_ShipTOInfo>, IV_ShipTOInfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class V_User_InfoService : BaseService<V_User_Info>, IV_User_InfoService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_AttachmentService : BaseService<WF_Attachment>, IWF_AttachmentService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_DefinitionService : BaseService<WF_Definition>, IWF_DefinitionService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_Definition_HistService : BaseService<WF_Definition_Hist>, IWF_Definition_HistService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_Predefined_NodesService : BaseService<WF_Predefined_Nodes>, IWF_Predefined_NodesService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_Tech_ReviewService : BaseService<WF_Tech_Review>, IWF_Tech_ReviewService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class WF_Tech_Review_HisService : BaseService<WF_Tech_Review_His>, IWF_Tech_Review_HisService {     public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
    public class dic_countryService : BaseService<dic_country>, Idic_countryService { }
}
