-- Functions and procedures the code calls.

-- 1 when the comma list @list (passed as ',' + column) and the comma list @item (passed as value + ',')
-- share an item, else 0. Each item of @item that starts at a position p up to 1000 (at 1 or after a
-- comma) is looked for as ',item,' in @list + ','.
CREATE FUNCTION [dbo].[FN_CheckRepeat] (@list nvarchar(max), @item nvarchar(max))
RETURNS int
AS
BEGIN
    RETURN (SELECT CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END
            FROM (SELECT 1 + a.n + 10 * b.n + 100 * c.n p
                  FROM (SELECT 0 n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6 UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9) a,
                       (SELECT 0 n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6 UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9) b,
                       (SELECT 0 n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6 UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9) c) x
            WHERE x.p <= LEN(@item) AND SUBSTRING(',' + @item, x.p, 1) = ','
              AND CHARINDEX(',' + SUBSTRING(@item, x.p, CHARINDEX(',', SUBSTRING(@item + ',', x.p, LEN(@item) + 1)) - 1) + ',', @list + ',') > 0)
END
GO

-- Queues the notice of a PAB order's new status (1 sent to the distributor, 2.. answers, 8/9 closed,
-- 'to-buyer' ordered) for the other side of the order: the distributor's users for the statuses the
-- panel builder causes, the panel builder's users for the others. @FORMIDs is one form id or a comma list.
CREATE PROCEDURE [dbo].[SP_PabOrder_SendMail]
    @FORMIDs nvarchar(max),
    @Status nvarchar(20)
AS
BEGIN
    INSERT INTO COM_EmailNotice (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID, Mail_Subject, Mail_Body, Create_On)
    SELECT 'PabOrder', '0', 'Proc_Pab_Order',
           STUFF((SELECT ',' + e.Login_ID FROM Auth_External_User_Profile e
                  WHERE (@Status IN ('1', '8', 'to-buyer') AND e.Customer_NO = p.Dis_NO)
                     OR (@Status NOT IN ('1', '8', 'to-buyer') AND e.PAB_NO = p.PAB_NO)
                  FOR XML PATH('')), 1, 1, ''),
           '0', @Status, p.FORMID,
           N'PAB order ' + p.Req_NO + N': ' + ISNULL(d.Name, @Status),
           N'PAB order ' + p.Req_NO + N' (' + ISNULL(p.Project_Name, N'') + N') is now ' + ISNULL(d.Name, @Status) + N'.',
           GETDATE()
    FROM Proc_Pab_Order p
    LEFT JOIN Base_Dictionary d ON d.Type = 'PABORDER_STATUS' AND d.Code = @Status
    WHERE CHARINDEX(CAST(p.FORMID AS nvarchar(50)), @FORMIDs) > 0
END
GO

-- Queues the notice of an order round: submitted (@Status 1) to the coordinator, approved (2) to the applicant.
CREATE PROCEDURE [dbo].[spLocalSendMail]
    @Order_NO nvarchar(200),
    @Round nvarchar(20),
    @Status nvarchar(20)
AS
BEGIN
    INSERT INTO COM_EmailNotice (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID, Mail_Subject, Mail_Body, Create_On)
    SELECT 'Order', o.Incident, 'Proc_Order',
           CASE WHEN @Status = '1' THEN ISNULL(o.Coordinator, o.ApplicantManager) ELSE o.Applicant END,
           '0', @Status, o.FORMID,
           N'Order ' + o.Order_NO + CASE WHEN @Status = '1' THEN N' submitted' ELSE N' approved' END,
           N'Order ' + o.Order_NO + N' round ' + CAST(o.Round AS nvarchar(20)) + N' (' + ISNULL(o.Project_Name, N'') + N')'
             + CASE WHEN @Status = '1' THEN N' has been submitted.' ELSE N' has been approved.' END,
           GETDATE()
    FROM Proc_Order o
    WHERE o.Order_NO = @Order_NO AND o.Round = @Round
END
GO

-- Per product of an offer: the approved quantity and what the orders made from it (last rounds, not rejected) take.
CREATE PROCEDURE [dbo].[Exec_OfferConvertToOrderQty]
    @formid nvarchar(50)
AS
BEGIN
    SELECT d.Sort_No, d.Mlfb, d.Description, d.Approval_Qty Offer_Qty,
           ISNULL((SELECT SUM(od.Initial_Qty) FROM Proc_Order o JOIN Proc_Order_DT od ON od.FORMID = o.FORMID
                   WHERE o.Offer_Form_ID = d.FORMID AND od.Mlfb = d.Mlfb AND o.Status <> '4'
                     AND o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = o.Order_NO)), 0) Order_Qty
    FROM Proc_Offer_DT d
    WHERE d.FORMID = @formid
    ORDER BY d.Sort_No
