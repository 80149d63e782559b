CREATE TABLE [dbo].[Auth_Authorization] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Object_ID] int NULL,
    [Object_Type] int NULL,
    [Resource_ID] int NULL,
    [Resource_Type] int NULL
)
GO

CREATE TABLE [dbo].[Auth_Delegation] (
    [Approver] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Delegate Person] nvarchar(max) NULL,
    [Function] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Valid_End] datetime NULL,
    [Valid_Start] datetime NULL
)
GO

CREATE TABLE [dbo].[Auth_External_User_Profile] (
    [Company_Name] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Customer_NO] nvarchar(max) NULL,
    [Email] nvarchar(max) NULL,
    [ExternalType] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IsGroup] bit NULL,
    [Login_ID] nvarchar(max) NULL,
    [Main_Office_ID] nvarchar(max) NULL,
    [PAB_NO] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Sub_Customer_Name] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Name_CN] nvarchar(max) NULL,
    [Tel] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Auth_Internal_User_Profile] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Email] nvarchar(max) NULL,
    [GID] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Login_ID] nvarchar(max) NULL,
    [Main_Office_ID] nvarchar(max) NULL,
    [Sales_Sub_Type] nvarchar(max) NULL,
    [Sales_Type] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Name_CN] nvarchar(max) NULL,
    [User_Name_EN] nvarchar(max) NULL,
    [Is_Valid] bit NULL,
    [Tel] nvarchar(max) NULL,
    [Department] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Auth_Menu] (
    [Is_Valid] bit NULL,
    [Menu_ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Menu_Key] nvarchar(max) NULL,
    [Menu_Key_Parent] nvarchar(max) NULL,
    [Sort] int NULL
)
GO

CREATE TABLE [dbo].[Auth_Role] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Is_Valid] bit NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Role_ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Role_Mark] nvarchar(max) NULL,
    [Role_Name] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Auth_User] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Is_Valid] bit NULL,
    [Login_ID] nvarchar(max) NULL,
    [Password] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Type] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Auth_User_Relation] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Role_ID] int NULL,
    [User_ID] int NULL
)
GO

CREATE TABLE [dbo].[Base_Agreement] (
    [Agreement_NO] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Factory_ID] nvarchar(max) NULL,
    [Dis_NO] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Request_Type_Code] nvarchar(max) NULL,
    [Sales_ID] nvarchar(max) NULL,
    [FYear_Code] nvarchar(max) NULL,
    [Start_Date] datetime NULL,
    [End_Date] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Multi_Sales_Type] nvarchar(max) NULL,
    [Multi_Sales_Sub_Type] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Agreement_Detail] (
    [Agreement_NO] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [PG4] nvarchar(max) NULL,
    [Exclude_Rule] nvarchar(max) NULL,
    [Step1] decimal(18,4) NULL,
    [Step2] decimal(18,4) NULL,
    [Step3] decimal(18,4) NULL,
    [Step1_Discount] decimal(18,4) NULL,
    [Step2_Discount] decimal(18,4) NULL,
    [Step3_Discount] decimal(18,4) NULL
)
GO

