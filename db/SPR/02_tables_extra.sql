-- Columns the code's SQL names on entity tables that the entity classes do not carry.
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
ALTER TABLE [dbo].[Base_Holiday] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Level_4_Code] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_DG_Project_Registry] ADD [Applicant] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Qty] int NULL
GO
ALTER TABLE [dbo].[Proc_Offer_DT] ADD [Standard] nvarchar(200) NULL
GO
ALTER TABLE [dbo].[Proc_Offer_Win] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [PK_Margin] decimal(18,4) NULL
GO
ALTER TABLE [dbo].[Proc_Order_DT] ADD [Qty] int NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Id] int IDENTITY(1,1) NOT NULL
GO
ALTER TABLE [dbo].[Proc_Pab_Order] ADD [Comments] nvarchar(4000) NULL
GO
ALTER TABLE [dbo].[Proc_Pre_Order] ADD [ID] int IDENTITY(1,1) NOT NULL
GO
-- ID numbers the projects in the order they are made (the lists show the newest first): it is Project_NO,
-- the table's identity column in 01_tables.sql (a table has only one).
ALTER TABLE [dbo].[Proc_Project_Registry] ADD [ID] AS [Project_NO]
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
