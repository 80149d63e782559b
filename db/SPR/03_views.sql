-- Views the code reads. Each is built from the tables the way the code's columns and filters use it.
-- Names from the dictionary: Base_Dictionary rows of the type named in each join.

-- Users, roles

CREATE VIEW [dbo].[V_User_Info] AS
SELECT u.ID, u.Login_ID, u.Is_Valid, u.User_Type, ut.Name UserType_Name,
       ISNULL(i.User_Name_CN, e.User_Name_CN) User_Name_CN, i.User_Name_EN,
       ISNULL(i.Email, e.Email) Email, ISNULL(i.Main_Office_ID, e.Main_Office_ID) Main_Office_ID, mo.Name Main_Office_Name,
       i.Sales_Type, i.Sales_Sub_Type, i.GID,
       e.Customer_NO, e.PAB_NO, e.ExternalType, e.Sub_Customer_Name,
       ISNULL(e.Company_Name, s.Company_Name_CN) Company_Name, s.Company_Name_CN Com_Company_Name,
       e.Sold_To_Branch_Code, e.IsGroup, u.Create_On, u.Update_On
FROM Auth_User u
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = u.Login_ID
LEFT JOIN Auth_External_User_Profile e ON e.Login_ID = u.Login_ID
LEFT JOIN Base_Sold_To s ON s.Cusomer_NO = e.Customer_NO
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = ISNULL(i.Main_Office_ID, e.Main_Office_ID)
LEFT JOIN Base_Dictionary ut ON ut.Type = 'USER_TYPE' AND ut.Code = u.User_Type
GO

CREATE VIEW [dbo].[V_Auth_Role] AS
SELECT r.*, o1.Name Org1_Name, o2.Name Org2_Name
FROM Auth_Role r
LEFT JOIN Base_Dictionary o1 ON o1.Type = 'ORG1' AND o1.Code = r.Org1
LEFT JOIN Base_Dictionary o2 ON o2.Type = 'ORG2' AND o2.Code = r.Org2
GO

CREATE VIEW [dbo].[V_EXPORT_USER_ROLE] AS
SELECT u.Login_ID, r.Role_Name, r.Org1, r.Org2, r.Org1_Name ORG1_NAME, r.Org2_Name ORG2_NAME
FROM Auth_User u
JOIN Auth_User_Relation ur ON ur.User_ID = u.ID
JOIN V_Auth_Role r ON r.Role_ID = ur.Role_ID
GO

CREATE VIEW [dbo].[V_EXPORT_USER] AS
SELECT DISTINCT v.Login_ID, v.GID, v.User_Type, vb.VBEZ_Info Vbez_Info, v.Is_Valid, v.User_Name_CN,
       v.Main_Office_Name OFFICE_NAME, v.Email, r.Org1, r.Org2, r.ORG1_NAME, r.ORG2_NAME
FROM V_User_Info v
LEFT JOIN Base_VBEZ vb ON vb.Login_ID = v.Login_ID
LEFT JOIN V_EXPORT_USER_ROLE r ON r.Login_ID = v.Login_ID
GO

-- Base data

CREATE VIEW [dbo].[V_Base_Dictionary] AS
SELECT * FROM Base_Dictionary
GO

CREATE VIEW [dbo].[V_Base_Sys_Parameter] AS
SELECT * FROM Base_Sys_Parameter
GO

CREATE VIEW [dbo].[V_Base_End_User] AS
SELECT * FROM Base_End_User
GO

CREATE VIEW [dbo].[V_Base_Branch] AS
SELECT * FROM Base_Branch
GO

CREATE VIEW [dbo].[V_Base_SGA_Quota_Record] AS
SELECT * FROM Base_SGA_Quota_Record
GO

CREATE VIEW [dbo].[V_Base_PGList] AS
SELECT * FROM Base_PGList
GO

CREATE VIEW [dbo].[V_Base_Mail] AS
SELECT m.*, c.Name Mail_Sub_Category_Name
FROM Base_Mail m
LEFT JOIN Base_Dictionary c ON c.Type = 'MAIL_CATEGORY' AND c.Code = m.Mail_Sub_Category
GO

CREATE VIEW [dbo].[V_Base_MLFB_Vendor_Contact] AS
SELECT v.*, f.Name Function_Name
FROM Base_MLFB_Vendor_Contact v
LEFT JOIN Base_Dictionary f ON f.Type = 'LP_FUNCTION' AND f.Code = v.[Function]
GO

CREATE VIEW [dbo].[V_Base_Agreement] AS
SELECT a.*, p.PAB_Name_CN Factory_Name, s.Company_Name_CN Dis_Name, t.Name Request_Type_Name
FROM Base_Agreement a
LEFT JOIN Base_PAB_Basic_Info p ON p.PAB_NO = a.Factory_ID
LEFT JOIN Base_Sold_To s ON s.Cusomer_NO = a.Dis_NO
LEFT JOIN Base_Dictionary t ON t.Type = 'AGREE_TYPE' AND t.Code = a.Request_Type_Code
GO

CREATE VIEW [dbo].[V_Base_City_Main_Office] AS
SELECT c.*, ci.City_Name, mo.Name Main_Office_Name
FROM Base_City_Main_Office c
LEFT JOIN Base_City ci ON ci.City_Code = c.City_Code
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = c.Main_Office_ID
GO

CREATE VIEW [dbo].[V_Base_City_OM] AS
SELECT c.*, ci.City_Name, i.User_Name_CN OM_Name
FROM Base_City_OM c
LEFT JOIN Base_City ci ON ci.City_Code = c.City_Code
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = c.OM
GO

CREATE VIEW [dbo].[V_Base_DI_Basic_Info] AS
SELECT d.*, i.User_Name_CN Duty_Saler_Name
FROM Base_DI_Basic_Info d
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = d.Duty_Saler_ID
GO

CREATE VIEW [dbo].[V_Base_PAB_Basic_Info] AS
SELECT p.*, i.User_Name_CN Duty_Saler_Name
FROM Base_PAB_Basic_Info p
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = p.Duty_Sales_ID
GO