CREATE TABLE [dbo].[Base_Branch] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Level_1] nvarchar(max) NULL,
    [Level_2] nvarchar(max) NULL,
    [Level_3] nvarchar(max) NULL,
    [Level_4_CN] nvarchar(max) NULL,
    [Level_4_Code] nvarchar(max) NULL,
    [Level_4_EN] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Project_Special_Label] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Branch_Code] (
    [Customer_NO] nvarchar(max) NULL,
    [End_Date] datetime NULL,
    [FYear_Code] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [License_Region_Code] nvarchar(max) NULL,
    [License_Zone_Code] nvarchar(max) NULL,
    [Sign_BU_Code] nvarchar(max) NULL,
    [Sign_Group_Code] nvarchar(max) NULL,
    [Sign_Product_Code] nvarchar(max) NULL,
    [Start_Date] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_City] (
    [City_Code] nvarchar(max) NULL,
    [Province_Code] nvarchar(max) NULL,
    [City_Name] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_City_Main_Office] (
    [City_Code] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Main_Office_ID] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Org1] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_City_OM] (
    [City_Code] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [OM] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_DI_Basic_Info] (
    [Di_Name_Cn] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Dictionary] (
    [Code] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Is_Valid] bit NULL,
    [Name] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Sort] int NULL,
    [Type] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_Division] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [PG3] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_End_User] (
    [Company_Name_CN] nvarchar(max) NULL,
    [Company_Name_EN] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [End_User_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_Holiday] (
    [Holiday_Date] datetime NULL,
    [Holiday_Type] int NULL
)
GO

CREATE TABLE [dbo].[Base_KeyAccount] (
    [CreateBy] nvarchar(max) NULL,
    [CreateDate] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Is_Valid] bit NULL,
    [KA_NameCN] nvarchar(max) NULL,
    [KA_NameEN] nvarchar(max) NULL,
    [KA_No] nvarchar(max) NULL,
    [ModifyBy] nvarchar(max) NULL,
    [ModifyDate] datetime NULL,
    [OfferSales] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Aliases] nvarchar(max) NULL,
    [KA_Type] nvarchar(max) NULL,
    [OrderSales] nvarchar(max) NULL,
    [City_Code] nvarchar(max) NULL,
    [Province_Code] nvarchar(max) NULL,
    [Level_4_Code] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_LoA] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Login_ID] nvarchar(max) NULL,
    [LoA_Discount_Off] decimal(18,4) NULL,
    [LoA_Margin] decimal(18,4) NULL,
    [LoA_Volume] decimal(18,4) NULL,
    [OC_ID] nvarchar(max) NULL,
    [SLC_ID] nvarchar(max) NULL,
    [Active_Time] datetime NULL,
    [Inactive_Time] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_LoA_PG] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Login_ID] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [LoA_Discount_Off] decimal(18,4) NULL,
    [LoA_Margin] decimal(18,4) NULL,
    [LoA_Volume] decimal(18,4) NULL,
    [Active_Time] datetime NULL,
    [Inactive_Time] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [SLC_ID] nvarchar(max) NULL,
    [OC_ID] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_MLFB] (
    [Country] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Description] nvarchar(max) NULL,
    [GA_Currency] nvarchar(max) NULL,
    [GA_Price] decimal(18,4) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [List_Price] decimal(18,4) NULL,
    [List_Price_Currency] nvarchar(max) NULL,
    [Mlfb_Sort_Option] nvarchar(max) NULL,
    [Sales_Org] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Mlfb_Sort] nvarchar(max) NULL,
    [Mlfb_Options] nvarchar(max) NULL,
    [Description_CN] nvarchar(max) NULL,
    [Profit_Center] nvarchar(max) NULL,
    [Min_Qty] int NULL,
    [Material_Status] nvarchar(max) NULL,
    [Dist_Channel] nvarchar(max) NULL,
    [Mlfb_Print] nvarchar(max) NULL,
    [Material_Group] nvarchar(max) NULL,
    [Item_Category] nvarchar(max) NULL,
    [GBK] nvarchar(max) NULL,
    [Product_Hierarchy] nvarchar(max) NULL,
    [Vendor_Name] nvarchar(max) NULL,
    [Vendor_NO] nvarchar(max) NULL,
    [Price_Group] nvarchar(max) NULL,
    [Price_Unit] nvarchar(max) NULL,
    [Order_Price_Unit] nvarchar(max) NULL,
    [Material_Pricing_Group] nvarchar(max) NULL,
    [X] nvarchar(max) NULL,
    [Aun] nvarchar(max) NULL,
    [Y] nvarchar(max) NULL,
    [Bun] nvarchar(max) NULL,
    [Measurement_Unit_Text_A] nvarchar(max) NULL,
    [Measurement_Unit_Text_B] nvarchar(max) NULL,
    [Material_Source] nvarchar(max) NULL,
    [Mlfb_Type] nvarchar(max) NULL,
    [Pdt_Grt] nvarchar(max) NULL,
    [PID] nvarchar(max) NULL,
    [ProductNamePGR] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_MLFB_MD] (
    [Active_Time] datetime NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [HK_Cost] decimal(18,4) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inactive_Time] datetime NULL,
    [Is_Valid] bit NULL,
    [MLFB_Sort_Option] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [PG4] nvarchar(max) NULL,
    [PG5] nvarchar(max) NULL,
    [PG6] nvarchar(max) NULL,
    [PG7] nvarchar(max) NULL,
    [PK_Cost] decimal(18,4) NULL,
    [SK_Cost] decimal(18,4) NULL,
    [Standard_Discount_Off] decimal(18,4) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_MLFB_Price_History] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [List_Price] decimal(18,4) NULL,
    [List_Price_Currency] nvarchar(max) NULL,
    [Mlfb_Sort_Option] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_MLFB_Vendor_Contact] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Function] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Vendor_NO] nvarchar(max) NULL,
    [Vendor_Contact_Mail] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Mail] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Mail_Category] nvarchar(max) NULL,
    [Mail_Sub_Category] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Mail_Subject] nvarchar(max) NULL,
    [Mail_Content] nvarchar(max) NULL,
    [Is_Enable] bit NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Main_Office_Region] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Main_Office_ID] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Region_ID] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [RBD] nvarchar(max) NULL,
    [RGM] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Main_Office_Region_DG] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Main_Office_ID] nvarchar(max) NULL,
    [Region_ID] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [RBD] nvarchar(max) NULL,
    [Office_Approver] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_OEM_Biz_Detail] (
    [FYearCode] nvarchar(max) NULL,
    [OEM_NO] nvarchar(max) NULL,
    [OEM_PG] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_OEM_List] (
    [Level_4_Code] nvarchar(max) NULL,
    [NO] nvarchar(max) NULL,
    [OEM_City] nvarchar(max) NULL,
    [OEM_NO] nvarchar(max) NULL,
    [OEM_Name_CN] nvarchar(max) NULL,
    [OEM_Name_EN] nvarchar(max) NULL,
    [OEM_Province] nvarchar(max) NULL,
    [OEM_Type] nvarchar(max) NULL,
    [Sales_Login_ID] nvarchar(max) NULL,
    [Status] int NULL
)
GO

