-- The rows a fresh install needs: the first administrator (login admin, password admin), its role,
-- the menus and the role's right to all of them, the dictionary entries the code looks up by type, and
-- the columns of the reports by case and by product.

INSERT INTO Auth_Role (Role_ID, Role_Name, Role_Mark, Org1, Org2, Is_Valid, Create_On, Update_On)
VALUES (1, N'Administrator', 'admin', '0001', '00010001', 1, GETDATE(), GETDATE())
GO

INSERT INTO Auth_User (Login_ID, Password, User_Type, Is_Valid, Create_On, Update_On)
VALUES ('admin', 'admin', '1', 1, GETDATE(), GETDATE())
GO

INSERT INTO Auth_Internal_User_Profile (Login_ID, User_Name_CN, User_Name_EN, Email, Main_Office_ID, Sales_Type, Is_Valid, Create_On, Update_On)
VALUES ('admin', N'管理员', N'Administrator', 'admin@localhost', '0001001', '0001', 1, GETDATE(), GETDATE())
GO

INSERT INTO Auth_User_Relation (User_ID, Role_ID)
SELECT ID, 1 FROM Auth_User WHERE Login_ID = 'admin'
GO

-- Menu keys as the front end names them: MENU_0nn are the modules, MENU_0nnmmm their pages.
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (1, 'MENU_001', NULL, 1, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (2, 'MENU_002', NULL, 2, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (3, 'MENU_002012', 'MENU_002', 3, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (4, 'MENU_003', NULL, 4, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (5, 'MENU_003011', 'MENU_003', 5, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (6, 'MENU_004', NULL, 6, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (7, 'MENU_005', NULL, 7, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (8, 'MENU_006', NULL, 8, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (9, 'MENU_007', NULL, 9, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (10, 'MENU_008', NULL, 10, 1)
GO
INSERT INTO Auth_Menu (Menu_ID, Menu_Key, Menu_Key_Parent, Sort, Is_Valid) VALUES (11, 'MENU_009', NULL, 11, 1)
GO

INSERT INTO Auth_Authorization (Object_ID, Object_Type, Resource_ID, Resource_Type)
SELECT 1, 1, Menu_ID, 1 FROM Auth_Menu
GO

INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('ORG1', '0001', N'SPR', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('ORG2', '00010001', N'LP BU', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('ORG2', '00010003', N'CP BU', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('REGION', '0001', N'North', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('REGION', '0002', N'East', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('REGION', '0003', N'South', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('REGION', '0004', N'West', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIN_OFFICE', '0001001', N'Beijing', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIN_OFFICE', '0002001', N'Shanghai', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIN_OFFICE', '0003001', N'Guangzhou', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIN_OFFICE', '0004001', N'Chengdu', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('WF_CATEGORY', '0001', N'Offer', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('WF_CATEGORY', '0003', N'Pre_Order', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('WF_CATEGORY', '0004', N'ProjectRegistration', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('WF_CATEGORY', '0002', N'Order', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('WF_CATEGORY', '0006', N'DGRegistry', 5, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPR_TYPE', '0001', N'OEM', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPR_TYPE', '0002', N'Project', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPR_TYPE', '0003', N'Channel Policy', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPR_TYPE', '0005', N'Key Account', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('ORDER_REQUEST_TYPE', '0001', N'One Time Order', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('ORDER_REQUEST_TYPE', '0002', N'Multiple Times Order', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('AGREE_TYPE', '0001', N'Distributor Agreement', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('AGREE_TYPE', '0002', N'PAB Agreement', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('DG_PRJ_STAT', '0001', N'Tracking', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('DG_PRJ_STAT', '0002', N'Bidding', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('DG_PRJ_STAT', '0003', N'Won', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('DG_PRJ_STAT', '0004', N'Lost', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0001', N'Tracking', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0002', N'Registered', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0003', N'Won', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0004', N'Approved', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0005', N'Expired', 5, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_STATUS', '0006', N'Rejected', 6, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_SOURCE', '0001', N'Sales', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_SOURCE', '0002', N'Distributor', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_SOURCE', '0003', N'Panel Builder', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_TYPE', '0001', N'Project', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PROJECT_TYPE', '0002', N'OEM', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPECIAL_AGGR_NO', '0001', N'Special Agreement', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('SPECIAL_AGGR_NO', '0002', N'Standard', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('APPLICATION', '0001', N'Power Distribution', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('APPLICATION', '0002', N'Industry', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('APPLICATION', '0003', N'Infrastructure', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('USER_TYPE', '1', N'Internal', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('USER_TYPE', '2', N'External', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('LP_FUNCTION', '0001', N'Product Manager', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('LP_FUNCTION', '0002', N'Logistics', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIL_CATEGORY', '0003', N'Order', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('MAIL_CATEGORY', '0004', N'Delegation', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '-1', N'关闭中 Closing', 1, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '0', N'草稿 Draft', 2, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '1', N'已提交 Submitted', 3, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '2', N'分销商已确认 Confirmed', 4, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '3', N'盘厂已确认 PAB confirmed', 5, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '4', N'已报价 Quoted', 6, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '5', N'已发货 Shipped', 7, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '6', N'已收货 Received', 8, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '7', N'已评价 Rated', 9, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '8', N'已关闭 Closed', 10, 1, '0001', '00010001', GETDATE())
GO
INSERT INTO Base_Dictionary (Type, Code, Name, Sort, Is_Valid, Org1, Org2, Create_On) VALUES ('PABORDER_STATUS', '9', N'已退回 Returned', 11, 1, '0001', '00010001', GETDATE())
GO

-- The approval nodes that workflow definitions of offers (0001) and orders (0002) choose from, in
-- approval order; ProcessNextStep fills the form's approvers by these names.
INSERT INTO WF_Predefined_Nodes (WF_Category, Node_ID, Node_Name, Sort, Is_Valid) VALUES
('0001', '01', N'SM', 1, 1),
('0001', '02', N'BDM', 2, 1),
('0001', '03', N'BD TL', 3, 1),
('0001', '04', N'Coordinator', 4, 1),
('0001', '05', N'COC', 5, 1),
('0001', '06', N'DGM', 6, 1),
('0001', '07', N'GM', 7, 1),
('0002', '01', N'SM', 1, 1),
('0002', '02', N'BDM', 2, 1),
('0002', '03', N'BD TL', 3, 1),
('0002', '04', N'Coordinator', 4, 1),
('0002', '05', N'COC', 5, 1),
('0002', '06', N'DGM', 6, 1),
('0002', '07', N'GM', 7, 1)
GO

-- Who approves pre-orders (PreOrder/Post_SubmitPre_Order): the first administrator until set otherwise.
INSERT INTO Base_Sys_Parameter (Para_Name, Para_Value) VALUES ('Pre_Order_Approver', 'admin')
GO

-- Reference lists no screen maintains: provinces and cities, countries, the DG product groups.
INSERT INTO Base_Province (Province_Code, Province_Name) VALUES ('11', N'北京'), ('31', N'上海'), ('44', N'广东')
GO
INSERT INTO Base_City (City_Code, Province_Code, City_Name) VALUES ('1101', '11', N'北京'), ('3101', '31', N'上海'), ('4401', '44', N'广州'), ('4403', '44', N'深圳')
GO
INSERT INTO dic_country (cy_name) VALUES (N'中国'), (N'德国'), (N'新加坡'), (N'印度尼西亚')
GO
INSERT INTO DG_PG1_PG2_Mapping (PG0, PG1, PG2) VALUES ('DG', 'Protection', '7SJ686'), ('DG', 'Protection', '7SJ58'), ('DG', 'Protection', '7SJ682'),
    ('DG', 'Protection', '7SJ683'), ('DG', 'Metering', 'SICAM P1'), ('DG', 'Metering', 'SICAM P2'), ('DG', 'Metering', 'SICAM P3')
GO

-- The columns of the reports by case and by product (ShowReportController): each column of the report's
-- view in the view's order, labelled with its name; the administrator role sees them all.
INSERT INTO ReportTemplate (RptType, FiledName, ShowName, OrderBy) VALUES
('ProjectSummaryList', 'Applicant', N'Applicant', 1),
('ProjectSummaryList', 'BDM', N'BDM', 2),
('ProjectSummaryList', 'City_Code', N'City Code', 3),
('ProjectSummaryList', 'Created_By', N'Created By', 4),
('ProjectSummaryList', 'Created_Date', N'Created Date', 5),
('ProjectSummaryList', 'FORMID', N'FORMID', 6),
('ProjectSummaryList', 'Incident', N'Incident', 7),
('ProjectSummaryList', 'Level_4_Code', N'Level 4 Code', 8),
('ProjectSummaryList', 'Modified_By', N'Modified By', 9),
('ProjectSummaryList', 'Modified_Date', N'Modified Date', 10),
('ProjectSummaryList', 'ProcessName', N'ProcessName', 11),
('ProjectSummaryList', 'Project_NO', N'Project NO', 12),
('ProjectSummaryList', 'Project_Name_CN', N'Project Name CN', 13),
('ProjectSummaryList', 'Project_Name_EN', N'Project Name EN', 14),
('ProjectSummaryList', 'Project_Source', N'Project Source', 15),
('ProjectSummaryList', 'Project_Source_NO', N'Project Source NO', 16),
('ProjectSummaryList', 'Project_Status', N'Project Status', 17),
('ProjectSummaryList', 'RBD', N'RBD', 18),
('ProjectSummaryList', 'Status', N'Status', 19),
('ProjectSummaryList', 'Valid_Date', N'Valid Date', 20),
('ProjectSummaryList', 'Delivery_Term', N'Delivery Term', 21),
('ProjectSummaryList', 'Is_Special', N'Is Special', 22),
('ProjectSummaryList', 'Main_Office_ID', N'Main Office ID', 23),
('ProjectSummaryList', 'OM', N'OM', 24),
('ProjectSummaryList', 'Province_Code', N'Province Code', 25),
('ProjectSummaryList', 'RGM', N'RGM', 26),
('ProjectSummaryList', 'Region_ID', N'Region ID', 27),
('ProjectSummaryList', 'WF_Definition_ID', N'WF Definition ID', 28),
('ProjectSummaryList', 'Org1', N'Org1', 29),
('ProjectSummaryList', 'Org2', N'Org2', 30),
('ProjectSummaryList', 'Cusomer_NO', N'Cusomer NO', 31),
('ProjectSummaryList', 'End_User_Name_CN', N'End User Name CN', 32),
('ProjectSummaryList', 'Pab_List', N'Pab List', 33),
('ProjectSummaryList', 'Potential_Volume', N'Potential Volume', 34),
('ProjectSummaryList', 'Product_Line', N'Product Line', 35),
('ProjectSummaryList', 'Win_Rate', N'Win Rate', 36),
('ProjectSummaryList', 'Bidding_Date', N'Bidding Date', 37),
('ProjectSummaryList', 'Approved_Date', N'Approved Date', 38),
('ProjectSummaryList', 'ID', N'ID', 39),
('ProjectSummaryList', 'Branch_Name_CN', N'Branch Name CN', 40),
('ProjectSummaryList', 'Branch_Name_EN', N'Branch Name EN', 41),
('ProjectSummaryList', 'Main_Office_Name', N'Main Office Name', 42),
('ProjectSummaryList', 'Region_Name', N'Region Name', 43),
('ProjectSummaryList', 'Project_Source_Name', N'Project Source Name', 44),
('ProjectSummaryList', 'Project_Status_Name', N'Project Status Name', 45),
('ProjectSummaryList', 'User_Name_CN', N'User Name CN', 46),
('ProjectSummaryList', 'User_Name_EN', N'User Name EN', 47),
('ProjectSummaryList', 'SalesMain_Office_Name', N'SalesMain Office Name', 48),
('ProjectSummaryList', 'SalesRegion_Name', N'SalesRegion Name', 49),
('ProjectSummaryList', 'PG0', N'PG0', 50),
('ProjectSummaryList', 'PG1', N'PG1', 51),
('ProjectSummaryList', 'PG2', N'PG2', 52),
('ProjectSummaryList', 'PG3', N'PG3', 53),
('SummaryByCaseOffer', 'Applicant', N'Applicant', 1),
('SummaryByCaseOffer', 'Application', N'Application', 2),
('SummaryByCaseOffer', 'BDM', N'BDM', 3),
('SummaryByCaseOffer', 'BD_TL', N'BD TL', 4),
('SummaryByCaseOffer', 'Branch_Violation_Reason', N'Branch Violation Reason', 5),
('SummaryByCaseOffer', 'Category', N'Category', 6),
('SummaryByCaseOffer', 'CoC', N'CoC', 7),
('SummaryByCaseOffer', 'Coordinator', N'Coordinator', 8),
('SummaryByCaseOffer', 'Created_By', N'Created By', 9),
('SummaryByCaseOffer', 'Created_Date', N'Created Date', 10),
('SummaryByCaseOffer', 'Customer_No', N'Customer No', 11),
('SummaryByCaseOffer', 'FORMID', N'FORMID', 12),
('SummaryByCaseOffer', 'Final_Discount_Off', N'Final Discount Off', 13),
('SummaryByCaseOffer', 'GM', N'GM', 14),
('SummaryByCaseOffer', 'Gross_Margin', N'Gross Margin', 15),
('SummaryByCaseOffer', 'Incident', N'Incident', 16),
('SummaryByCaseOffer', 'Key_Account_Name', N'Key Account Name', 17),
('SummaryByCaseOffer', 'Level_4_Code', N'Level 4 Code', 18),
('SummaryByCaseOffer', 'Modified_By', N'Modified By', 19),
('SummaryByCaseOffer', 'Modified_Date', N'Modified Date', 20),
('SummaryByCaseOffer', 'Offer_NO', N'Offer NO', 21),
('SummaryByCaseOffer', 'ProcessName', N'ProcessName', 22),
('SummaryByCaseOffer', 'Project_Id', N'Project Id', 23),
('SummaryByCaseOffer', 'Round', N'Round', 24),
('SummaryByCaseOffer', 'SM', N'SM', 25),
('SummaryByCaseOffer', 'Sales_BA_Name', N'Sales BA Name', 26),
('SummaryByCaseOffer', 'Special_Agreement_No', N'Special Agreement No', 27),
('SummaryByCaseOffer', 'Status', N'Status', 28),
('SummaryByCaseOffer', 'Total_Price', N'Total Price', 29),
('SummaryByCaseOffer', 'Valid_Date', N'Valid Date', 30),
('SummaryByCaseOffer', 'WF_Definition_ID', N'WF Definition ID', 31),
('SummaryByCaseOffer', 'Org1', N'Org1', 32),
('SummaryByCaseOffer', 'Org2', N'Org2', 33),
('SummaryByCaseOffer', 'Project_Name', N'Project Name', 34),
('SummaryByCaseOffer', 'Sold_To_Name_CN', N'Sold To Name CN', 35),
('SummaryByCaseOffer', 'Order_Requet_Type', N'Order Requet Type', 36),
('SummaryByCaseOffer', 'End_User_No', N'End User No', 37),
('SummaryByCaseOffer', 'End_User_Name_EN', N'End User Name EN', 38),
('SummaryByCaseOffer', 'End_User_Name_CN', N'End User Name CN', 39),
('SummaryByCaseOffer', 'Pab_NO', N'Pab NO', 40),
('SummaryByCaseOffer', 'Pab_Name', N'Pab Name', 41),
('SummaryByCaseOffer', 'Di_Name', N'Di Name', 42),
('SummaryByCaseOffer', 'Sold_To_Name_EN', N'Sold To Name EN', 43),
('SummaryByCaseOffer', 'Sold_To_Branch_Code', N'Sold To Branch Code', 44),
('SummaryByCaseOffer', 'Sold_To_Province', N'Sold To Province', 45),
('SummaryByCaseOffer', 'Sold_To_City', N'Sold To City', 46),
('SummaryByCaseOffer', 'Sold_To_Address_EN', N'Sold To Address EN', 47),
('SummaryByCaseOffer', 'Sold_To_Address_CN', N'Sold To Address CN', 48),
('SummaryByCaseOffer', 'Sold_To_Contact', N'Sold To Contact', 49),
('SummaryByCaseOffer', 'Sold_To_Tel', N'Sold To Tel', 50),
('SummaryByCaseOffer', 'EPC_Name', N'EPC Name', 51),
('SummaryByCaseOffer', 'Requested_Discount_Off', N'Requested Discount Off', 52),
('SummaryByCaseOffer', 'Special_Discount_Off', N'Special Discount Off', 53),
('SummaryByCaseOffer', 'Reason', N'Reason', 54),
('SummaryByCaseOffer', 'Currency', N'Currency', 55),
('SummaryByCaseOffer', 'Total_Net_Price', N'Total Net Price', 56),
('SummaryByCaseOffer', 'Est_Bidding_Date', N'Est Bidding Date', 57),
('SummaryByCaseOffer', 'Est_OI_Date', N'Est OI Date', 58),
('SummaryByCaseOffer', 'Est_Delivery_Date', N'Est Delivery Date', 59),
('SummaryByCaseOffer', 'DAMEX_File_NO', N'DAMEX File NO', 60),
('SummaryByCaseOffer', 'Is_Cdd', N'Is Cdd', 61),
('SummaryByCaseOffer', 'Cdd_NO', N'Cdd NO', 62),
('SummaryByCaseOffer', 'Cdd_Choice', N'Cdd Choice', 63),
('SummaryByCaseOffer', 'Cdd_Expire_Date', N'Cdd Expire Date', 64),
('SummaryByCaseOffer', 'Is_Win', N'Is Win', 65),
('SummaryByCaseOffer', 'Is_Bonus', N'Is Bonus', 66),
('SummaryByCaseOffer', 'Bonus_Type', N'Bonus Type', 67),
('SummaryByCaseOffer', 'Is_PK', N'Is PK', 68),
('SummaryByCaseOffer', 'Is_HK', N'Is HK', 69),
('SummaryByCaseOffer', 'Is_SK', N'Is SK', 70),
('SummaryByCaseOffer', 'PK_Profit', N'PK Profit', 71),
('SummaryByCaseOffer', 'HK_Profit', N'HK Profit', 72),
('SummaryByCaseOffer', 'SK_Profit', N'SK Profit', 73),
('SummaryByCaseOffer', 'Process_End_Date', N'Process End Date', 74),
('SummaryByCaseOffer', 'ID', N'ID', 75),
('SummaryByCaseOffer', 'Win_Status', N'Win Status', 76),
('SummaryByCaseOffer', 'Bidding_File_Status', N'Bidding File Status', 77),
('SummaryByCaseOffer', 'WinLossUpdatedOn', N'WinLossUpdatedOn', 78),
('SummaryByCaseOffer', 'User_Name_CN', N'User Name CN', 79),
('SummaryByCaseOffer', 'User_Name_EN', N'User Name EN', 80),
('SummaryByCaseOffer', 'Main_Office_ID', N'Main Office ID', 81),
('SummaryByCaseOffer', 'Main_Office_Name', N'Main Office Name', 82),
('SummaryByCaseOffer', 'Region_ID', N'Region ID', 83),
('SummaryByCaseOffer', 'Region_Name', N'Region Name', 84),
('SummaryByCaseOffer', 'ApplicationName', N'ApplicationName', 85),
('SummaryByCaseOffer', 'Category_Name', N'Category Name', 86),
('SummaryByCaseOffer', 'Order_Requet_Type_Name', N'Order Requet Type Name', 87),
('SummaryByCaseOffer', 'PG0', N'PG0', 88),
('SummaryByCaseOffer', 'PG1', N'PG1', 89),
('SummaryByCaseOffer', 'PG2', N'PG2', 90),
('SummaryByCaseOffer', 'PG3', N'PG3', 91),
('SummaryByCaseOrder', 'Applicant', N'Applicant', 1),
('SummaryByCaseOrder', 'ApplicantManager', N'ApplicantManager', 2),
('SummaryByCaseOrder', 'ApplicantType', N'ApplicantType', 3),
('SummaryByCaseOrder', 'Application', N'Application', 4),
('SummaryByCaseOrder', 'BDM', N'BDM', 5),
('SummaryByCaseOrder', 'BD_TL', N'BD TL', 6),
('SummaryByCaseOrder', 'Branch_Violation_Reason', N'Branch Violation Reason', 7),
('SummaryByCaseOrder', 'Category', N'Category', 8),
('SummaryByCaseOrder', 'Cdd_Choice', N'Cdd Choice', 9),
('SummaryByCaseOrder', 'CoC', N'CoC', 10),
('SummaryByCaseOrder', 'Coordinator', N'Coordinator', 11),
('SummaryByCaseOrder', 'Created_By', N'Created By', 12),
('SummaryByCaseOrder', 'Created_Date', N'Created Date', 13),
('SummaryByCaseOrder', 'Customer_No', N'Customer No', 14),
('SummaryByCaseOrder', 'FORMID', N'FORMID', 15),
('SummaryByCaseOrder', 'Final_Discount_Off', N'Final Discount Off', 16),
('SummaryByCaseOrder', 'GM', N'GM', 17),
('SummaryByCaseOrder', 'Gross_Margin', N'Gross Margin', 18),
('SummaryByCaseOrder', 'Id', N'Id', 19),
('SummaryByCaseOrder', 'Incident', N'Incident', 20),
('SummaryByCaseOrder', 'Key_Account_Name', N'Key Account Name', 21),
('SummaryByCaseOrder', 'Level_4_Code', N'Level 4 Code', 22),
('SummaryByCaseOrder', 'Modified_By', N'Modified By', 23),
('SummaryByCaseOrder', 'Modified_Date', N'Modified Date', 24),
('SummaryByCaseOrder', 'Offer_Form_ID', N'Offer Form ID', 25),
('SummaryByCaseOrder', 'Order_NO', N'Order NO', 26),
('SummaryByCaseOrder', 'Offer_No', N'Offer No', 27),
('SummaryByCaseOrder', 'Org1', N'Org1', 28),
('SummaryByCaseOrder', 'Org2', N'Org2', 29),
('SummaryByCaseOrder', 'Pre_Order_No', N'Pre Order No', 30),
('SummaryByCaseOrder', 'ProcessName', N'ProcessName', 31),
('SummaryByCaseOrder', 'Process_End_Date', N'Process End Date', 32),
('SummaryByCaseOrder', 'Project_Id', N'Project Id', 33),
('SummaryByCaseOrder', 'Project_Name', N'Project Name', 34),
('SummaryByCaseOrder', 'Round', N'Round', 35),
('SummaryByCaseOrder', 'SM', N'SM', 36),
('SummaryByCaseOrder', 'Sales_BA_Name', N'Sales BA Name', 37),
('SummaryByCaseOrder', 'Sold_To_Name_CN', N'Sold To Name CN', 38),
('SummaryByCaseOrder', 'Special_Agreement_No', N'Special Agreement No', 39),
('SummaryByCaseOrder', 'Status', N'Status', 40),
('SummaryByCaseOrder', 'Total_Price', N'Total Price', 41),
('SummaryByCaseOrder', 'VBEZ1', N'VBEZ1', 42),
('SummaryByCaseOrder', 'VBEZ1_Name', N'VBEZ1 Name', 43),
('SummaryByCaseOrder', 'VBEZ1_Ratio', N'VBEZ1 Ratio', 44),
('SummaryByCaseOrder', 'VBEZ2', N'VBEZ2', 45),
('SummaryByCaseOrder', 'VBEZ2_Name', N'VBEZ2 Name', 46),
('SummaryByCaseOrder', 'VBEZ2_Ratio', N'VBEZ2 Ratio', 47),
('SummaryByCaseOrder', 'VBEZ3', N'VBEZ3', 48),
('SummaryByCaseOrder', 'VBEZ3_Name', N'VBEZ3 Name', 49),
('SummaryByCaseOrder', 'VBEZ3_Ratio', N'VBEZ3 Ratio', 50),
('SummaryByCaseOrder', 'WF_Definition_ID', N'WF Definition ID', 51),
('SummaryByCaseOrder', 'End_User_No', N'End User No', 52),
('SummaryByCaseOrder', 'End_User_Name_EN', N'End User Name EN', 53),
('SummaryByCaseOrder', 'End_User_Name_CN', N'End User Name CN', 54),
('SummaryByCaseOrder', 'Pab_NO', N'Pab NO', 55),
('SummaryByCaseOrder', 'Pab_Name', N'Pab Name', 56),
('SummaryByCaseOrder', 'Di_Name', N'Di Name', 57),
('SummaryByCaseOrder', 'Sold_To_Name_EN', N'Sold To Name EN', 58),
('SummaryByCaseOrder', 'Sold_To_Branch_Code', N'Sold To Branch Code', 59),
('SummaryByCaseOrder', 'Sold_To_Province', N'Sold To Province', 60),
('SummaryByCaseOrder', 'Sold_To_City', N'Sold To City', 61),
('SummaryByCaseOrder', 'Sold_To_Address_EN', N'Sold To Address EN', 62),
('SummaryByCaseOrder', 'Sold_To_Address_CN', N'Sold To Address CN', 63),
('SummaryByCaseOrder', 'Sold_To_Contact', N'Sold To Contact', 64),
('SummaryByCaseOrder', 'Sold_To_Tel', N'Sold To Tel', 65),
('SummaryByCaseOrder', 'EPC_Name', N'EPC Name', 66),
('SummaryByCaseOrder', 'Order_Requet_Type', N'Order Requet Type', 67),
('SummaryByCaseOrder', 'Requested_Discount_Off', N'Requested Discount Off', 68),
('SummaryByCaseOrder', 'Special_Discount_Off', N'Special Discount Off', 69),
('SummaryByCaseOrder', 'Reason', N'Reason', 70),
('SummaryByCaseOrder', 'Currency', N'Currency', 71),
('SummaryByCaseOrder', 'Total_Net_Price', N'Total Net Price', 72),
('SummaryByCaseOrder', 'Est_Bidding_Date', N'Est Bidding Date', 73),
('SummaryByCaseOrder', 'Est_OI_Date', N'Est OI Date', 74),
('SummaryByCaseOrder', 'Est_Delivery_Date', N'Est Delivery Date', 75),
('SummaryByCaseOrder', 'Valid_Date', N'Valid Date', 76),
('SummaryByCaseOrder', 'DAMEX_File_NO', N'DAMEX File NO', 77),
('SummaryByCaseOrder', 'Is_Cdd', N'Is Cdd', 78),
('SummaryByCaseOrder', 'Cdd_NO', N'Cdd NO', 79),
('SummaryByCaseOrder', 'Cdd_Expire_Date', N'Cdd Expire Date', 80),
('SummaryByCaseOrder', 'Is_Bonus', N'Is Bonus', 81),
('SummaryByCaseOrder', 'Bonus_Type', N'Bonus Type', 82),
('SummaryByCaseOrder', 'Is_PK', N'Is PK', 83),
('SummaryByCaseOrder', 'Is_HK', N'Is HK', 84),
('SummaryByCaseOrder', 'Is_SK', N'Is SK', 85),
('SummaryByCaseOrder', 'PK_Profit', N'PK Profit', 86),
('SummaryByCaseOrder', 'HK_Profit', N'HK Profit', 87),
('SummaryByCaseOrder', 'SK_Profit', N'SK Profit', 88),
('SummaryByCaseOrder', 'SO_No', N'SO No', 89),
('SummaryByCaseOrder', 'SO_Date', N'SO Date', 90),
('SummaryByCaseOrder', 'Ship_To_Code', N'Ship To Code', 91),
('SummaryByCaseOrder', 'Ship_To_Name_CN', N'Ship To Name CN', 92),
('SummaryByCaseOrder', 'Ship_To_Name_EN', N'Ship To Name EN', 93),
('SummaryByCaseOrder', 'Ship_To_Province', N'Ship To Province', 94),
('SummaryByCaseOrder', 'Ship_To_City', N'Ship To City', 95),
('SummaryByCaseOrder', 'Ship_To_Address_EN', N'Ship To Address EN', 96),
('SummaryByCaseOrder', 'Ship_To_Address_CN', N'Ship To Address CN', 97),
('SummaryByCaseOrder', 'Ship_To_Contact', N'Ship To Contact', 98),
('SummaryByCaseOrder', 'Ship_To_Tel', N'Ship To Tel', 99),
('SummaryByCaseOrder', 'Order_Tech_Status', N'Order Tech Status', 100),
('SummaryByCaseOrder', 'Order_Tech_Zip_Location', N'Order Tech Zip Location', 101),
('SummaryByCaseOrder', 'COC_Action_Status', N'COC Action Status', 102),
('SummaryByCaseOrder', 'Customer_Action_Status', N'Customer Action Status', 103),
('SummaryByCaseOrder', 'User_Name_CN', N'User Name CN', 104),
('SummaryByCaseOrder', 'User_Name_EN', N'User Name EN', 105),
('SummaryByCaseOrder', 'Main_Office_ID', N'Main Office ID', 106),
('SummaryByCaseOrder', 'Main_Office_Name', N'Main Office Name', 107),
('SummaryByCaseOrder', 'Region_ID', N'Region ID', 108),
('SummaryByCaseOrder', 'Region_Name', N'Region Name', 109),
('SummaryByCaseOrder', 'ApplicationName', N'ApplicationName', 110),
('SummaryByCaseOrder', 'Category_Name', N'Category Name', 111),
('SummaryByCaseOrder', 'Order_Requet_Type_Name', N'Order Requet Type Name', 112),
('SummaryByCaseOrder', 'PG0', N'PG0', 113),
('SummaryByCaseOrder', 'PG1', N'PG1', 114),
('SummaryByCaseOrder', 'PG2', N'PG2', 115),
('SummaryByCaseOrder', 'PG3', N'PG3', 116),
('SummaryByMLFBOffer', 'Offer_NO', N'Offer NO', 1),
('SummaryByMLFBOffer', 'Round', N'Round', 2),
('SummaryByMLFBOffer', 'Status', N'Status', 3),
('SummaryByMLFBOffer', 'Category', N'Category', 4),
('SummaryByMLFBOffer', 'Project_Id', N'Project Id', 5),
('SummaryByMLFBOffer', 'Project_Name', N'Project Name', 6),
('SummaryByMLFBOffer', 'Customer_No', N'Customer No', 7),
('SummaryByMLFBOffer', 'Sold_To_Name_CN', N'Sold To Name CN', 8),
('SummaryByMLFBOffer', 'User_Name_CN', N'User Name CN', 9),
('SummaryByMLFBOffer', 'Region_Name', N'Region Name', 10),
('SummaryByMLFBOffer', 'Main_Office_Name', N'Main Office Name', 11),
('SummaryByMLFBOffer', 'Org1', N'Org1', 12),
('SummaryByMLFBOffer', 'Org2', N'Org2', 13),
('SummaryByMLFBOffer', 'Created_Date', N'Created Date', 14),
('SummaryByMLFBOffer', 'Process_End_Date', N'Process End Date', 15),
('SummaryByMLFBOffer', 'Sort_No', N'Sort No', 16),
('SummaryByMLFBOffer', 'Mlfb', N'Mlfb', 17),
('SummaryByMLFBOffer', 'Description', N'Description', 18),
('SummaryByMLFBOffer', 'PG0', N'PG0', 19),
('SummaryByMLFBOffer', 'PG1', N'PG1', 20),
('SummaryByMLFBOffer', 'PG2', N'PG2', 21),
('SummaryByMLFBOffer', 'PG3', N'PG3', 22),
('SummaryByMLFBOffer', 'Initial_Qty', N'Initial Qty', 23),
('SummaryByMLFBOffer', 'Approval_Qty', N'Approval Qty', 24),
('SummaryByMLFBOffer', 'List_Price', N'List Price', 25),
('SummaryByMLFBOffer', 'Approval_Special_Discount_Off', N'Approval Special Discount Off', 26),
('SummaryByMLFBOffer', 'Net_Price', N'Net Price', 27),
('SummaryByMLFBOffer', 'Total_Net_Price', N'Total Net Price', 28),
('SummaryByMLFBOrder', 'Order_NO', N'Order NO', 1),
('SummaryByMLFBOrder', 'Round', N'Round', 2),
('SummaryByMLFBOrder', 'Status', N'Status', 3),
('SummaryByMLFBOrder', 'Category', N'Category', 4),
('SummaryByMLFBOrder', 'Project_Id', N'Project Id', 5),
('SummaryByMLFBOrder', 'Project_Name', N'Project Name', 6),
('SummaryByMLFBOrder', 'Customer_No', N'Customer No', 7),
('SummaryByMLFBOrder', 'Sold_To_Name_CN', N'Sold To Name CN', 8),
('SummaryByMLFBOrder', 'User_Name_CN', N'User Name CN', 9),
('SummaryByMLFBOrder', 'Region_Name', N'Region Name', 10),
('SummaryByMLFBOrder', 'Main_Office_Name', N'Main Office Name', 11),
('SummaryByMLFBOrder', 'Org1', N'Org1', 12),
('SummaryByMLFBOrder', 'Org2', N'Org2', 13),
('SummaryByMLFBOrder', 'Created_Date', N'Created Date', 14),
('SummaryByMLFBOrder', 'Process_End_Date', N'Process End Date', 15),
('SummaryByMLFBOrder', 'SO_No', N'SO No', 16),
('SummaryByMLFBOrder', 'Sort_No', N'Sort No', 17),
('SummaryByMLFBOrder', 'Mlfb', N'Mlfb', 18),
('SummaryByMLFBOrder', 'Description', N'Description', 19),
('SummaryByMLFBOrder', 'PG0', N'PG0', 20),
('SummaryByMLFBOrder', 'PG1', N'PG1', 21),
('SummaryByMLFBOrder', 'PG2', N'PG2', 22),
('SummaryByMLFBOrder', 'PG3', N'PG3', 23),
('SummaryByMLFBOrder', 'Initial_Qty', N'Initial Qty', 24),
('SummaryByMLFBOrder', 'Approval_Qty', N'Approval Qty', 25),
('SummaryByMLFBOrder', 'List_Price', N'List Price', 26),
('SummaryByMLFBOrder', 'Approval_Special_Discount_Off', N'Approval Special Discount Off', 27),
('SummaryByMLFBOrder', 'Net_Price', N'Net Price', 28),
('SummaryByMLFBOrder', 'Total_Net_Price', N'Total Net Price', 29)
GO

INSERT INTO ReportTemplateByUser (RptType, FiledName, UserRole, iShow)
SELECT RptType, FiledName, 'admin', 1 FROM ReportTemplate
GO