END
GO

-- Per product of an offer: the quantity still left to order.
CREATE PROCEDURE [dbo].[Exec_OfferConvertToOrderRemaining]
    @formid nvarchar(50)
AS
BEGIN
    SELECT d.Sort_No, d.Mlfb, d.Description,
           d.Approval_Qty - ISNULL((SELECT SUM(od.Initial_Qty) FROM Proc_Order o JOIN Proc_Order_DT od ON od.FORMID = o.FORMID
                   WHERE o.Offer_Form_ID = d.FORMID AND od.Mlfb = d.Mlfb AND o.Status <> '4'
                     AND o.Round = (SELECT MAX(x.Round) FROM Proc_Order x WHERE x.Order_NO = o.Order_NO)), 0) Remaining_Qty
    FROM Proc_Offer_DT d
    WHERE d.FORMID = @formid
    ORDER BY d.Sort_No
END
GO

-- Reference prices for an offer: per product group (PG2) of the offer, the discounts other approved
-- offers since @start_date (of category @type, when given) got. first_agrade/last_agrade are filled by the caller.
CREATE PROCEDURE [dbo].[Exec_Offer_Reference]
    @formid nvarchar(50),
    @start_date nvarchar(50),
    @type nvarchar(50)
AS
BEGIN
    SELECT g.PG2 pg2, COUNT(DISTINCT r.Offer_NO) Offer_Count,
           MAX(r.Approval_Special_Discount_Off) Max_Discount_Off, MIN(r.Approval_Special_Discount_Off) Min_Discount_Off,
           AVG(r.Approval_Special_Discount_Off) Avg_Discount_Off,
           CAST(NULL AS nvarchar(200)) first_agrade, CAST(NULL AS nvarchar(200)) last_agrade
    FROM (SELECT DISTINCT PG2 FROM Proc_Offer_DT WHERE FORMID = @formid) g
    LEFT JOIN (SELECT d.PG2, d.Approval_Special_Discount_Off, o.Offer_NO
               FROM Proc_Offer_DT d JOIN Proc_Offer o ON o.FORMID = d.FORMID
               WHERE o.Status = '2' AND o.FORMID <> @formid
                 AND (ISNULL(@start_date, '') = '' OR o.Created_Date >= @start_date)
                 AND (ISNULL(@type, '') = '' OR o.Category = @type)) r ON r.PG2 = g.PG2
    GROUP BY g.PG2
END
GO

-- The lines behind Exec_Offer_Reference, best discount first within each PG2.
CREATE PROCEDURE [dbo].[Exec_Offer_Reference_Export]
    @formid nvarchar(50),
    @start_date nvarchar(50),
    @type nvarchar(50)
AS
BEGIN
    SELECT d.PG2 pg2, o.Offer_NO offer_no, o.Round, o.Project_Name, o.Sold_To_Name_CN, o.Created_Date,
           d.Mlfb, d.Approval_Qty, d.List_Price, d.Approval_Special_Discount_Off, d.Net_Price
    FROM Proc_Offer_DT d
    JOIN Proc_Offer o ON o.FORMID = d.FORMID
    WHERE o.Status = '2' AND o.FORMID <> @formid
      AND d.PG2 IN (SELECT PG2 FROM Proc_Offer_DT WHERE FORMID = @formid)
      AND (ISNULL(@start_date, '') = '' OR o.Created_Date >= @start_date)
      AND (ISNULL(@type, '') = '' OR o.Category = @type)
    ORDER BY d.PG2, d.Approval_Special_Discount_Off DESC
END
GO

-- The open workflow tasks of the user in the given month, with the form number.
CREATE PROCEDURE [dbo].[Exec_SIP]
    @Year int,
    @Month int,
    @RoleMark nvarchar(100),
    @LoginId nvarchar(200)
AS
BEGIN
    SELECT t.PROCESSNAME, t.INCIDENT, t.STEPLABEL, t.SUMMARY, t.STARTTIME, f.FORM_NO
    FROM UltimusDB.dbo.Tasks t
    LEFT JOIN (SELECT ProcessName, Incident, Offer_NO FORM_NO FROM Proc_Offer
               UNION ALL SELECT ProcessName, Incident, Order_NO FROM Proc_Order
               UNION ALL SELECT ProcessName, Incident, CAST(Project_NO AS nvarchar(50)) FROM Proc_Project_Registry) f
      ON f.ProcessName = t.PROCESSNAME AND f.Incident = t.INCIDENT
    WHERE t.STATUS = 1 AND t.ASSIGNEDTOUSER = 'ULTIMUS/' + @LoginId
      AND LEFT(CONVERT(nvarchar(20), t.STARTTIME, 23), 7) = CAST(@Year AS nvarchar(4)) + '-' + RIGHT('0' + CAST(@Month AS nvarchar(2)), 2)
    ORDER BY t.STARTTIME DESC