CREATE TABLE [dbo].[Base_PAB_Basic_Info] (
    [PAB_NO] nvarchar(max) NULL,
    [PAB_Name_CN] nvarchar(max) NULL,
    [PAB_Name_EN] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_PGList] (
    [Create_By] nvarchar(max) NULL,
    [Create_Date] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] nvarchar(max) NULL,
    [Update_Date] datetime NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [PG4] nvarchar(max) NULL,
    [PG5] nvarchar(max) NULL,
    [PG6] nvarchar(max) NULL,
    [PG7] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Status] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Product_Group] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PG3] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_Province] (
    [Province_Code] nvarchar(max) NULL,
    [Province_Name] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Region_Code] (
    [Customer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [License_NO] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_SGA_Quota_Record] (
    [Buyer_NO] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MLFB] nvarchar(max) NULL,
    [SGA_NO] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Valid_Till] datetime NULL,
    [Special_Purchase] nvarchar(max) NULL,
    [Amount] decimal(18,4) NULL,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Sold_To] (
    [Company_Name_CN] nvarchar(max) NULL,
    [Company_Name_EN] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Is_Distributor] bit NULL,
    [Is_Valid] bit NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Province] nvarchar(max) NULL,
    [City] nvarchar(max) NULL,
    [Address_CN] nvarchar(max) NULL,
    [Address_EN] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Sold_To_Contact] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_Sold_To_Regional_BA] (
    [BA_Login_ID] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Sold_To_Sales] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Base_Sold_To_Ship_To_Mapping] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Org2] nvarchar(max) NULL,
    [PAB_NO] nvarchar(max) NULL,
    [Ship_To_Address_CN] nvarchar(max) NULL,
    [Ship_To_Address_Code] nvarchar(max) NULL,
    [Ship_To_Address_EN] nvarchar(max) NULL,
    [Ship_To_Contact_Person] nvarchar(max) NULL,
    [Ship_To_Name_CN] nvarchar(max) NULL,
    [Ship_To_Name_EN] nvarchar(max) NULL,
    [Ship_To_Tel] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [flag] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Ship_To_Province] nvarchar(max) NULL,
    [Ship_To_City] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_Sys_Parameter] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Para_Name] nvarchar(max) NULL,
    [Para_Value] nvarchar(max) NULL,
    [WF_Category] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_VBEZ] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Login_ID] nvarchar(max) NULL,
    [VBEZ_Info] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Base_View_Management] (
    [Branch] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Main_Office] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Region] nvarchar(max) NULL,
    [SPR_Type] nvarchar(max) NULL,
    [Sold_To] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_ID] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[COM_EmailNotice] (
    [FORMID] nvarchar(max) NULL,
    [Incident] nvarchar(max) NULL,
    [IsSend] nvarchar(max) NULL,
    [Mail_Body] nvarchar(max) NULL,
    [Mail_Subject] nvarchar(max) NULL,
    [Message] nvarchar(max) NULL,
    [ProcessName] nvarchar(max) NULL,
    [RemindUserCode] nvarchar(max) NULL,
    [RetryCount] int NULL,
    [TableName] nvarchar(max) NULL,
    [CC_UserCode] nvarchar(max) NULL,
    [Create_On] datetime NULL
)
GO

CREATE TABLE [dbo].[DG_PG1_PG2_Mapping] (
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[DG_Project_Change_Log] (
    [Modify_BY] nvarchar(max) NULL,
    [Modify_Date] datetime NULL,
    [Modify_Element] nvarchar(max) NULL,
    [New_Data] nvarchar(max) NULL,
    [Original_Data] nvarchar(max) NULL,
    [Project_NO] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[DG_Project_Product_Change_Log] (
    [Modify_BY] nvarchar(max) NULL,
    [Modify_Date] datetime NULL,
    [New_Product] nvarchar(max) NULL,
    [New_Qty] int NULL,
    [Original_Product] nvarchar(max) NULL,
    [Original_Qty] int NULL,
    [Project_NO] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[FS_FileManager] (
    [Created_By] int NULL,
    [Created_Name] nvarchar(max) NULL,
    [Created_On] datetime NULL,
    [File_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [File_Name] nvarchar(max) NULL,
    [File_Path] nvarchar(max) NULL,
    [File_Size] int NULL,
    [File_Type] nvarchar(max) NULL,
    [Is_Active] int NULL
)
GO

CREATE TABLE [dbo].[Proc_Comments] (
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [Created_Role] nvarchar(max) NULL,
    [Formid] uniqueidentifier NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Invited] nvarchar(max) NULL,
    [Remark] nvarchar(max) NULL,
    [SPR_Type] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Invited_By] nvarchar(max) NULL,
    [View_List] nvarchar(max) NULL,
    [Content] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_DG_Project_CPInfo_DT] (
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CPNameCN] nvarchar(max) NULL,
    [CPNameEN] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_DG_Project_EPCInfo_DT] (
    [City_Code] nvarchar(max) NULL,
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EPCNameCN] nvarchar(max) NULL,
    [EPCNameEN] nvarchar(max) NULL,
    [EPCAddress] nvarchar(max) NULL,
    [Province_Code] nvarchar(max) NULL,
    [Province_Name] nvarchar(max) NULL,
    [City_Name] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_DG_Project_PGInfo_DT] (
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PG2] nvarchar(max) NULL,
    [Qty] int NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [Volume] decimal(18,4) NULL
)
GO