-- Get_BaseKeyAccount_Info reads the offer sales' login ids as column 13.
CREATE VIEW [dbo].[V_Base_KeyAccount] AS
SELECT k.ID, k.KA_No, k.KA_NameCN, k.KA_NameEN, k.Aliases, k.KA_Type, k.Org1, k.Org2, k.Is_Valid, k.CreateBy, k.CreateDate,
       k.ModifyBy, k.ModifyDate, k.OfferSales, k.OrderSales, k.City_Code, k.Province_Code, k.Level_4_Code, c.City_Name, p.Province_Name, b.Level_4_CN
FROM Base_KeyAccount k
LEFT JOIN Base_City c ON c.City_Code = k.City_Code
LEFT JOIN Base_Province p ON p.Province_Code = k.Province_Code
LEFT JOIN Base_Branch b ON b.Level_4_Code = k.Level_4_Code
GO

CREATE VIEW [dbo].[V_Base_LoA] AS
SELECT l.*, i.User_Name_CN, i.User_Name_EN
FROM Base_LoA l
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = l.User_Login_ID
GO

CREATE VIEW [dbo].[V_Base_LoA_PG] AS
SELECT l.*, i.User_Name_CN, i.User_Name_EN
FROM Base_LoA_PG l
LEFT JOIN Auth_Internal_User_Profile i ON i.Login_ID = l.User_Login_ID
GO

CREATE VIEW [dbo].[V_Base_Main_Office_Region] AS
SELECT r.*, mo.Name Main_Office_Name, rg.Name Region_Name
FROM Base_Main_Office_Region r
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = r.Main_Office_ID
LEFT JOIN Base_Dictionary rg ON rg.Type = 'REGION' AND rg.Code = r.Region_ID
GO

CREATE VIEW [dbo].[V_Base_Main_Office_Region_DG] AS
SELECT r.*, mo.Name Main_Office_Name, rg.Name Region_Name
FROM Base_Main_Office_Region_DG r
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = r.Main_Office_ID
LEFT JOIN Base_Dictionary rg ON rg.Type = 'REGION' AND rg.Code = r.Region_ID
GO

CREATE VIEW [dbo].[V_Base_Sold_To_Ship_To_Mapping] AS
SELECT m.*, s.Company_Name_CN, s.Company_Name_EN, p.PAB_Name_CN
FROM Base_Sold_To_Ship_To_Mapping m
LEFT JOIN Base_Sold_To s ON s.Cusomer_NO = m.Cusomer_NO
LEFT JOIN Base_PAB_Basic_Info p ON p.PAB_NO = m.PAB_NO
GO

CREATE VIEW [dbo].[V_ShipTOInfo] AS
SELECT * FROM Base_Sold_To_Ship_To_Mapping
GO

-- Ship-to addresses as the ERP gives them; here they are the mapping table's.
CREATE VIEW [dbo].[V_Base_Shipto_From_Hana] AS
SELECT m.Ship_To_Address_Code ShipToAddressCode, m.Cusomer_NO CustomerNo,
       m.Ship_To_Name_CN ShipToNameCN, m.Ship_To_Name_EN ShipToNameEN,
       m.Ship_To_Address_CN ShipToAddressCN, m.Ship_To_Address_EN ShipToAddressEN,
       m.Ship_To_Province ShipToProvince, m.Ship_To_City ShipToCity,
       m.Ship_To_Contact_Person ShipToContact, m.Ship_To_Tel ShipToTel
FROM Base_Sold_To_Ship_To_Mapping m
GO

-- Products: the master data (Base_MLFB_MD) with the price list (Base_MLFB), a product by Base_MLFB's ID
CREATE VIEW [dbo].[V_Base_MLFB] AS
SELECT m.Active_Time, m.Create_By, m.Create_On, m.HK_Cost, b.ID, m.Inactive_Time, m.Is_Valid, m.MLFB_Sort_Option,
       m.Org1, m.Org2, m.PG0, m.PG1, m.PG2, m.PG3, m.PG4, m.PG5, m.PG6, m.PG7, m.PK_Cost, m.SK_Cost,
       m.Standard_Discount_Off, m.Update_By, m.Update_On, b.Mlfb_Sort, b.Mlfb_Options, b.Description, b.Description_CN, b.Profit_Center, b.Country,
       b.GA_Price, b.GA_Currency, b.List_Price, b.List_Price_Currency, b.Min_Qty, b.Material_Status,
       b.Dist_Channel, b.Sales_Org, b.Mlfb_Print, b.Material_Group, b.Item_Category, b.GBK, b.Product_Hierarchy,
       b.Vendor_Name, b.Vendor_NO, b.Price_Group, b.Price_Unit, b.Order_Price_Unit, b.Material_Pricing_Group,
       b.X, b.Aun, b.Y, b.Bun, b.Measurement_Unit_Text_A, b.Measurement_Unit_Text_B, b.Material_Source,
       b.Mlfb_Type, b.Pdt_Grt, b.PID, b.ProductNamePGR
FROM Base_MLFB_MD m
LEFT JOIN Base_MLFB b ON b.Mlfb_Sort_Option = m.MLFB_Sort_Option
GO

CREATE VIEW [dbo].[V_Base_MLFB_MD] AS
SELECT m.*, b.Description, b.Description_CN
FROM Base_MLFB_MD m
LEFT JOIN Base_MLFB b ON b.Mlfb_Sort_Option = m.MLFB_Sort_Option
GO

CREATE VIEW [dbo].[V_Base_MLFB_Price_History] AS
SELECT b.ID, b.Mlfb_Sort_Option, b.Description, b.List_Price, b.List_Price_Currency, b.GA_Price, b.GA_Currency,
       b.Sales_Org, b.Create_On, b.Update_On, m.Org1, m.Org2
