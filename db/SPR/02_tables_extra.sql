-- Columns the code's SQL names on entity tables that the entity classes do not carry.
ALTER TABLE [dbo].[Auth_Delegation] ADD [Delegate Person] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Auth_Internal_User_Profile] ADD [Is_Valid] bit NULL
GO
ALTER TABLE [dbo].[Auth_Internal_User_Profile] ADD [Tel] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Auth_Internal_User_Profile] ADD [Department] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Auth_External_User_Profile] ADD [Tel] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Di_Name_En] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Address_Cn] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Address_En] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [CNOC_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Duty_Saler_ID] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Region_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Registration_City_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Status] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_DI_Basic_Info] ADD [Tip_Di_Number] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [Address] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [EN_Address] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [CNOC_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [City_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [Duty_Sales_ID] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [Office_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [Region_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [SAP_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Base_PAB_Basic_Info] ADD [Status] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[COM_EmailNotice] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[COM_EmailNotice] ADD [CC_UserCode] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[COM_EmailNotice] ADD [Create_On] datetime NULL
GO
ALTER TABLE [dbo].[Base_Holiday] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Comments] ADD [Invited_By] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Comments] ADD [View_List] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Comments] ADD [Content] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_CPInfo_DT] ADD [CPNameCN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_CPInfo_DT] ADD [CPNameEN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [EPCNameCN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [EPCNameEN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [EPCAddress] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [Province_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [Province_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] ADD [City_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_PGInfo_DT] ADD [PG0] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_PGInfo_DT] ADD [PG1] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_PGInfo_DT] ADD [Volume] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Project_Address] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Province_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [End_User_Name_CN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Level_4_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Level_4_Code_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Distributor_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [SI_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Win_Rate] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Cur_Project_Volume] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Init_Project_Volume] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Sales_Comments] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [OA_Comments] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Project_Nation] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Project_Country] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Involved_Sales_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [IS_Distributor_Involved] bit NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Applicant] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Applicant_Type] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Org1] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Org2] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [End_User_No] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [End_User_Name_EN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [End_User_Name_CN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Pab_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Pab_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Di_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Name_EN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Branch_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Province] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_City] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Address_EN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Address_CN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Contact] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Sold_To_Tel] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [EPC_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Requested_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Reason] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Currency] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Total_Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Est_Bidding_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Est_OI_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Est_Delivery_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [DAMEX_File_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_Cdd] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Cdd_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Cdd_Choice] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Cdd_Expire_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_Win] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_Bonus] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Bonus_Type] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_PK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_HK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Is_SK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [PK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [HK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [SK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [Process_End_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [A_Grade] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [GA_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [GA_Currency] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Gross_Margin_After_SGA] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [HK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [HK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [SK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [SK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [PK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [PK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Description] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Qty] int NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Standard_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Initial_Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Approval_Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Total_List_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Total_Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Gross_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Standard] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_Win] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Offer_Win] ADD [WinLossUpdatedOn] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [End_User_No] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [End_User_Name_EN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [End_User_Name_CN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Pab_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Pab_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Di_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Name_EN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Branch_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Province] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_City] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Address_EN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Address_CN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Contact] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Sold_To_Tel] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [EPC_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Order_Requet_Type] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Requested_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Reason] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Currency] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Total_Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Est_Bidding_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Est_OI_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Est_Delivery_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Valid_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [DAMEX_File_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Is_Cdd] bit NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Cdd_NO] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Cdd_Expire_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Is_Bonus] bit NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Bonus_Type] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Is_PK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Is_HK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Is_SK] bit NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [PK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [HK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [SK_Profit] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [SO_No] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [SO_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Name_CN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Name_EN] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Province] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_City] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Address_EN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Address_CN] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Contact] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Ship_To_Tel] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Order_Tech_Status] int NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Order_Tech_Zip_Location] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [COC_Action_Status] int NULL
GO
ALTER TABLE [dbo].[Proc_Order] ADD [Customer_Action_Status] int NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Approval_Qty] int NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [A_Grade] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [GA_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [GA_Currency] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Offer_Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Gross_Margin_After_SGA] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [HK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [HK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [SK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [SK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [PK_Cost] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [PK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Qty] int NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Standard_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Initial_Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Approval_Special_Discount_Off] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Total_List_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Total_Net_Price] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Gross_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Id] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Comments] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Comments_Closed] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Is_Top_Pab] bit NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Top_Date_Pab] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Is_Top_Dis] bit NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Top_Date_Dis] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Staus8_Date] datetime NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Status8_UserName] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Status8_RoleName] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Pre_Order] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Pre_Order] ADD [Sales_BA_Name] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Pre_Order] ADD [BDM_Name] nvarchar(200) NULL
GO
-- Project_NO is numbered by the database when a project is first saved (the code reads it right after
-- the insert); the generated table cannot say so, so the table is made again here with its extra columns.
DROP TABLE [dbo].[Proc_Project_Registry]
GO
CREATE TABLE [dbo].[Proc_Project_Registry] (
    [Applicant] nvarchar(max) NULL,
    [BDM] nvarchar(max) NULL,
    [City_Code] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_Date] datetime NULL,
    [FORMID] uniqueidentifier NULL,
    [Incident] int NULL,
    [Level_4_Code] nvarchar(max) NULL,
    [Modified_By] int NULL,
    [Modified_Date] datetime NULL,
    [ProcessName] nvarchar(max) NULL,
    [Project_NO] int IDENTITY(1,1) NOT NULL,
    [Project_Name_CN] nvarchar(max) NULL,
    [Project_Name_EN] nvarchar(max) NULL,
    [Project_Source] int NULL,
    [Project_Source_NO] nvarchar(max) NULL,
    [Project_Status] nvarchar(max) NULL,
    [RBD] nvarchar(max) NULL,
    [Status] int NULL,
    [Valid_Date] datetime NULL,
    [Delivery_Term] nvarchar(max) NULL,
    [Is_Special] bit NULL,
    [Main_Office_ID] nvarchar(max) NULL,
    [OM] nvarchar(max) NULL,
    [Province_Code] nvarchar(max) NULL,
    [RGM] nvarchar(max) NULL,
    [Region_ID] nvarchar(max) NULL,
    [WF_Definition_ID] int NULL,
    [ID] int NULL,
    [Org1] nvarchar(200) NULL,
    [Org2] nvarchar(200) NULL,
    [Cusomer_NO] nvarchar(200) NULL,
    [End_User_Name_CN] nvarchar(200) NULL,
    [Pab_List] nvarchar(4000) NULL,
    [Potential_Volume] decimal(18,4) NULL,
    [Product_Line] nvarchar(200) NULL,
    [Win_Rate] nvarchar(200) NULL,
    [Bidding_Date] datetime NULL,
    [Approved_Date] datetime NULL
)
GO
ALTER TABLE [dbo].[Proc_SO] ADD [SO_Date] datetime NULL
GO
ALTER TABLE [dbo].[WF_Tech_Review_His] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
-- Tables the code's SQL names that have no entity class.
CREATE TABLE [dbo].[WF_Instance_Audit] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WF_Definition_ID] int NULL,
    [Version] int NULL,
    [Node1] nvarchar(max) NULL, [Node2] nvarchar(max) NULL, [Node3] nvarchar(max) NULL, [Node4] nvarchar(max) NULL,
    [Node5] nvarchar(max) NULL, [Node6] nvarchar(max) NULL, [Node7] nvarchar(max) NULL, [Node8] nvarchar(max) NULL,
    [Node9] nvarchar(max) NULL, [Node10] nvarchar(max) NULL, [Node11] nvarchar(max) NULL, [Node12] nvarchar(max) NULL,
    [Node13] nvarchar(max) NULL, [Node14] nvarchar(max) NULL, [Node15] nvarchar(max) NULL, [Node16] nvarchar(max) NULL,
    [Node17] nvarchar(max) NULL, [Node18] nvarchar(max) NULL, [Node19] nvarchar(max) NULL, [Node20] nvarchar(max) NULL,
    [SPR_Type] nvarchar(200) NULL,
    [Org1] nvarchar(200) NULL,
    [Org2] nvarchar(200) NULL,
    [Region] nvarchar(200) NULL,
    [Office] nvarchar(200) NULL,
    [Branch] nvarchar(200) NULL,
    [Sold_To] nvarchar(200) NULL,
    [Special_Agreement_NO] nvarchar(200) NULL,
    [Sales_Login_ID] nvarchar(200) NULL,
    [Project_Type] nvarchar(200) NULL,
    [OEM_Type] nvarchar(200) NULL,
    [Key_Account] nvarchar(200) NULL,
    [PG0] nvarchar(200) NULL, [PG1] nvarchar(200) NULL, [PG2] nvarchar(200) NULL, [PG3] nvarchar(200) NULL,
    [Incident] int NULL,
    [FormID] uniqueidentifier NULL,
    [ProcessName] nvarchar(200) NULL,
    [Is_Manual_Changed] bit NULL,
    [Create_By] nvarchar(200) NULL,
    [Create_On] datetime NULL,
    [Update_By] nvarchar(200) NULL,
    [Update_On] datetime NULL
)
GO
CREATE TABLE [dbo].[ReportTemplate] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RptType] nvarchar(100) NULL,
    [FiledName] nvarchar(200) NULL,
    [ShowName] nvarchar(200) NULL,
    [OrderBy] int NULL
)
GO
CREATE TABLE [dbo].[ReportTemplateByUser] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RptType] nvarchar(100) NULL,
    [FiledName] nvarchar(200) NULL,
    [UserRole] nvarchar(100) NULL,
    [iShow] int NULL
)
GO
CREATE TABLE [dbo].[Base_Serial_No] (
    [Type] nvarchar(100) NOT NULL,
    [Head] nvarchar(200) NOT NULL,
    [Serial_No] int NULL
)
GO
CREATE TABLE [dbo].[Base_Accessories] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PG0] nvarchar(200) NULL, [PG1] nvarchar(200) NULL, [PG2] nvarchar(200) NULL, [PG3] nvarchar(200) NULL,
    [PG4] nvarchar(200) NULL, [PG5] nvarchar(200) NULL, [PG6] nvarchar(200) NULL, [PG7] nvarchar(200) NULL
)
GO
CREATE TABLE [dbo].[Base_Branch_Code_TrustCustomer] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CustomerNo] nvarchar(200) NULL,
    [IsValid] bit NULL
)
GO
CREATE TABLE [dbo].[Base_Gross_Margin] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Gross_Margin] decimal(18,4) NULL,
    [SGA] decimal(18,4) NULL
)
GO
CREATE TABLE [dbo].[Base_PG3_Gross_Margin] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PG3] nvarchar(200) NULL,
    [Product_Source] nvarchar(200) NULL,
    [Gross_Margin_ID] int NULL
)
GO
CREATE TABLE [dbo].[Base_MLFB_Change_Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MLFB_NO] nvarchar(200) NULL,
    [MLFB] nvarchar(200) NULL,
    [Modify_Element] nvarchar(200) NULL,
    [Original_Data] nvarchar(max) NULL,
    [New_Data] nvarchar(max) NULL,
    [Modify_Date] datetime NULL,
    [Tigger] bit NULL,
    [Org1] nvarchar(200) NULL,
    [Org2] nvarchar(200) NULL
)
GO
CREATE TABLE [dbo].[Base_Sold_To_Branch_Code] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Customer_NO] nvarchar(200) NULL,
    [Branch_Code_NO] nvarchar(200) NULL,
    [Branch_Name] nvarchar(200) NULL
)
GO
CREATE TABLE [dbo].[Base_Transfer_History] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Entity_NO] nvarchar(200) NULL,
    [Entity_Type] nvarchar(200) NULL,
    [Orginal_Applicant_Name] nvarchar(200) NULL,
    [Current_Applicant_Name] nvarchar(200) NULL,
    [Create_By] nvarchar(200) NULL,
    [Create_On] datetime NULL,
    [Update_By] nvarchar(200) NULL,
    [Update_On] datetime NULL
)
GO
CREATE TABLE [dbo].[TruestedCustomer] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DamexE_ID] nvarchar(200) NULL,
    [Customer_NO] nvarchar(200) NULL,
    [End_User_Name_CN] nvarchar(200) NULL,
    [Ship_To_Code] nvarchar(200) NULL,
    [Active_Time] datetime NULL,
    [Inactive_Time] datetime NULL,
    [Is_Valid] bit NULL
)
GO
CREATE TABLE [dbo].[Proc_Pab_Distributor] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PAB_NO] nvarchar(200) NULL,
    [Dis_NO] nvarchar(200) NULL,
    [Sold_To_Branch_Code] nvarchar(200) NULL,
    [Is_Valid] bit NULL,
    [Is_Deleted] bit NULL,
    [Is_3PA] bit NULL,
    [IsGroup] bit NULL,
    [Start_Date] datetime NULL,
    [End_Date] datetime NULL,
    [Created_Date] datetime NULL,
    [Updated_Date] datetime NULL
)
GO