CREATE TABLE [dbo].[Proc_DG_Project_Registry] (
    [Applicant_Name] nvarchar(max) NULL,
    [Bidding_Date] datetime NULL,
    [City_Code] nvarchar(max) NULL,
    [Created_By] nvarchar(max) NULL,
    [Created_Date] datetime NULL,
    [FORMID] uniqueidentifier NOT NULL PRIMARY KEY,
    [IS_Self] bit NULL,
    [Incident] int NULL,
    [Main_Office_ID] nvarchar(max) NULL,
    [Modified_By] nvarchar(max) NULL,
    [Modified_Date] datetime NULL,
    [Office_Approver] nvarchar(max) NULL,
    [ProcessName] nvarchar(max) NULL,
    [Project_NO] nvarchar(max) NULL,
    [Project_Name_CN] nvarchar(max) NULL,
    [Project_Name_EN] nvarchar(max) NULL,
    [RBD] nvarchar(max) NULL,
    [Region_ID] nvarchar(max) NULL,
    [Status] int NULL,
    [OI_Date] datetime NULL,
    [OI_Volume] decimal(18,4) NULL,
    [Project_Status] nvarchar(max) NULL,
    [Project_Address] nvarchar(max) NULL,
    [Province_Code] nvarchar(max) NULL,
    [End_User_Name_CN] nvarchar(max) NULL,
    [Level_4_Code_Name] nvarchar(max) NULL,
    [Distributor_Name] nvarchar(max) NULL,
    [SI_Name] nvarchar(max) NULL,
    [Win_Rate] nvarchar(max) NULL,
    [Cur_Project_Volume] decimal(18,4) NULL,
    [Init_Project_Volume] decimal(18,4) NULL,
    [Sales_Comments] nvarchar(max) NULL,
    [OA_Comments] nvarchar(max) NULL,
    [Project_Nation] nvarchar(max) NULL,
    [Project_Country] nvarchar(max) NULL,
    [Involved_Sales_Name] nvarchar(max) NULL,
    [IS_Distributor_Involved] bit NULL,
    [Applicant_Type] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_DG_Project_Registry_DT] (
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO

CREATE TABLE [dbo].[Proc_Forecast] (
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [FORMID] uniqueidentifier NULL,
    [Fiscal_Year] nvarchar(max) NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Offer_NO] nvarchar(max) NULL,
    [P1] int NULL,
    [P10] int NULL,
    [P11] int NULL,
    [P12] int NULL,
    [P13] int NULL,
    [P14] int NULL,
    [P15] int NULL,
    [P2] int NULL,
    [P3] int NULL,
    [P4] int NULL,
    [P5] int NULL,
    [P6] int NULL,
    [P7] int NULL,
    [P8] int NULL,
    [P9] int NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [MLFB] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_Forecast_Frozen] (
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [FORMID] uniqueidentifier NULL,
    [Fiscal_Year] nvarchar(max) NULL,
    [Forecast_ANM_Qty] int NULL,
    [Forecast_CM_Qty] int NULL,
    [Forecast_NM_Qty] int NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Month] int NULL,
    [Offer_NO] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[Proc_Offer] (
    [Applicant] nvarchar(max) NULL,
    [Application] nvarchar(max) NULL,
    [BDM] nvarchar(max) NULL,
    [BD_TL] nvarchar(max) NULL,
    [Branch_Violation_Reason] nvarchar(max) NULL,
    [Category] nvarchar(max) NULL,
    [CoC] nvarchar(max) NULL,
    [Coordinator] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_Date] datetime NULL,
    [Customer_No] nvarchar(max) NULL,
    [FORMID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Final_Discount_Off] decimal(18,4) NULL,
    [GM] nvarchar(max) NULL,
    [Gross_Margin] decimal(18,4) NULL,
    [Incident] int NULL,
    [Key_Account_Name] nvarchar(max) NULL,
    [Level_4_Code] nvarchar(max) NULL,
    [Modified_By] int NULL,
    [Modified_Date] datetime NULL,
    [Offer_NO] nvarchar(max) NULL,
    [ProcessName] nvarchar(max) NULL,
    [Project_Id] nvarchar(max) NULL,
    [Round] int NULL,
    [SM] nvarchar(max) NULL,
    [Sales_BA_Name] int NULL,
    [Special_Agreement_No] nvarchar(max) NULL,
    [Status] int NULL,
    [Total_Price] decimal(18,4) NULL,
    [Valid_Date] datetime NULL,
    [WF_Definition_ID] int NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Project_Name] nvarchar(max) NULL,
    [Sold_To_Name_CN] nvarchar(max) NULL,
    [Order_Requet_Type] nvarchar(max) NULL,
    [End_User_No] nvarchar(max) NULL,
    [End_User_Name_EN] nvarchar(max) NULL,
    [End_User_Name_CN] nvarchar(max) NULL,
    [Pab_NO] nvarchar(max) NULL,
    [Pab_Name] nvarchar(max) NULL,
    [Di_Name] nvarchar(max) NULL,
    [Sold_To_Name_EN] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Sold_To_Province] nvarchar(max) NULL,
    [Sold_To_City] nvarchar(max) NULL,
    [Sold_To_Address_EN] nvarchar(max) NULL,
    [Sold_To_Address_CN] nvarchar(max) NULL,
    [Sold_To_Contact] nvarchar(max) NULL,
    [Sold_To_Tel] nvarchar(max) NULL,
    [EPC_Name] nvarchar(max) NULL,
    [Requested_Discount_Off] decimal(18,4) NULL,
    [Special_Discount_Off] decimal(18,4) NULL,
    [Reason] nvarchar(max) NULL,
    [Currency] nvarchar(max) NULL,
    [Total_Net_Price] decimal(18,4) NULL,
    [Est_Bidding_Date] datetime NULL,
    [Est_OI_Date] datetime NULL,
    [Est_Delivery_Date] datetime NULL,
    [DAMEX_File_NO] nvarchar(max) NULL,
    [Is_Cdd] bit NULL,
    [Cdd_NO] nvarchar(max) NULL,
    [Cdd_Choice] nvarchar(max) NULL,
    [Cdd_Expire_Date] datetime NULL,
    [Is_Win] bit NULL,
    [Is_Bonus] bit NULL,
    [Bonus_Type] nvarchar(max) NULL,
    [Is_PK] bit NULL,
    [Is_HK] bit NULL,
    [Is_SK] bit NULL,
    [PK_Profit] decimal(18,4) NULL,
    [HK_Profit] decimal(18,4) NULL,
    [SK_Profit] decimal(18,4) NULL,
    [Process_End_Date] datetime NULL
)
GO