FROM Base_MLFB b
LEFT JOIN Base_MLFB_MD m ON m.MLFB_Sort_Option = b.Mlfb_Sort_Option
GO

CREATE VIEW [dbo].[V_MLFBInfo_Nocheck] AS
SELECT * FROM V_Base_MLFB
GO

-- Only the valid products inside their active period.
CREATE VIEW [dbo].[V_MLFBInfo] AS
SELECT * FROM V_Base_MLFB
WHERE Is_Valid = 1 AND (Active_Time IS NULL OR Active_Time <= GETDATE())
  AND (Inactive_Time IS NULL OR Inactive_Time >= CONVERT(nvarchar(20), GETDATE(), 23))
GO

-- Products named on offers that the master data does not hold.
CREATE VIEW [dbo].[V_Proc_NewMLFB] AS
SELECT d.Mlfb Mlfb_Sort_Option, d.Description, d.FORMID, o.Offer_NO, o.Applicant, o.Created_Date submitDate
FROM Proc_Offer_DT d
JOIN Proc_Offer o ON o.FORMID = d.FORMID
WHERE NOT EXISTS (SELECT 1 FROM Base_MLFB_MD m WHERE m.MLFB_Sort_Option = d.Mlfb)
GO

-- Attachments: the form's link rows with the stored file
CREATE VIEW [dbo].[V_Attachment] AS
SELECT a.*, f.File_Name, f.File_Path, f.File_Type, f.File_Size, f.Created_By, f.Created_Name, f.Is_Active
FROM WF_Attachment a
JOIN FS_FileManager f ON f.File_Id = a.File_Id
GO

-- Offers. V_Offer_Info_His holds every round of every offer, V_Offer_Info the last round.
CREATE VIEW [dbo].[V_Offer_Info_His] AS
SELECT o.*, w.Win_Status, w.Bidding_File_Status, w.WinLossUpdatedOn,
       p.User_Name_CN, p.User_Name_EN, p.Main_Office_ID, mo.Name Main_Office_Name, r.Region_ID, rg.Name Region_Name,
       ap.Name ApplicationName, ct.Name Category_Name, rt.Name Order_Requet_Type_Name
FROM Proc_Offer o
LEFT JOIN Proc_Offer_Win w ON w.Formid = o.FORMID
LEFT JOIN Auth_Internal_User_Profile p ON p.Login_ID = o.Applicant
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = p.Main_Office_ID
LEFT JOIN Base_Main_Office_Region r ON r.Main_Office_ID = p.Main_Office_ID AND r.Org1 = o.Org1 AND r.Org2 = o.Org2
LEFT JOIN Base_Dictionary rg ON rg.Type = 'REGION' AND rg.Code = r.Region_ID
LEFT JOIN Base_Dictionary ap ON ap.Type = 'APPLICATION' AND ap.Code = o.Application
LEFT JOIN Base_Dictionary ct ON ct.Type = 'SPR_TYPE' AND ct.Code = o.Category
LEFT JOIN Base_Dictionary rt ON rt.Type = 'ORDER_REQUEST_TYPE' AND rt.Code = o.Order_Requet_Type
GO

CREATE VIEW [dbo].[V_Offer_Info] AS
SELECT v.* FROM V_Offer_Info_His v
WHERE v.Round = (SELECT MAX(x.Round) FROM Proc_Offer x WHERE x.Offer_NO = v.Offer_NO)
GO

CREATE VIEW [dbo].[V_Offer_BaseInfo] AS
SELECT * FROM V_Offer_Info_His
GO

CREATE VIEW [dbo].[V_Offer_BaseInfo_His] AS
SELECT * FROM V_Offer_Info_His
GO

-- The offer in the form the list-price views of the history screens read.
CREATE VIEW [dbo].[Proc_Offer_Withold_ListPrice] AS
SELECT * FROM Proc_Offer
GO

-- Open tasks of the workflow engine on offers, with the delegate of the assignee, the drafts, and the
-- invitations to comment (Proc_Comments.Invited, a login) on offers with an open task, for the invited.
CREATE VIEW [dbo].[V_Offer_Task] AS
SELECT v.*, t.ASSIGNEDTOUSER, t.STEPLABEL, t.TASKID, t.STARTTIME, 'ULTIMUS/' + d.[Delegate Person] DelegatePerson,
       CAST(NULL AS nvarchar(200)) Invited, 0 invitedid
FROM V_Offer_Info_His v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS = 1
LEFT JOIN Auth_Delegation d ON t.ASSIGNEDTOUSER = 'ULTIMUS/' + d.Approver AND d.[Function] = '0002'
     AND d.Valid_Start <= GETDATE() AND d.Valid_End >= GETDATE()
UNION ALL
SELECT v.*, NULL, NULL, NULL, NULL, NULL, NULL, 0
FROM V_Offer_Info_His v
WHERE v.Status = '0'
UNION ALL
SELECT v.*, NULL, NULL, NULL, NULL, NULL, 'ULTIMUS/' + c.Invited, c.Id
FROM V_Offer_Info_His v
JOIN Proc_Comments c ON c.Formid = v.FORMID AND c.Invited <> ''
WHERE EXISTS (SELECT 1 FROM UltimusDB.dbo.Tasks t WHERE t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS = 1)
GO

-- Offers whose tasks a user has finished.
CREATE VIEW [dbo].[V_Offer_WorkFlow] AS
SELECT DISTINCT v.*, t.ASSIGNEDTOUSER
FROM V_Offer_Info v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS <> 1
GO

CREATE VIEW [dbo].[V_Offer_DT] AS
SELECT d.*, o.Offer_NO, o.Round
FROM Proc_Offer_DT d
JOIN Proc_Offer o ON o.FORMID = d.FORMID
GO

CREATE VIEW [dbo].[V_Offer_DT_ViewOnly] AS
SELECT * FROM V_Offer_DT
GO

CREATE VIEW [dbo].[V_Offer_DT_His] AS
SELECT * FROM V_Offer_DT
GO

