-- The rows a fresh install needs: the first administrator (login admin, password admin), its role,
-- the menus and the role's right to all of them, and the dictionary entries the code looks up by type.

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