CREATE TABLE [dbo].[Proc_Offer_DT] (
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Mlfb] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [Product_Source] nvarchar(max) NULL,
    [Sort_No] int NULL,
    [Initial_Qty] int NULL,
    [Approval_Qty] int NULL,
    [List_Price] decimal(18,4) NULL,
    [Net_Price] decimal(18,4) NULL,
    [A_Grade] nvarchar(max) NULL,
    [GA_Price] decimal(18,4) NULL,
    [GA_Currency] nvarchar(max) NULL,
    [Gross_Margin_After_SGA] decimal(18,4) NULL,
    [HK_Cost] decimal(18,4) NULL,
    [HK_Margin] decimal(18,4) NULL,
    [SK_Cost] decimal(18,4) NULL,
    [SK_Margin] decimal(18,4) NULL,
    [PK_Cost] decimal(18,4) NULL,
    [PK_Margin] decimal(18,4) NULL,
    [Description] nvarchar(max) NULL,
    [Standard_Discount_Off] decimal(18,4) NULL,
    [Initial_Special_Discount_Off] decimal(18,4) NULL,
    [Approval_Special_Discount_Off] decimal(18,4) NULL,
    [Total_List_Price] decimal(18,4) NULL,
    [Total_Net_Price] decimal(18,4) NULL,
    [Gross_Margin] decimal(18,4) NULL
)
GO

CREATE TABLE [dbo].[Proc_Offer_Win] (
    [Bidding_File_Status] nvarchar(max) NULL,
    [CoC] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [Formid] uniqueidentifier NOT NULL PRIMARY KEY,
    [Sales_Login_ID] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [VBEZ1] nvarchar(max) NULL,
    [VBEZ1_Name] nvarchar(max) NULL,
    [VBEZ1_Ratio] decimal(18,4) NULL,
    [VBEZ2] nvarchar(max) NULL,
    [VBEZ2_Name] nvarchar(max) NULL,
    [VBEZ2_Ratio] decimal(18,4) NULL,
    [VBEZ3] nvarchar(max) NULL,
    [VBEZ3_Name] nvarchar(max) NULL,
    [VBEZ3_Ratio] decimal(18,4) NULL,
    [Win_Status] nvarchar(max) NULL,
    [WinLossUpdatedOn] datetime NULL
)
GO

CREATE TABLE [dbo].[Proc_Order] (
    [Applicant] nvarchar(max) NULL,
    [ApplicantManager] nvarchar(max) NULL,
    [ApplicantType] nvarchar(max) NULL,
    [Application] nvarchar(max) NULL,
    [BDM] nvarchar(max) NULL,
    [BD_TL] nvarchar(max) NULL,
    [Branch_Violation_Reason] nvarchar(max) NULL,
    [Category] nvarchar(max) NULL,
    [Cdd_Choice] nvarchar(max) NULL,
    [CoC] nvarchar(max) NULL,
    [Coordinator] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_Date] datetime NULL,
    [Customer_No] nvarchar(max) NULL,
    [FORMID] uniqueidentifier NULL,
    [Final_Discount_Off] decimal(18,4) NULL,
    [GM] nvarchar(max) NULL,
    [Gross_Margin] decimal(18,4) NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Incident] int NULL,
    [Key_Account_Name] nvarchar(max) NULL,
    [Level_4_Code] nvarchar(max) NULL,
    [Modified_By] int NULL,
    [Modified_Date] datetime NULL,
    [Offer_Form_ID] uniqueidentifier NULL,
    [Order_NO] nvarchar(max) NULL,
    [Offer_No] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Pre_Order_No] nvarchar(max) NULL,
    [ProcessName] nvarchar(max) NULL,
    [Process_End_Date] datetime NULL,
    [Project_Id] nvarchar(max) NULL,
    [Project_Name] nvarchar(max) NULL,
    [Round] int NULL,
    [SM] nvarchar(max) NULL,
    [Sales_BA_Name] int NULL,
    [Sold_To_Name_CN] nvarchar(max) NULL,
    [Special_Agreement_No] nvarchar(max) NULL,
    [Status] int NULL,
    [Total_Price] decimal(18,4) NULL,
    [VBEZ1] nvarchar(max) NULL,
    [VBEZ1_Name] nvarchar(max) NULL,
    [VBEZ1_Ratio] decimal(18,4) NULL,
    [VBEZ2] nvarchar(max) NULL,
    [VBEZ2_Name] nvarchar(max) NULL,
    [VBEZ2_Ratio] decimal(18,4) NULL,
    [VBEZ3] nvarchar(max) NULL,
    [VBEZ3_Name] nvarchar(max) NULL,
    [VBEZ3_Ratio] decimal(18,4) NULL,
    [WF_Definition_ID] int NULL,
    [End_User_No] nvarchar(max) NULL,
    [End_User_Name_EN] nvarchar(max) NULL,
    [End_User_Name_CN] nvarchar(max) NULL,
    [Pab_NO] nvarchar(max) NULL,
    [Pab_Name] nvarchar(max) NULL,
    [Di_Name] nvarchar(max) NULL,
    [Sold_To_Name_EN] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Sold_To_Province] nvarchar(max) NULL,
    [Sold_To_City] nvarchar(max) NULL,
    [Sold_To_Address_EN] nvarchar(max) NULL,
    [Sold_To_Address_CN] nvarchar(max) NULL,
    [Sold_To_Contact] nvarchar(max) NULL,
    [Sold_To_Tel] nvarchar(max) NULL,
    [EPC_Name] nvarchar(max) NULL,
    [Order_Requet_Type] nvarchar(max) NULL,
    [Requested_Discount_Off] decimal(18,4) NULL,
    [Special_Discount_Off] decimal(18,4) NULL,
    [Reason] nvarchar(max) NULL,
    [Currency] nvarchar(max) NULL,
    [Total_Net_Price] decimal(18,4) NULL,
    [Est_Bidding_Date] datetime NULL,
    [Est_OI_Date] datetime NULL,
    [Est_Delivery_Date] datetime NULL,
    [Valid_Date] datetime NULL,
    [DAMEX_File_NO] nvarchar(max) NULL,
    [Is_Cdd] bit NULL,
    [Cdd_NO] nvarchar(max) NULL,
    [Cdd_Expire_Date] datetime NULL,
    [Is_Bonus] bit NULL,
    [Bonus_Type] nvarchar(max) NULL,
    [Is_PK] bit NULL,
    [Is_HK] bit NULL,
    [Is_SK] bit NULL,
    [PK_Profit] decimal(18,4) NULL,
    [HK_Profit] decimal(18,4) NULL,
    [SK_Profit] decimal(18,4) NULL,
    [SO_No] nvarchar(max) NULL,
    [SO_Date] datetime NULL,
    [Ship_To_Code] nvarchar(max) NULL,
    [Ship_To_Name_CN] nvarchar(max) NULL,
    [Ship_To_Name_EN] nvarchar(max) NULL,
    [Ship_To_Province] nvarchar(max) NULL,
    [Ship_To_City] nvarchar(max) NULL,
    [Ship_To_Address_EN] nvarchar(max) NULL,
    [Ship_To_Address_CN] nvarchar(max) NULL,
    [Ship_To_Contact] nvarchar(max) NULL,
    [Ship_To_Tel] nvarchar(max) NULL,
    [Order_Tech_Status] int NULL,
    [Order_Tech_Zip_Location] nvarchar(max) NULL,
    [COC_Action_Status] int NULL,
    [Customer_Action_Status] int NULL
)
GO