CREATE VIEW [dbo].[V_Offer_DT_ViewOnly_His] AS
SELECT * FROM V_Offer_DT
GO

-- One row per product of an offer with what the offer approved for it.
CREATE VIEW [dbo].[V_Offer_DT_OneMlfb] AS
SELECT d.FORMID, d.Mlfb, d.Sort_No, d.PG0, d.PG1, d.PG2, d.PG3, d.Initial_Qty, d.Initial_Special_Discount_Off,
       d.Approval_Qty Offer_Qty, d.Approval_Special_Discount_Off Offer_Approval_Special_Discount_Off, d.Net_Price Offer_Net_Price
FROM Proc_Offer_DT d
GO

-- Offer lines whose list price is no longer the price list's.
CREATE VIEW [dbo].[v_OfferPriceNotChangeList] AS
SELECT d.FORMID, d.Mlfb, d.Sort_No, d.List_Price Offer_List_Price, b.List_Price Current_List_Price
FROM Proc_Offer_DT d
JOIN Base_MLFB b ON b.Mlfb_Sort_Option = d.Mlfb
WHERE d.List_Price <> b.List_Price
GO

CREATE VIEW [dbo].[V_OfferPriceNotChangeListHis] AS
SELECT * FROM v_OfferPriceNotChangeList
GO

CREATE VIEW [dbo].[V_Proc_Offer] AS
SELECT o.*, d.Mlfb
FROM Proc_Offer o
JOIN Proc_Offer_DT d ON d.FORMID = o.FORMID
GO

-- Orders, as the offers.
CREATE VIEW [dbo].[V_Order_Info_His] AS
SELECT o.*, p.User_Name_CN, p.User_Name_EN, p.Main_Office_ID, mo.Name Main_Office_Name, r.Region_ID, rg.Name Region_Name,
       ap.Name ApplicationName, ct.Name Category_Name, rt.Name Order_Requet_Type_Name
FROM Proc_Order o
LEFT JOIN Auth_Internal_User_Profile p ON p.Login_ID = o.Applicant
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = p.Main_Office_ID
LEFT JOIN Base_Main_Office_Region r ON r.Main_Office_ID = p.Main_Office_ID AND r.Org1 = o.Org1 AND r.Org2 = o.Org2
LEFT JOIN Base_Dictionary rg ON rg.Type = 'REGION' AND rg.Code = r.Region_ID
LEFT JOIN Base_Dictionary ap ON ap.Type = 'APPLICATION' AND ap.Code = o.Application
LEFT JOIN Base_Dictionary ct ON ct.Type = 'SPR_TYPE' AND ct.Code = o.Category
LEFT JOIN Base_Dictionary rt ON rt.Type = 'ORDER_REQUEST_TYPE' AND rt.Code = o.Order_Requet_Type
GO

CREATE VIEW [dbo].[V_Order_Info] AS
SELECT v.* FROM V_Order_Info_His v
WHERE v.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = v.Order_NO)
GO

CREATE VIEW [dbo].[V_Order_BaseInfo] AS
SELECT * FROM V_Order_Info_His
GO

CREATE VIEW [dbo].[V_Order_BaseInfo_His] AS
SELECT * FROM V_Order_Info_His
GO

CREATE VIEW [dbo].[Proc_Order_Withold_ListPrice] AS
SELECT * FROM Proc_Order
GO

-- The last round of each order with its sales split (VBEZ1..3) named.
CREATE VIEW [dbo].[v_Order_Info_VBZE] AS
SELECT v.*,
       CASE WHEN v.Status = '1' THEN N'Submitted(提交流程)' WHEN v.Status = '2' THEN N'Approved(审批通过)'
            WHEN v.Status = '4' THEN N'Rejected(审批拒绝）' WHEN v.Status = '0' THEN N'Draft(草稿）' END OrderStatus,
       v.Est_OI_Date OI_DATE,
       r1.Region_Name [销售1区域], r1.Main_Office_Name [销售1办事处], v.VBEZ1 [销售1VBEZ], v.VBEZ1_Name [销售1姓名], v.VBEZ1_Ratio [销售1比例],
       r2.Region_Name [销售2区域], r2.Main_Office_Name [销售2办事处], v.VBEZ2 [销售2VBEZ], v.VBEZ2_Name [销售2姓名], v.VBEZ2_Ratio [销售2比例],
       r3.Region_Name [销售3区域], r3.Main_Office_Name [销售3办事处], v.VBEZ3 [销售3VBEZ], v.VBEZ3_Name [销售3姓名], v.VBEZ3_Ratio [销售3比例]
FROM V_Order_Info v
LEFT JOIN Auth_Internal_User_Profile p1 ON p1.Login_ID = v.VBEZ1
LEFT JOIN V_Base_Main_Office_Region r1 ON r1.Main_Office_ID = p1.Main_Office_ID AND r1.Org1 = v.Org1 AND r1.Org2 = v.Org2
LEFT JOIN Auth_Internal_User_Profile p2 ON p2.Login_ID = v.VBEZ2
LEFT JOIN V_Base_Main_Office_Region r2 ON r2.Main_Office_ID = p2.Main_Office_ID AND r2.Org1 = v.Org1 AND r2.Org2 = v.Org2
LEFT JOIN Auth_Internal_User_Profile p3 ON p3.Login_ID = v.VBEZ3
LEFT JOIN V_Base_Main_Office_Region r3 ON r3.Main_Office_ID = p3.Main_Office_ID AND r3.Org1 = v.Org1 AND r3.Org2 = v.Org2
GO

CREATE VIEW [dbo].[V_Order_Task] AS
SELECT v.*, t.ASSIGNEDTOUSER, t.STEPLABEL, t.TASKID, t.STARTTIME, 'ULTIMUS/' + d.[Delegate Person] DelegatePerson,
       CAST(NULL AS nvarchar(200)) Invited, 0 invitedid