END
GO

-- An order's technical status from its products' reviews: the lowest review status of the round.
CREATE PROCEDURE [dbo].[Sync_OrderTechStatus]
AS
BEGIN
    UPDATE Proc_Order
    SET Order_Tech_Status = (SELECT MIN(r.Status) FROM WF_Tech_Review r
                             WHERE r.Order_NO = Proc_Order.Order_NO AND r.Round = Proc_Order.Round)
    WHERE EXISTS (SELECT 1 FROM WF_Tech_Review r WHERE r.Order_NO = Proc_Order.Order_NO AND r.Round = Proc_Order.Round)
      AND ISNULL(Order_Tech_Status, 0) <> 4
END
GO

-- The base-data syncs. Their sources are outside systems; here each counts what its table holds,
-- except the distributor list, which is filled from the PAB agreements.
CREATE PROCEDURE [dbo].[Sync_Base_MLFB] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_MLFB_MD WHERE (@org1 = '' OR Org1 = @org1) AND (@org2 = '' OR Org2 = @org2)
END
GO

CREATE PROCEDURE [dbo].[Sync_Base_DI_Basic_Info] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_DI_Basic_Info
END
GO

CREATE PROCEDURE [dbo].[Sync_Base_PAB_Basic_Info] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_PAB_Basic_Info
END
GO

CREATE PROCEDURE [dbo].[Sync_Base_OEM_List] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_OEM_List
END
GO

CREATE PROCEDURE [dbo].[Sync_Base_Region_Code] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_Region_Code
END
GO

CREATE PROCEDURE [dbo].[Sync_Base_Branch_Code] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    SELECT @count = COUNT(1) FROM Base_Branch_Code
END
GO

-- Each valid PAB agreement (request type 0002) makes its panel builder and distributor a pair.
CREATE PROCEDURE [dbo].[Sync_Proc_Pab_Distributor] @org1 nvarchar(50), @org2 nvarchar(50), @count int OUTPUT
AS
BEGIN
    INSERT INTO Proc_Pab_Distributor (PAB_NO, Dis_NO, Sold_To_Branch_Code, Is_Valid, Is_Deleted, Is_3PA, IsGroup, Start_Date, End_Date, Created_Date, Updated_Date)
    SELECT DISTINCT a.Factory_ID, a.Dis_NO, a.Sold_To_Branch_Code, 1, 0, 0,
           CASE WHEN ISNULL(a.Sold_To_Branch_Code, '') = '' THEN 1 ELSE 0 END, a.Start_Date, a.End_Date, GETDATE(), GETDATE()
    FROM Base_Agreement a
    WHERE a.Request_Type_Code = '0002' AND ISNULL(a.Factory_ID, '') <> '' AND ISNULL(a.Dis_NO, '') <> ''
      AND NOT EXISTS (SELECT 1 FROM Proc_Pab_Distributor d WHERE d.PAB_NO = a.Factory_ID AND d.Dis_NO = a.Dis_NO
                      AND ISNULL(d.Sold_To_Branch_Code, '') = ISNULL(a.Sold_To_Branch_Code, ''))
    SELECT @count = COUNT(1) FROM Proc_Pab_Distributor
END
GO

-- Runs the sync named by @proc. @syncState 0 only counts (status 0); otherwise status 1, or -1 for an unknown name.
CREATE PROCEDURE [dbo].[Sync_Base_Data]
    @proc nvarchar(100),
    @userId nvarchar(50),
    @syncType nvarchar(50),
    @syncState int,
    @org1 nvarchar(50),
    @org2 nvarchar(50),
    @syncStatus int OUTPUT,
    @syncFinishedCount int OUTPUT
AS
BEGIN
    SET @syncStatus = 1
    SET @syncFinishedCount = 0
    IF @proc = 'Sync_Base_MLFB' EXEC Sync_Base_MLFB @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Base_DI_Basic_Info' EXEC Sync_Base_DI_Basic_Info @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Base_PAB_Basic_Info' EXEC Sync_Base_PAB_Basic_Info @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Base_OEM_List' EXEC Sync_Base_OEM_List @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Base_Region_Code' EXEC Sync_Base_Region_Code @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Base_Branch_Code' EXEC Sync_Base_Branch_Code @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Proc_Pab_Distributor' AND @syncState <> 0 EXEC Sync_Proc_Pab_Distributor @org1 = @org1, @org2 = @org2, @count = @syncFinishedCount OUTPUT
    ELSE IF @proc = 'Sync_Proc_Pab_Distributor' SELECT @syncFinishedCount = COUNT(1) FROM Proc_Pab_Distributor
    ELSE SET @syncStatus = -1
    IF @syncState = 0 AND @syncStatus = 1 SET @syncStatus = 0
END
GO