CREATE TABLE [dbo].[Proc_Order_DT] (
    [FORMID] uniqueidentifier NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Initial_Qty] int NULL,
    [List_Price] decimal(18,4) NULL,
    [Mlfb] nvarchar(max) NULL,
    [Offer_Qty] int NULL,
    [Offer_Special_Discount_Off] decimal(18,4) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [Product_Source] nvarchar(max) NULL,
    [Sort_No] int NULL,
    [Standard] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Approval_Qty] int NULL,
    [A_Grade] nvarchar(max) NULL,
    [GA_Price] decimal(18,4) NULL,
    [GA_Currency] nvarchar(max) NULL,
    [Offer_Net_Price] decimal(18,4) NULL,
    [Gross_Margin_After_SGA] decimal(18,4) NULL,
    [HK_Cost] decimal(18,4) NULL,
    [HK_Margin] decimal(18,4) NULL,
    [SK_Cost] decimal(18,4) NULL,
    [SK_Margin] decimal(18,4) NULL,
    [PK_Cost] decimal(18,4) NULL,
    [Standard_Discount_Off] decimal(18,4) NULL,
    [Initial_Special_Discount_Off] decimal(18,4) NULL,
    [Approval_Special_Discount_Off] decimal(18,4) NULL,
    [Net_Price] decimal(18,4) NULL,
    [Total_List_Price] decimal(18,4) NULL,
    [Total_Net_Price] decimal(18,4) NULL,
    [Gross_Margin] decimal(18,4) NULL
)
GO

CREATE TABLE [dbo].[Proc_Pab_BathOrder] (
    [Create_By] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Order_Date] datetime NULL,
    [Order_NO] nvarchar(max) NULL,
    [Order_Qty] int NULL,
    [PabOrder_DT_Id] int NULL,
    [Req_NO] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_Pab_Order] (
    [Company_Name] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_Date] datetime NULL,
    [Dis_Delivery_Speed] decimal(18,4) NULL,
    [Dis_Goods_Good] decimal(18,4) NULL,
    [Dis_NO] nvarchar(max) NULL,
    [Dis_Rechnology_Level] decimal(18,4) NULL,
    [Dis_Service_Attitude] decimal(18,4) NULL,
    [Dis_Total_Score] decimal(18,4) NULL,
    [FORMID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Modified_By] int NULL,
    [Modified_Date] datetime NULL,
    [PAB_NO] nvarchar(max) NULL,
    [Project_Name] nvarchar(max) NULL,
    [ReqID] nvarchar(max) NULL,
    [Req_NO] nvarchar(max) NULL,
    [Sold_To_Branch_Code] nvarchar(max) NULL,
    [Status] int NULL,
    [Staus0_Date] datetime NULL,
    [Staus1_Date] datetime NULL,
    [Staus2_Date] datetime NULL,
    [Staus3_Date] datetime NULL,
    [Staus4_Date] datetime NULL,
    [Staus5_Date] datetime NULL,
    [Staus6_Date] datetime NULL,
    [Staus7_Date] datetime NULL,
    [Staus9_Date] datetime NULL,
    [Comments_Closed] nvarchar(max) NULL,
    [Is_Top_Pab] bit NULL,
    [Top_Date_Pab] nvarchar(max) NULL,
    [Is_Top_Dis] bit NULL,
    [Top_Date_Dis] nvarchar(max) NULL,
    [Staus8_Date] datetime NULL,
    [Status8_UserName] nvarchar(max) NULL,
    [Status8_RoleName] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_Pab_Order_DT] (
    [Can_Ship_Qty] int NULL,
    [Confirm_Delivery_Date] datetime NULL,
    [Description] nvarchar(max) NULL,
    [Discount_Factor] decimal(18,4) NULL,
    [FORMID] uniqueidentifier NULL,
    [Feedback_Qty] int NULL,
    [HasNo_Receive_Qty] int NULL,
    [Has_Receive_Qty] int NULL,
    [Has_Ship_Qty] int NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [List_Price] decimal(18,4) NULL,
    [Mlfb] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [Requested_Elivery_Date] datetime NULL,
    [Ship_Status] int NULL,
    [Siemens_Can_Qty] int NULL,
    [Siemens_Has_Qty] int NULL,
    [Siemens_Qty] int NULL,
    [Sort_No] int NULL,
    [Total_List_Price] decimal(18,4) NULL
)
GO