FROM V_Order_Info_His v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS = 1
LEFT JOIN Auth_Delegation d ON t.ASSIGNEDTOUSER = 'ULTIMUS/' + d.Approver AND d.[Function] = '0005'
     AND d.Valid_Start <= GETDATE() AND d.Valid_End >= GETDATE()
UNION ALL
SELECT v.*, NULL, NULL, NULL, NULL, NULL, NULL, 0
FROM V_Order_Info_His v
WHERE v.Status = '0'
UNION ALL
SELECT v.*, NULL, NULL, NULL, NULL, NULL, 'ULTIMUS/' + c.Invited, c.Id
FROM V_Order_Info_His v
JOIN Proc_Comments c ON c.Formid = v.FORMID AND c.Invited <> ''
WHERE EXISTS (SELECT 1 FROM UltimusDB.dbo.Tasks t WHERE t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS = 1)
GO

CREATE VIEW [dbo].[V_Order_WorkFlow] AS
SELECT DISTINCT v.*, t.ASSIGNEDTOUSER
FROM V_Order_Info v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS <> 1
GO

CREATE VIEW [dbo].[V_Order_DT] AS
SELECT d.*, d.Offer_Net_Price Offer_NetPrice, o.Order_NO, o.Round
FROM Proc_Order_DT d
JOIN Proc_Order o ON o.FORMID = d.FORMID
GO

CREATE VIEW [dbo].[V_Order_DT_ViewOnly] AS
SELECT * FROM V_Order_DT
GO

CREATE VIEW [dbo].[V_Order_DT_His] AS
SELECT * FROM V_Order_DT
GO

CREATE VIEW [dbo].[V_Order_DT_ViewOnly_His] AS
SELECT * FROM V_Order_DT
GO

-- The lines of the last round of each order.
CREATE VIEW [dbo].[V_OrderNo_DT] AS
SELECT d.*, o.Order_NO, o.Round
FROM Proc_Order o
JOIN Proc_Order_DT d ON d.FORMID = o.FORMID
WHERE o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = o.Order_NO)
GO

CREATE VIEW [dbo].[v_OrderPriceNotChangeList] AS
SELECT d.FORMID, d.Mlfb, d.Sort_No, d.List_Price Order_List_Price, b.List_Price Current_List_Price
FROM Proc_Order_DT d
JOIN Base_MLFB b ON b.Mlfb_Sort_Option = d.Mlfb
WHERE d.List_Price <> b.List_Price
GO

CREATE VIEW [dbo].[V_OrderPriceNotChangeList_His] AS
SELECT * FROM v_OrderPriceNotChangeList
GO

CREATE VIEW [dbo].[V_Proc_Order] AS
SELECT o.*, d.Mlfb
FROM Proc_Order o
JOIN Proc_Order_DT d ON d.FORMID = o.FORMID
GO

CREATE VIEW [dbo].[V_Proc_SO] AS
SELECT s.*, o.Org1, o.Org2, o.Project_Name, o.Sold_To_Name_CN
FROM Proc_SO s
LEFT JOIN Proc_Order o ON o.Order_NO = s.Order_NO
     AND o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = s.Order_NO)
GO

-- Approval history with the number of the form it belongs to.
CREATE VIEW [dbo].[V_ApprovalHis] AS
SELECT h.*, o.Offer_NO orderNo FROM WF_Approval_His h JOIN Proc_Offer o ON o.FORMID = h.FormID
UNION ALL
SELECT h.*, o.Order_NO FROM WF_Approval_His h JOIN Proc_Order o ON o.FORMID = h.FormID
UNION ALL
SELECT h.*, CAST(p.Project_NO AS nvarchar(50)) FROM WF_Approval_His h JOIN Proc_Project_Registry p ON p.FORMID = h.FormID
UNION ALL
SELECT h.*, p.Project_NO FROM WF_Approval_His h JOIN Proc_DG_Project_Registry p ON p.FORMID = h.FormID
GO

-- Open tasks per process, assignee (login, as the callers pass it) and organisation of the form.
CREATE VIEW [dbo].[V_DraftNumber] AS
SELECT t.PROCESSNAME, t.INCIDENT, REPLACE(t.ASSIGNEDTOUSER, 'ULTIMUS/', '') AS ASSIGNEDTOUSER, f.Org1, f.Org2
FROM UltimusDB.dbo.Tasks t
JOIN (SELECT ProcessName, Incident, Org1, Org2 FROM Proc_Offer
      UNION ALL SELECT ProcessName, Incident, Org1, Org2 FROM Proc_Order
      UNION ALL SELECT ProcessName, Incident, Org1, Org2 FROM Proc_Project_Registry
      UNION ALL SELECT ProcessName, Incident, Org1, Org2 FROM Proc_DG_Project_Registry) f
  ON f.ProcessName = t.PROCESSNAME AND f.Incident = t.INCIDENT
WHERE t.STATUS = 1
GO

-- PAB orders (requests from panel builders to distributors)
CREATE VIEW [dbo].[V_PabOrder_Info] AS
SELECT p.*, pb.PAB_Name_CN Pab_Name, s.Company_Name_CN Dis_Name, st.Name StatusName,
       STUFF((SELECT DISTINCT ',' + b.Order_NO FROM Proc_Pab_BathOrder b WHERE b.Req_NO = p.Req_NO FOR XML PATH('')), 1, 1, '') SprOrders,
       STUFF((SELECT DISTINCT ',' + so.SO_NO FROM Proc_Pab_BathOrder b JOIN Proc_SO so ON so.Order_NO = b.Order_NO
              WHERE b.Req_NO = p.Req_NO FOR XML PATH('')), 1, 1, '') SprSoNos,
       (SELECT COUNT(1) FROM Proc_Pab_Ship_Receive r WHERE r.Req_NO = p.Req_NO) Ship_Batch
FROM Proc_Pab_Order p
LEFT JOIN Base_PAB_Basic_Info pb ON pb.PAB_NO = p.PAB_NO
LEFT JOIN Base_Sold_To s ON s.Cusomer_NO = p.Dis_NO
LEFT JOIN Base_Dictionary st ON st.Type = 'PABORDER_STATUS' AND st.Code = p.Status
GO

CREATE VIEW [dbo].[V_PabOrder_BaseInfo] AS
SELECT * FROM V_PabOrder_Info
GO

CREATE VIEW [dbo].[V_PabOrder_Info_Export] AS
SELECT i.*, d.Mlfb, d.Feedback_Qty, d.Siemens_Has_Qty, d.Ship_Status, d.List_Price, d.Total_List_Price total_list_price,
       d.PG0, d.PG1, d.PG2, d.PG3
FROM V_PabOrder_Info i
JOIN Proc_Pab_Order_DT d ON d.FORMID = i.FORMID
GO

-- The lines of a PAB order; prices after discount, shipped quantities and SPR orders come from the callers' own tables.
CREATE VIEW [dbo].[V_PabOrder_DT] AS
SELECT d.Id, d.FORMID, d.Sort_No, d.Mlfb, d.Description, b.Description_CN, b.Mlfb_Type, b.Pdt_Grt,
       d.PG0, d.PG1, d.PG2, d.PG3, d.Feedback_Qty, d.List_Price, d.Total_List_Price, d.Discount_Factor,
       d.Requested_Elivery_Date, d.Confirm_Delivery_Date, d.Siemens_Has_Qty, d.Siemens_Can_Qty, d.Siemens_Qty,
       d.Has_Ship_Qty, d.Can_Ship_Qty, d.Has_Receive_Qty, d.HasNo_Receive_Qty, d.Ship_Status, d.Ship_Status State
FROM Proc_Pab_Order_DT d
LEFT JOIN Base_MLFB b ON b.Mlfb_Sort_Option = d.Mlfb
GO

CREATE VIEW [dbo].[V_PabOrderDT_BatchOrder] AS
SELECT b.*, d.FORMID, d.Mlfb, d.Sort_No
FROM Proc_Pab_BathOrder b
JOIN Proc_Pab_Order_DT d ON CAST(d.Id AS nvarchar(50)) = b.PabOrder_DT_Id
GO

CREATE VIEW [dbo].[V_PabOrderDT_BatchShip] AS
SELECT r.*, d.FORMID, d.Mlfb, d.Sort_No, d.Feedback_Qty
FROM Proc_Pab_Ship_Receive r
JOIN Proc_Pab_Order_DT d ON CAST(d.Id AS nvarchar(50)) = r.PabOrder_DT_Id
GO

CREATE VIEW [dbo].[V_PabOrder_ReceiveDetil] AS
SELECT * FROM V_PabOrderDT_BatchShip
GO

CREATE VIEW [dbo].[V_Proc_Pab_Distributor] AS
SELECT * FROM Proc_Pab_Distributor
GO

CREATE VIEW [dbo].[V_Pab_Distributor_List] AS
SELECT d.*, p.PAB_Name_CN PAB_NAME, s.Company_Name_CN Dis_NAME,
       CASE WHEN d.Is_Valid = 1 THEN N'是' ELSE N'否' END Is_valid_CN,
       CASE WHEN d.Is_3PA = 1 THEN N'是' ELSE N'否' END Is_3PA_CN,
       CASE WHEN d.IsGroup = 1 THEN N'是' ELSE N'否' END IsGroup_CN
FROM Proc_Pab_Distributor d
LEFT JOIN Base_PAB_Basic_Info p ON p.PAB_NO = d.PAB_NO
LEFT JOIN Base_Sold_To s ON s.Cusomer_NO = d.Dis_NO
GO

CREATE VIEW [dbo].[V_Pab_Product_Change_Log] AS
SELECT * FROM Proc_Pab_Product_Change_Log
GO

-- Pre-orders
CREATE VIEW [dbo].[V_Pre_Order_Task] AS
SELECT * FROM Proc_Pre_Order
GO

CREATE VIEW [dbo].[V_Pre_Order_BaseInfo] AS
SELECT p.*, o.Project_Name, o.Customer_No, o.Sold_To_Name_CN, o.Applicant
FROM Proc_Pre_Order p
LEFT JOIN Proc_Offer o ON o.FORMID = p.Offer_Form_Id
GO

CREATE VIEW [dbo].[V_Pre_Order_DT] AS
SELECT d.*, b.Description
FROM Proc_Pre_Order_DT d
LEFT JOIN Base_MLFB b ON b.Mlfb_Sort_Option = d.MLFB
GO

CREATE VIEW [dbo].[V_Proc_Pre_Order] AS
SELECT p.*, d.MLFB Mlfb
FROM Proc_Pre_Order p
JOIN Proc_Pre_Order_DT d ON d.FORMID = p.FORMID
GO

-- Project registrations
CREATE VIEW [dbo].[V_Project_Registry] AS
SELECT p.*, b.Level_4_CN Branch_Name_CN, b.Level_4_EN Branch_Name_EN, mo.Name Main_Office_Name, rg.Name Region_Name,
       ps.Name Project_Source_Name, st.Name Project_Status_Name, u.User_Name_CN, u.User_Name_EN,
       smo.Name SalesMain_Office_Name, srg.Name SalesRegion_Name
FROM Proc_Project_Registry p
LEFT JOIN Base_Branch b ON b.Level_4_Code = p.Level_4_Code AND b.Org1 = p.Org1 AND b.Org2 = p.Org2
LEFT JOIN Base_Dictionary mo ON mo.Type = 'MAIN_OFFICE' AND mo.Code = p.Main_Office_ID
LEFT JOIN Base_Dictionary rg ON rg.Type = 'REGION' AND rg.Code = p.Region_ID
LEFT JOIN Base_Dictionary ps ON ps.Type = 'PROJECT_SOURCE' AND ps.Code = p.Project_Source
LEFT JOIN Base_Dictionary st ON st.Type = 'PROJECT_STATUS' AND st.Code = p.Project_Status
LEFT JOIN Auth_Internal_User_Profile u ON u.Login_ID = p.Applicant
LEFT JOIN Base_Dictionary smo ON smo.Type = 'MAIN_OFFICE' AND smo.Code = u.Main_Office_ID
LEFT JOIN Base_Main_Office_Region sr ON sr.Main_Office_ID = u.Main_Office_ID AND sr.Org1 = p.Org1 AND sr.Org2 = p.Org2
LEFT JOIN Base_Dictionary srg ON srg.Type = 'REGION' AND srg.Code = sr.Region_ID
GO