CREATE TABLE [dbo].[Proc_Pab_Product_Change_Log] (
    [Amendments] nvarchar(max) NULL,
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Mlfb] nvarchar(max) NULL,
    [Modify_BY] nvarchar(max) NULL,
    [Modify_Date] datetime NULL,
    [Operate] nvarchar(max) NULL,
    [Sort_No] int NULL
)
GO

CREATE TABLE [dbo].[Proc_Pab_Ship_Receive] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Is_Receive] bit NULL,
    [Is_Ship] bit NULL,
    [PabOrder_DT_Id] int NULL,
    [Receive_Date] datetime NULL,
    [Req_NO] nvarchar(max) NULL,
    [Ship_Batch] int NULL,
    [Ship_Date] datetime NULL,
    [Ship_Qty] int NULL
)
GO

CREATE TABLE [dbo].[Proc_Pre_Order] (
    [Approve_On] datetime NULL,
    [Approver_Login_ID] nvarchar(max) NULL,
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [Est_Delivery_Date] datetime NULL,
    [Est_OI_Date] datetime NULL,
    [FORMID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Offer_Form_Id] uniqueidentifier NULL,
    [Offer_Name] nvarchar(max) NULL,
    [Offer_No] nvarchar(max) NULL,
    [Pre_Order_NO] nvarchar(max) NULL,
    [Sales_Name] nvarchar(max) NULL,
    [Status] int NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Sales_BA_Name] nvarchar(max) NULL,
    [BDM_Name] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_Pre_Order_DT] (
    [Approval_Qty] int NULL,
    [Created_By] int NULL,
    [Created_On] datetime NULL,
    [FORMID] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Inventory_Amount] int NULL,
    [MLFB] nvarchar(max) NULL,
    [MLFB_Type] nvarchar(max) NULL,
    [Re_Order_Point] int NULL,
    [Request_Qty] int NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [Vendor_NO] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_Project_Change_Log] (
    [Modify_BY] int NULL,
    [Modify_Date] datetime NULL,
    [Modify_Element] nvarchar(max) NULL,
    [New_Data] nvarchar(max) NULL,
    [Original_Data] nvarchar(max) NULL,
    [Project_NO] int NULL
)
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
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Cusomer_NO] nvarchar(max) NULL,
    [End_User_Name_CN] nvarchar(max) NULL,
    [Pab_List] nvarchar(max) NULL,
    [Potential_Volume] decimal(18,4) NULL,
    [Product_Line] nvarchar(max) NULL,
    [Win_Rate] nvarchar(max) NULL,
    [Bidding_Date] datetime NULL,
    [Approved_Date] datetime NULL
)
GO

CREATE TABLE [dbo].[Proc_Project_Registry_DT] (
    [Created_Date] datetime NULL,
    [FORMID] uniqueidentifier NULL
)
GO

CREATE TABLE [dbo].[Proc_Project_Registry_Temp] (
    [Project_Source_Number] nvarchar(max) NOT NULL PRIMARY KEY,
    [Project_Status] nvarchar(max) NULL,
    [Tip_Sales_Email] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Proc_SO] (
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Order_NO] nvarchar(max) NULL,
    [SO_NO] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL
)
GO