CREATE VIEW [dbo].[V_Project_Task] AS
SELECT v.*, t.ASSIGNEDTOUSER, t.STATUS UltimusStatus, t.STEPLABEL, t.TASKID
FROM V_Project_Registry v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident
GO

CREATE VIEW [dbo].[V_Project_Change_Log] AS
SELECT l.*, u.User_Name_CN
FROM Proc_Project_Change_Log l
LEFT JOIN Auth_User a ON a.ID = l.Modify_BY
LEFT JOIN Auth_Internal_User_Profile u ON u.Login_ID = a.Login_ID
GO

-- What the offers and orders of each registered project come to (last rounds only).
CREATE VIEW [dbo].[Project_ETL_Summary] AS
SELECT p.Project_NO,
       (SELECT SUM(o.Total_Net_Price) FROM V_Offer_Info o WHERE o.Project_Id = p.Project_NO AND o.Status = '2') Approved_Offer_Total_Net_Price,
       (SELECT SUM(o.Total_Net_Price) FROM V_Offer_Info o WHERE o.Project_Id = p.Project_NO AND o.Win_Status = 'Win') Win_Offer_Total_Net_Price,
       (SELECT SUM(o.Total_Net_Price) FROM V_Order_Info o WHERE o.Project_Id = p.Project_NO AND o.Status = '2') Approved_Order_Total_Net_Price
FROM Proc_Project_Registry p
GO

-- DG project registrations
CREATE VIEW [dbo].[V_DGProject] AS
SELECT p.*, oa.User_Name_CN [办事处审批人], rb.User_Name_CN [区域业务拓展经理],
       (SELECT TOP 1 e.Province_Code FROM Proc_DG_Project_EPCInfo_DT e WHERE e.FORMID = p.FORMID) Province_Code_EPC,
       (SELECT TOP 1 e.City_Code FROM Proc_DG_Project_EPCInfo_DT e WHERE e.FORMID = p.FORMID) City_Code_EPC,
       smo.Name SalesMain_Office_Name, srg.Name SalesRegion_Name
FROM Proc_DG_Project_Registry p
LEFT JOIN Auth_Internal_User_Profile oa ON oa.Login_ID = p.Office_Approver
LEFT JOIN Auth_Internal_User_Profile rb ON rb.Login_ID = p.RBD
LEFT JOIN Base_Dictionary smo ON smo.Type = 'MAIN_OFFICE' AND smo.Code = p.Main_Office_ID
LEFT JOIN Base_Dictionary srg ON srg.Type = 'REGION' AND srg.Code = p.Region_ID
GO

CREATE VIEW [dbo].[V_DGProjectTask] AS
SELECT v.*, t.ASSIGNEDTOUSER, t.STEPLABEL, t.TASKID
FROM V_DGProject v
JOIN UltimusDB.dbo.Tasks t ON t.PROCESSNAME = v.ProcessName AND t.INCIDENT = v.Incident AND t.STATUS = 1
UNION ALL
SELECT v.*, NULL, NULL, NULL
FROM V_DGProject v
WHERE v.Status = '0'
GO

-- The regions and offices a user may register DG projects for.
CREATE VIEW [dbo].[V_DG_UserOfferRegion] AS
SELECT u.Login_ID, r.Main_Office_ID, r.Main_Office_Name, r.Region_ID, r.Region_Name, r.RBD, r.Office_Approver
FROM Auth_Internal_User_Profile u
JOIN V_Base_Main_Office_Region_DG r ON r.Main_Office_ID = u.Main_Office_ID
GO

CREATE VIEW [dbo].[V_DG_Change_Log] AS
SELECT l.*, u.User_Name_CN
FROM DG_Project_Change_Log l
LEFT JOIN Auth_Internal_User_Profile u ON u.Login_ID = l.Modify_BY
GO

-- The changes to a DG project's product lines (PG2 and quantity).
CREATE VIEW [dbo].[V_DG_Product_Change_Log] AS
SELECT l.*, u.User_Name_CN
FROM DG_Project_Product_Change_Log l
LEFT JOIN Auth_Internal_User_Profile u ON u.Login_ID = l.Modify_BY
GO

-- Forecasts: per offer line, the quantity per period (Qty) and its value (Vol).
CREATE VIEW [dbo].[V_Proc_Forecast_Qty] AS
SELECT f.ID, f.FORMID, f.Offer_NO, f.Fiscal_Year, f.MLFB, d.PG0, d.PG1, d.PG2, d.PG3, d.Approval_Qty Qty,
       ISNULL((SELECT SUM(od.Initial_Qty) FROM Proc_Order o JOIN Proc_Order_DT od ON od.FORMID = o.FORMID
               WHERE o.Offer_Form_ID = f.FORMID AND od.Mlfb = f.MLFB AND o.Status <> '4'
                 AND o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = o.Order_NO)), 0) OrderQtyBy,
       f.P1, f.P2, f.P3, f.P4, f.P5, f.P6, f.P7, f.P8, f.P9, f.P10, f.P11, f.P12, f.P13, f.P14, f.P15
FROM Proc_Forecast f
JOIN Proc_Offer_DT d ON d.FORMID = f.FORMID AND d.Mlfb = f.MLFB
GO

CREATE VIEW [dbo].[V_Proc_Forecast_Vol] AS
SELECT f.ID, f.FORMID, f.Offer_NO, f.Fiscal_Year, f.MLFB, d.PG0, d.PG1, d.PG2, d.PG3, d.Approval_Qty * d.Net_Price Qty,
       ISNULL((SELECT SUM(od.Initial_Qty) FROM Proc_Order o JOIN Proc_Order_DT od ON od.FORMID = o.FORMID
               WHERE o.Offer_Form_ID = f.FORMID AND od.Mlfb = f.MLFB AND o.Status <> '4'
                 AND o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = o.Order_NO)), 0) * d.Net_Price OrderQtyBy,
       f.P1 QtyP1, f.P2 QtyP2, f.P3 QtyP3, f.P4 QtyP4, f.P5 QtyP5, f.P6 QtyP6, f.P7 QtyP7, f.P8 QtyP8,
       f.P9 QtyP9, f.P10 QtyP10, f.P11 QtyP11, f.P12 QtyP12, f.P13 QtyP13, f.P14 QtyP14, f.P15 QtyP15,
       f.P1 * d.Net_Price P1, f.P2 * d.Net_Price P2, f.P3 * d.Net_Price P3, f.P4 * d.Net_Price P4, f.P5 * d.Net_Price P5,
       f.P6 * d.Net_Price P6, f.P7 * d.Net_Price P7, f.P8 * d.Net_Price P8, f.P9 * d.Net_Price P9, f.P10 * d.Net_Price P10,
       f.P11 * d.Net_Price P11, f.P12 * d.Net_Price P12, f.P13 * d.Net_Price P13, f.P14 * d.Net_Price P14, f.P15 * d.Net_Price P15
FROM Proc_Forecast f
JOIN Proc_Offer_DT d ON d.FORMID = f.FORMID AND d.Mlfb = f.MLFB
GO

-- Reports (ShowReportController): rows filtered by Org1/Org2, Created_Date (the summaries' [提交时间])
-- and PG0..PG3. A project's product group is its product line; an offer's or order's, in the reports by
-- case, that of its first line.
CREATE VIEW [dbo].[V_ProjectSummaryList] AS
SELECT p.*, p.Product_Line PG0, CAST(NULL AS nvarchar(200)) PG1, CAST(NULL AS nvarchar(200)) PG2, CAST(NULL AS nvarchar(200)) PG3
FROM V_Project_Registry p
GO

CREATE VIEW [dbo].[V_SummaryByCaseOffer] AS
SELECT o.*, d.PG0, d.PG1, d.PG2, d.PG3
FROM V_Offer_Info o
LEFT JOIN Proc_Offer_DT d ON d.FORMID = o.FORMID AND d.Sort_No = (SELECT MIN(x.Sort_No) FROM Proc_Offer_DT x WHERE x.FORMID = o.FORMID)
GO

CREATE VIEW [dbo].[V_SummaryByCaseOrder] AS
SELECT o.*, d.PG0, d.PG1, d.PG2, d.PG3
FROM V_Order_Info o
LEFT JOIN Proc_Order_DT d ON d.FORMID = o.FORMID AND d.Sort_No = (SELECT MIN(x.Sort_No) FROM Proc_Order_DT x WHERE x.FORMID = o.FORMID)
GO

CREATE VIEW [dbo].[V_SummaryByMLFBOffer] AS
SELECT o.Offer_NO, o.Round, o.Status, o.Category, o.Project_Id, o.Project_Name, o.Customer_No, o.Sold_To_Name_CN,
       o.User_Name_CN, o.Region_Name, o.Main_Office_Name, o.Org1, o.Org2, o.Created_Date, o.Process_End_Date,
       d.Sort_No, d.Mlfb, d.Description, d.PG0, d.PG1, d.PG2, d.PG3, d.Initial_Qty, d.Approval_Qty, d.List_Price,
       d.Approval_Special_Discount_Off, d.Net_Price, d.Total_Net_Price
FROM V_Offer_Info o
JOIN Proc_Offer_DT d ON d.FORMID = o.FORMID
GO

CREATE VIEW [dbo].[V_SummaryByMLFBOrder] AS
SELECT o.Order_NO, o.Round, o.Status, o.Category, o.Project_Id, o.Project_Name, o.Customer_No, o.Sold_To_Name_CN,
       o.User_Name_CN, o.Region_Name, o.Main_Office_Name, o.Org1, o.Org2, o.Created_Date, o.Process_End_Date, o.SO_No,
       d.Sort_No, d.Mlfb, d.Description, d.PG0, d.PG1, d.PG2, d.PG3, d.Initial_Qty, d.Approval_Qty, d.List_Price,
       d.Approval_Special_Discount_Off, d.Net_Price, d.Total_Net_Price
FROM V_Order_Info o
JOIN Proc_Order_DT d ON d.FORMID = o.FORMID
GO

CREATE VIEW [dbo].[V_SummaryOfferByPG] AS
SELECT Org1, Org2, Created_Date, Created_Date [提交时间], PG0, PG1, PG2, PG3, Approval_Qty, Total_Net_Price FROM V_SummaryByMLFBOffer
GO

CREATE VIEW [dbo].[V_SummaryOrderByPG] AS
SELECT Org1, Org2, Created_Date, Created_Date [提交时间], PG0, PG1, PG2, PG3, Approval_Qty, Total_Net_Price FROM V_SummaryByMLFBOrder
GO

CREATE VIEW [dbo].[V_SummaryForecastByQty] AS
SELECT q.*, o.Org1, o.Org2, o.Created_Date, o.Created_Date [提交时间]
FROM V_Proc_Forecast_Qty q
JOIN Proc_Offer o ON o.FORMID = q.FORMID
GO

CREATE VIEW [dbo].[V_SummaryForecastByVol] AS
SELECT v.*, o.Org1, o.Org2, o.Created_Date, o.Created_Date [提交时间]
FROM V_Proc_Forecast_Vol v
JOIN Proc_Offer o ON o.FORMID = v.FORMID
GO

CREATE VIEW [dbo].[V_SummaryForecastByPG] AS
SELECT * FROM V_SummaryForecastByVol
GO