CREATE TABLE [dbo].[TASKSEND_TEMP] (
    [actiontype] nvarchar(max) NULL,
    [applicant] nvarchar(max) NULL,
    [applicantaccout] nvarchar(max) NULL,
    [comments] nvarchar(max) NULL,
    [documentno] nvarchar(max) NULL,
    [formid] nvarchar(max) NULL,
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [incident] int NULL,
    [processname] nvarchar(max) NULL,
    [retrytimes] int NULL,
    [status] int NULL,
    [stepname] nvarchar(max) NULL,
    [summary] nvarchar(max) NULL,
    [tablename] nvarchar(max) NULL,
    [taskid] nvarchar(max) NULL,
    [type] nvarchar(max) NULL,
    [varstr] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[WF_Approval_His] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FormID] uniqueidentifier NULL,
    [ProcessName] nvarchar(max) NULL,
    [StepName] nvarchar(max) NULL,
    [Incident] int NULL,
    [Approve_Date] datetime NULL,
    [Action] nvarchar(max) NULL,
    [Comments] nvarchar(max) NULL,
    [ApproveAccount] nvarchar(max) NULL,
    [ApproveName] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[WF_Attachment] (
    [Created_On] datetime NULL,
    [FORMID] uniqueidentifier NULL,
    [File_Id] uniqueidentifier NULL,
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO

CREATE TABLE [dbo].[WF_Definition] (
    [Branch] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Is_valid] bit NULL,
    [OEM_Type] nvarchar(max) NULL,
    [Office] nvarchar(max) NULL,
    [Org1] nvarchar(max) NULL,
    [Org2] nvarchar(max) NULL,
    [Project_Type] nvarchar(max) NULL,
    [Region] nvarchar(max) NULL,
    [SPR_Type] nvarchar(max) NULL,
    [Special_Agreement_NO] nvarchar(max) NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [WF_Definition_ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WF_Definition_Name] nvarchar(max) NULL,
    [WF_Type] nvarchar(max) NULL,
    [Key_Account] nvarchar(max) NULL,
    [Node1] nvarchar(max) NULL,
    [Node2] nvarchar(max) NULL,
    [Node3] nvarchar(max) NULL,
    [Node4] nvarchar(max) NULL,
    [Node5] nvarchar(max) NULL,
    [Node6] nvarchar(max) NULL,
    [Node7] nvarchar(max) NULL,
    [Node8] nvarchar(max) NULL,
    [Node9] nvarchar(max) NULL,
    [Node10] nvarchar(max) NULL,
    [Node11] nvarchar(max) NULL,
    [Node12] nvarchar(max) NULL,
    [Node13] nvarchar(max) NULL,
    [Node14] nvarchar(max) NULL,
    [Node15] nvarchar(max) NULL,
    [Node16] nvarchar(max) NULL,
    [Node17] nvarchar(max) NULL,
    [Node18] nvarchar(max) NULL,
    [Node19] nvarchar(max) NULL,
    [Node20] nvarchar(max) NULL,
    [PG0] nvarchar(max) NULL,
    [PG1] nvarchar(max) NULL,
    [PG2] nvarchar(max) NULL,
    [PG3] nvarchar(max) NULL,
    [Sales_Login_ID] nvarchar(max) NULL,
    [Sold_To] nvarchar(max) NULL,
    [Version] int NULL,
    [WF_Category] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[WF_Predefined_Nodes] (
    [Is_Valid] bit NULL,
    [Sort] int NULL,
    [WF_Category] nvarchar(max) NULL,
    [Node_ID] nvarchar(max) NULL,
    [Node_Name] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[WF_Tech_Review] (
    [COC_Reject_Draft_File] nvarchar(max) NULL,
    [COC_Reject_Draft_File_Name] nvarchar(max) NULL,
    [COC_Reject_Draft_Reason] nvarchar(max) NULL,
    [Comment] nvarchar(max) NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Customer_No] nvarchar(max) NULL,
    [Customer_Reject_Diagram_File] nvarchar(max) NULL,
    [Customer_Reject_Diagram_File_Name] nvarchar(max) NULL,
    [Customer_Reject_Diagram_Reason] nvarchar(max) NULL,
    [Customer_Reject_MLFB_File] nvarchar(max) NULL,
    [Customer_Reject_MLFB_File_Name] nvarchar(max) NULL,
    [Customer_Reject_MLFB_Reason] nvarchar(max) NULL,
    [Diagram_No1_Name] nvarchar(max) NULL,
    [Diagram_No1_Path] nvarchar(max) NULL,
    [Diagram_No2_Name] nvarchar(max) NULL,
    [Diagram_No2_Path] nvarchar(max) NULL,
    [Draft_Name] nvarchar(max) NULL,
    [Draft_Path] nvarchar(max) NULL,
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Illustrative_Diagram_Name] nvarchar(max) NULL,
    [Illustrative_Diagram_Path] nvarchar(max) NULL,
    [Is_Standard] int NULL,
    [Order_DT_Id] nvarchar(max) NULL,
    [Order_NO] nvarchar(max) NULL,
    [Product_Id] nvarchar(max) NULL,
    [Product_Pdf_Location] nvarchar(max) NULL,
    [Project_Id] nvarchar(max) NULL,
    [Round] int NULL,
    [Sec_Diagram_NO] nvarchar(max) NULL,
    [Special_Require_Desc] nvarchar(max) NULL,
    [Status] int NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_No1] int NULL,
    [User_No1_Name] nvarchar(max) NULL,
    [User_No1_Time] datetime NULL,
    [User_No2] int NULL,
    [User_No2_Name] nvarchar(max) NULL,
    [User_No2_Time] datetime NULL,
    [User_No3] int NULL,
    [User_No3_Name] nvarchar(max) NULL,
    [User_No3_Time] datetime NULL
)
GO

CREATE TABLE [dbo].[WF_Tech_Review_His] (
    [Action] int NULL,
    [Action_Time] datetime NULL,
    [Create_By] int NULL,
    [Create_On] datetime NULL,
    [Detail_Info] nvarchar(max) NULL,
    [Order_NO] nvarchar(max) NULL,
    [Product_Id] nvarchar(max) NULL,
    [Project_Id] nvarchar(max) NULL,
    [Status] int NULL,
    [Update_By] int NULL,
    [Update_On] datetime NULL,
    [User_Login_ID] nvarchar(max) NULL,
    [User_Role] int NULL
)
GO

CREATE TABLE [dbo].[dic_country] (
    [cy_name] nvarchar(max) NULL
)
GO

