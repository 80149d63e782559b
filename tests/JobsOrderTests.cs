/*
 * Integration tests that drive the order, frame order, SO and VCB endpoints of the running web API
 * through a shared server fixture, sending JSON and reading the answers back as JSON. A random
 * five-character suffix N is built into every customer, product, user, project and agreement name,
 * so each run works on its own rows. The first instance constructed runs Setup, which writes
 * approval definitions, master data, a customer, two roles with a user each, and an approved
 * offer. Every test then saves orders against that offer or its customer. Requests go either
 * through the fixture's Get and Post or through Send and As, which put a chosen login and role
 * into headers so a test can act as the distributor or the CoC user. API result keys are compared
 * through Msg.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Orders, frame orders, SO rows and VCB orders: an order from an approved offer
    // through the order, SO and VCB endpoints, acting as the admin, a distributor and a CoC user.
    [Collection("Server")]
    public class JobsOrderTests
    {
        readonly ServerFixture server;
        /// <summary>
        /// First five characters of a new GUID's hex form, upper-cased, for example "3F9A0". The
        /// field is static, so every test in the run shares one suffix and the names built from it.
        /// </summary>
        static readonly string N = Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper();
        /// <summary>
        /// Line and Setup give products starting with 3AH the group MVC and the rest CP. M1 and M2
        /// are therefore MVC products and M3 and M4 are CP products.
        /// </summary>
        static readonly string Cust = "OC" + N, M1 = "3AH5" + N + "1", M2 = "3AH5" + N + "2", M3 = "6ES7" + N + "1", M4 = "6ES7" + N + "2";
        /// <summary>
        /// Logins of the distributor user and the CoC user that Setup creates.
        /// </summary>
        static readonly string Ext = "ext" + N, Coc = "coc" + N;
        /// <summary>
        /// Null until Setup has run once in this process. Afterwards it holds the FORMID of the
        /// approved offer that SaveOrder(params) links orders to.
        /// </summary>
        static string offerId;
        /// <summary>
        /// Role IDs that Setup looks up after saving the two roles. As and Send pass them in the
        /// CurrentRoleID header.
        /// </summary>
        static int extRole, cocRole;

        public JobsOrderTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so the static offerId makes Setup run
            // only for the first one.
            if (offerId == null) Setup();
        }

        /// <summary>
        /// Reads the result key that the API puts under mate.message. If the answer has no mate
        /// object, the second indexer throws a NullReferenceException.
        /// </summary>
        static string Msg(JToken r) => (string)r["mate"]["message"];
        /// <summary>
        /// Paged request body: page 1 of 10, sorted ascending by sort when one is given, and item
        /// as the filter.
        /// </summary>
        static object Page(object item, string sort = null) => new { PageParam = new { pageNum = 1, pageSize = 10, sortItem = sort, sortType = "asc" }, ItemParam = item };
        /// <summary>
        /// Builds an offer or order line whose three quantities all equal qty. Its special discount
        /// is 5, which the export reads back as 0.05. The list price defaults to 100, as in Setup's
        /// master data.
        /// </summary>
        static object Line(string mlfb, int sort, int qty, string standard = "1", decimal price = 100) => new
        {
            Mlfb = mlfb, PG0 = mlfb.StartsWith("3AH") ? "MVC" : "CP", PG1 = "P1", PG2 = "P2", Sort_No = sort, Initial_Qty = qty, Offer_Qty = qty, Approval_Qty = qty,
            Standard = standard, Offer_Special_Discount_Off = 5m, List_Price = price
        };

        /// <summary>The action's answer, called as login in role.</summary>
        HttpResponseMessage Send(string login, int role, string url, HttpContent content = null)
        {
            // No content means GET and any content means POST. No other verb can be sent through
            // this helper.
            var req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
            // The fixture's ticket authenticates the call. The two headers below choose the login
            // and role the tests act as.
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", server.Ticket);
            req.Headers.Add("CurrentRoleID", role.ToString());
            req.Headers.Add("CurrentLoginID", login);
            // .Result blocks the test thread until the answer arrives.
            return server.Client.SendAsync(req).Result;
        }

        JToken As(string login, int role, string url, object body = null, HttpContent content = null)
        {
            // Explicit content, such as a multipart file, wins over body. A body alone is
            // serialized as JSON, and with neither the call is a GET.
            var t = JToken.Parse(Send(login, role, url, content ?? (body == null ? null : Json(body))).Content.ReadAsStringAsync().Result);
            // Some actions answer with a JSON string whose text is itself JSON. That text is
            // parsed a second time, so callers get the same object shape either way.
            return t.Type == JTokenType.String ? JToken.Parse((string)t) : t;
        }

        static JObject With(object a, object b)
        {
            // Properties of b replace those of a that have the same name. For example, Form
            // overlays approval fields on the order as read back.
            var o = JObject.FromObject(a);
            o.Merge(JObject.FromObject(b));
            return o;
        }

        /// <summary>
        /// Parses an answer that arrives as a JSON string holding a JSON object. Unlike As, it does
        /// not accept a plain object answer.
        /// </summary>
        static JObject Answer(HttpResponseMessage r) => JObject.Parse((string)JToken.Parse(r.Content.ReadAsStringAsync().Result));
        static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        /// <summary>
        /// Multipart body with a single part named "file", as the upload actions read it.
        /// </summary>
        static MultipartFormDataContent File(byte[] data, string name) => new MultipartFormDataContent { { new ByteArrayContent(data), "file", name } };
        /// <summary>
        /// Always calls as admin in role 1. Without a body it is a GET, which is how the Download
        /// actions are fetched.
        /// </summary>
        byte[] Bytes(string url, object body = null) => Send("admin", 1, url, body == null ? null : Json(body)).Content.ReadAsByteArrayAsync().Result;

        /// <summary>A task of the workflow engine, which is not rebuilt: its row is written as the engine would.</summary>
        static void AddTask(string id, int status, string step)
        {
            // Writes the engine's Tasks row directly, with incident 0 and assigned to
            // ULTIMUS/admin. In the first test a status-1 BDM task and a status-2 Sales task are
            // added, and a search for Status "1" finds only the BDM one.
            ServerFixture.Sql("UltimusDB", "insert into Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS) values (@p0, 'Order', 0, @p1, 'ULTIMUS/admin', @p2)", id, step, status);
        }

        int Role(string name, string mark)
        {
            // Saves a valid role in org 0001/00010001 with no menus or users. Users are tied to
            // the role later through UserRalate.
            server.Post("User/Post_RoleSave", new { RoleInfo = new { Role_Name = name, Role_Mark = mark, Org1 = "0001", Org2 = "00010001", Is_Valid = true }, RoleMenus = new object[0], RoleUsers = new object[0] });
            var roles = server.Post("User/Post_GetRoles", new { ItemParam = new { Role_Name = name, Org1 = "", Org2 = "" }, PageParam = new { pageNum = 1, pageSize = 10 } })["data"]["list"];
            // Takes the first listed role whose name matches exactly, because the name search may
            // return more than one row.
            return (int)roles.First(r => (string)r["Role_Name"] == name)["Role_ID"];
        }

        /// <summary>Approval definitions of offers and orders for the test's customer, master data, a distributor and a CoC user, and an approved offer.</summary>
        void Setup()
        {
            // A single approval node, BDM, with one user, bdm+N. It goes in as JSON text in Node1.
            // After submit, the order's BDM field reads this login back.
            string node = JsonConvert.SerializeObject(new { Node_ID = 1, Node_Name = "BDM", Users = new[] { new { ID = 1, Login_ID = "bdm" + N } } });
            // One definition each for categories 0001 and 0002 of customer Cust in org
            // 0001/00010001. The offers and orders below use category 0002 in that org.
            foreach (var c in new[] { "0001", "0002" })
                Assert.Equal("batchinsert_msg_12", Msg(server.Post("WorkFlow/Post_Save_WorkFlow", new { WF_Definition_Name = "wf" + c + N, WF_Category = c, WF_Type = "2", Org1 = "0001", Org2 = "00010001", Sold_To = Cust, Is_valid = true, PG0 = "All", PG1 = "All", PG2 = "All", Node20 = "0", Node1 = node })));
            // Master data for all four products at list price 100, with the same product groups
            // that Line assigns.
            foreach (var m in new[] { M1, M2, M3, M4 })
                Assert.Equal("Save_Success", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", new { BaseMLFBInfo = new { Mlfb_Sort_Option = m, List_Price = 100 }, BaseMLFBMDInfo = new { PG0 = m.StartsWith("3AH") ? "MVC" : "CP", PG1 = "P1", PG2 = "P2", PG6 = "0", Is_Valid = true } })));
            server.Post("BaseSoldTo/Post_BaseSoldToSave", new { BaseSoldToInfo = new { Cusomer_NO = Cust, Company_Name_CN = "Buyer" + N }, BaseSoldToContactInfo = new object[0], BaseSoldToSalesInfo = new object[0] });
            extRole = Role("VCB" + N, "VCB_Distributor");
            cocRole = Role("工厂coc", "coc");
            // Ext is an external user (type "2") bound to Cust in the distributor role. Coc is
            // type "1" with no customer, in the coc role.
            foreach (var u in new[] { new { Login_ID = Ext, User_Type = "2", Customer_NO = Cust, Role = extRole }, new { Login_ID = Coc, User_Type = "1", Customer_NO = (string)null, Role = cocRole } })
                Assert.Equal("successMessage012", Msg(server.Post("User/Post_UserSave", new { UserInfo = new { u.Login_ID, Password = "x", u.User_Type, u.Customer_NO, User_Name_CN = u.Login_ID, IsGroup = true, Is_Valid = true }, UserRalate = new[] { new { Role_ID = u.Role } }, UserVbezs = new object[0] })));

            offerId = ApprovedOffer();
        }

        /// <summary>An offer of M1 (2) and M2 (3), submitted and approved; answers its FORMID. One offer a project and application.</summary>
        string ApprovedOffer(string application = "A1")
        {
            string id = Guid.NewGuid().ToString();
            var lines = new[] { Line(M1, 1, 2), Line(M2, 2, 3) };
            // Offer of M1 ×2 and M2 ×3 for project P+N with the given application. The first test
            // passes "A2" so that its offer does not share project and application with Setup's
            // "A1" offer.
            Assert.Equal("Submitsuccessfully", Msg(server.Post("Offer/Post_SubmitOffer", new { offerInfo = new { FORMID = id, Category = "0002", Application = application, Project_Id = "P" + N, Customer_No = Cust, Sales_BA_Name = 1, Branch_Violation_Reason = "-", Gross_Margin = 20, org1 = "0001", org2 = "00010001" }, dtInfo = lines })));
            // The offer as read back, with the approval fields on top. ActionType "1" approves
            // here; the reject test below sends "2".
            var offer = With(Offer(id), new { Status = 2, TaskID = "T-" + N, StepName = "BDM", ActionType = "1", Comments = "ok" });
            Assert.Equal("处理成功", Msg(server.Post("Offer/Post_ApprovalOffer", new { offerInfo = offer, dtInfo = lines })));
            return id;
        }

        /// <summary>Saves a draft order of the approved offer for the test's customer; answers its FORMID.</summary>
        string SaveOrder(params object[] lines) => SaveOrder(offerId, lines);

        string SaveOrder(string offer, params object[] lines)
        {
            string id = Guid.NewGuid().ToString();
            // Links the order to the offer by FORMID and by the Offer_NO read back from it.
            // Project_Name "Plant "+N reappears later in the SO list.
            var order = new { FORMID = id, Round = 1, Offer_Form_ID = offer, Offer_No = (string)Offer(offer)["Offer_NO"], Category = "0002", Application = "A1", Project_Id = "P" + N, Project_Name = "Plant " + N, Customer_No = Cust, Sales_BA_Name = 1, Gross_Margin = 20, Org1 = "0001", Org2 = "00010001" };
            Assert.Equal("Success", Msg(server.Post("Order/Post_SaveOrder", new { orderInfo = order, dtInfo = lines })));
            return id;
        }

        JObject Offer(string id) => (JObject)server.Get("Offer/Get_GetOfferDetils?Formid=" + id)["data"]["dt"]["dt_first"][0];
        /// <summary>
        /// Holds the order row under "order", its lines under "orderdetil", and further tables and
        /// messages such as offerFormId and gValue.
        /// </summary>
        JObject Detail(string id) => (JObject)server.Get("Order/Get_GetOrderDetils?formid=" + id)["data"]["data"];

        /// <summary>The order as read back, with the fields the submit and approval forms add.</summary>
        JObject Form(string id, object extra) => With(With(Detail(id)["order"][0], new { org1 = "0001", org2 = "00010001", Branch_Violation_Reason = "-" }), extra);

        JToken Lines(string id) => Detail(id)["orderdetil"];

        [Fact]
        public void Order_from_an_approved_offer_is_saved_read_submitted_approved_listed_exported_and_deleted()
        {
            // Its single line is M1 ×2 with Standard "0" at price 90.
            string offer = ApprovedOffer("A2"), id = SaveOrder(offer, Line(M1, 1, 2, "0", 90));
            var again = Form(id, new { });
            again.Remove("Id");   // saved again without its Id, the form is still one row
            // The second save keeps the M1 line and adds M2 ×1.
            Assert.Equal("Success", Msg(server.Post("Order/Post_SaveOrder", new { orderInfo = again, dtInfo = new[] { Line(M1, 1, 2, "0", 90), Line(M2, 2, 1) } })));
            var detail = Detail(id);
            // Single checks that the second save did not add a row. The number the server gives
            // starts with SPREM.
            string no = (string)detail["order"].Single()["Order_NO"];
            Assert.StartsWith("SPREM", no);
            Assert.Equal(DateTime.Today, ((DateTime)detail["order"][0]["Created_Date"]).Date);
            Assert.Equal(new[] { M1, M2 }, detail["orderdetil"].Select(l => (string)l["Mlfb"]));
            Assert.Equal(offer, (string)detail["offerFormId"]);
            // The offer holds M1 ×2 and M2 ×3, and the order takes 2 and 1 of them.
            Assert.Equal(new[] { 2, 1 }, detail["orderToOfferQtyDt"].Select(l => (int)l["Order_Qty"]));
            // So the remaining quantities are 2−2 = 0 and 3−1 = 2.
            Assert.Equal(new[] { 0, 2 }, detail["orderToOfferRemainingDt"].Select(l => (int)l["Remaining_Qty"]));
            Assert.Equal("debite价格不变", (string)detail["checkPurchaseMsg"]);

            // Submit names admin as VBEZ1 at a 100 ratio. order_Message9 is the submit answer
            // checked in every test that submits.
            Assert.Equal("order_Message9", Msg(server.Post("Order/Post_SubmitOrder", new { orderInfo = Form(id, new { VBEZ1 = "admin", VBEZ1_Ratio = 100 }), dtInfo = Lines(id) })));
            // The submit queues a NewRequest row in TASKSEND_TEMP whose task ID is Order-Begin.
            Assert.Equal("Order-Begin", ServerFixture.Sql("SPR", "select taskid from TASKSEND_TEMP where formid = @p0 and type = 'NewRequest'", id).Rows[0][0]);
            // TaskID T+N matches the BDM task row added below.
            var order = Form(id, new { TaskID = "T" + N, StepName = "BDM", ActionType = "1", Comments = "fine" });
            // JValue holds integers as Int64, hence 1L. BDM comes from Setup's node and VBEZ1 from
            // the submit.
            Assert.Equal(new object[] { 1L, "bdm" + N, "admin" }, new[] { "Status", "BDM", "VBEZ1" }.Select(k => ((JValue)order[k]).Value));

            AddTask("S" + N, 2, "Sales");
            AddTask("T" + N, 1, "BDM");
            // The Sales task has status 2, so only the status-1 BDM task matches.
            var mine = server.Post("Order/Post_SearchMyAssignment", Page(new { Offer_No = no, Status = "1" }))["data"]["data"].Single();
            Assert.Equal(new[] { "T" + N, "BDM" }, new[] { (string)mine["TASKID"], (string)mine["STEPLABEL"] });
            // A user invited to comment finds the order in My Assignment.
            Assert.Equal("Tip__success", Msg(server.Post("Offer/Post_CommentsSave", new { Formid = id, Remark = "check", SPR_Type = "Order", Invited = Coc })));
            // The CoC user sees the order, with Invited holding its engine account.
            Assert.Equal("ULTIMUS/" + Coc, (string)As(Coc, cocRole, "Order/Post_SearchMyAssignment", Page(new { Offer_No = no }))["data"]["data"].Single()["Invited"]);
            // Enum_SER_029 answers the BDM approval.
            Assert.Equal("Enum_SER_029", Msg(server.Post("Order/Post_ApprovalOrder", new { orderInfo = order, dtInfo = Lines(id) })));

            Assert.Equal(no, (string)server.Post("Order/Post_MyWorkflow", Page(new { Offer_No = no }))["data"]["Rows"].Single()["Order_NO"]);
            // Each view names its rows property differently: AllView uses "dt", the others use
            // "data".
            foreach (var (url, rows) in new[] { ("Post_SearchView", "data"), ("Post_AllView", "dt"), ("Post_SearchViewHis", "data") })
                Assert.Equal("Submitted(提交流程)", (string)server.Post("Order/" + url, Page(new { Offer_No = no, Customer_No = Cust }, "Order_NO"))["data"][rows].Single()["OrderStatus"]);
            var his = (JObject)server.Get("Order/Get_GetOrderDetilsHis?formid=" + id)["data"]["data"];
            // The history copy keeps the order quantities 2 and 1 in dt5.
            Assert.Equal(new[] { 2, 1 }, his["dt5"].Select(l => (int)l["Order_Qty"]));
            // The next round, at list prices, keeps the fixed-price message of the round before; the history is the admin's.
            var round2 = Form(id, new { FORMID = Guid.NewGuid().ToString(), Round = 2 });
            // Without Id, the round-2 form is saved under its new FORMID.
            round2.Remove("Id");
            // Only M1 ×2, now at the default list price of 100 with Standard "1".
            Assert.Equal("Success", Msg(server.Post("Order/Post_SaveOrder", new { orderInfo = round2, dtInfo = new[] { Line(M1, 1, 2) } })));
            Assert.Equal("订单价格不变对应原始报价总价", (string)server.Get("Order/Get_GetOrderDetilsHis?formid=" + round2["FORMID"])["data"]["data"]["rOrderRequired"]);
            Assert.Empty(As(Coc, cocRole, "Order/Post_SearchViewHis", Page(new { Offer_No = no }))["data"]["data"]);

            var list = ServerFixture.Rows(Bytes("Order/Post_OrderExcelOutput", Page(new { Offer_No = no })));
            Assert.Contains(no, list[1]);
            // Column 1 is the product and column 10 the special discount, one line per order line.
            var sheet = ServerFixture.Rows(Bytes("Order/Post_OrderDTOutput", new { formid = id, roleName = "Sales", Order_NO = no }));
            Assert.StartsWith("No.,产品型号", sheet[0]);
            Assert.Equal(new[] { M1, M2 }, sheet.Skip(1).Select(r => r.Split(',')[1]));
            Assert.Equal(new[] { "0.05", "0.05" }, sheet.Skip(1).Select(r => r.Split(',')[10]));   // Offer_Special_Discount_Off/100 of 5
            // Another role than the one acted in gives the columns of the one acted in.
            Assert.DoesNotContain("成本", ServerFixture.Rows(Send(Coc, cocRole, "Order/Post_OrderDTOutput", Json(new { formid = id, roleName = "ADMIN", Order_NO = no })).Content.ReadAsByteArrayAsync().Result)[0]);

            // The delete reports one row removed, and a read afterwards finds no order row.
            Assert.Equal(1, (int)server.Get("Order/Get_Order_Delete?formid=" + id)["data"]["num"]);
            Assert.Empty(Detail(id)["order"]);
        }

        [Fact]
        public void KA_order_registers_its_project_and_a_project_name_in_use_gets_its_message()
        {
            // Category 0005 order with a project registration. The Chinese project name is the
            // same for every call within a run, and only the English name changes.
            object Ka(string en) => new { orderInfo = new { FORMID = Guid.NewGuid(), Round = 1, Category = "0005", Key_Account_Name = "KA" + N }, dtInfo = new object[0], projectInfo = new { FORMID = Guid.NewGuid(), Project_Name_CN = "KA plant " + N, Project_Name_EN = en }, projectdtinfo = new object[0] };
            Assert.Equal("Success", Msg(server.Post("Order/Post_SaveOrder", Ka("A" + N))));
            // The same Chinese name under another English name is refused with Manage_CodeRepeat.
            Assert.Equal("Manage_CodeRepeat", Msg(server.Post("Order/Post_SaveOrder", Ka("B" + N))));
            // Only the first registration exists for that Chinese name.
            Assert.Single(server.Get("Dictionary/Get_GeneralDBData?cells=FORMID&tablename=Proc_Project_Registry&where=" + Uri.EscapeDataString("where Project_Name_CN='KA plant " + N + "'"))["data"]["data"]);
        }

        [Fact]
        public void Submit_refuses_orders_without_customer_sales_body_one_product_group_branch_code_or_definition()
        {
            // A single CP line, M3 ×1.
            string id = SaveOrder(Line(M3, 1, 1));
            // Overlays extra on the order form and sends the given lines, or the saved lines when
            // none are given.
            object Submit(object extra, params object[] lines) => Msg(server.Post("Order/Post_SubmitOrder", new { orderInfo = Form(id, extra), dtInfo = lines.Length > 0 ? JToken.FromObject(lines) : Lines(id) }));
            // An empty customer number is refused with order_Message52.
            Assert.Equal("order_Message52", Submit(new { Customer_No = "" }));
            // A Sales_BA_Name of 0 is refused with order_Message53.
            Assert.Equal("order_Message53", Submit(new { Sales_BA_Name = 0 }));
            // An MVC line and a CP line in one order are refused with order_Message25.
            Assert.Equal("order_Message25", Submit(new { }, Line(M1, 1, 1), Line(M3, 2, 1)));
            // A CP line needs a branch code of the customer or a reason; a DB line needs none.
            Assert.Equal("order_Message57", Submit(new { Branch_Violation_Reason = "" }));
            // Setup wrote no definition for org1 0009, and a DB line needs no branch code. The
            // refusal left is order_Message26.
            Assert.Equal("order_Message26", Submit(new { Branch_Violation_Reason = "", org1 = "0009" }, new { Mlfb = M3, PG0 = "DB", Sort_No = 1, Initial_Qty = 1 }));
        }

        [Fact]
        public void Order_with_the_offers_standard_lines_and_quantities_is_approved_at_submit()
        {
            // The same lines, standards and quantities as the setup offer.
            string id = SaveOrder(Line(M1, 1, 2), Line(M2, 2, 3));
            // Total_Net_Price is set above the offer's total, which gValue reports below.
            Assert.Equal("order_Message9", Msg(server.Post("Order/Post_SubmitOrder", new { orderInfo = Form(id, new { Total_Net_Price = 345.04m }), dtInfo = Lines(id) })));
            var order = Detail(id)["order"][0];
            // Status 2 right after submit, with no approval step taken.
            Assert.Equal(2, (int)order["Status"]);
            Assert.Equal("订单总价大于报价总价", (string)Detail(id)["gValue"]);   // approved above the offer's total
            Assert.NotNull((DateTime?)order["Process_End_Date"]);
            var his = server.Get("ProcessInfo/Get_ApprovalHistory?processName=Order&incident=0&orderNo=" + order["Order_NO"])["data"]["data"]["data"].Single();
            // The single history entry is the submit itself.
            Assert.Equal("提交申请", (string)his["Action"]);
        }

        [Fact]
        public void An_approver_rejects_an_order_and_a_taken_pre_order_number_is_refused()
        {
            // M1 ×2 with Standard "0".
            string id = SaveOrder(Line(M1, 1, 2, "0"));
            Assert.Equal("order_Message9", Msg(server.Post("Order/Post_SubmitOrder", new { orderInfo = Form(id, new { Pre_Order_No = "PO" + N }), dtInfo = Lines(id) })));
            // ActionType "2" rejects the order, and Enum_COMMON_042 is the answer.
            Assert.Equal("Enum_COMMON_042", Msg(server.Post("Order/Post_ApprovalOrder", new { orderInfo = Form(id, new { TaskID = "R" + N, StepName = "BDM", ActionType = "2", Comments = "no" }), dtInfo = Lines(id) })));
            // A rejected order has Status 4.
            Assert.Equal(4, (int)Detail(id)["order"][0]["Status"]);

            string other = SaveOrder(Line(M2, 1, 1));
            // A second order claiming the pre-order number that the rejected order still holds.
            var taken = new { orderInfo = Form(other, new { Pre_Order_No = "PO" + N }), dtInfo = Lines(other) };
            // Save and submit refuse it with different keys.
            Assert.Equal("Exist_AT_THE_SAME_TIME", Msg(server.Post("Order/Post_SaveOrder", taken)));
            Assert.Equal("order_Message18", Msg(server.Post("Order/Post_SubmitOrder", taken)));
        }

        [Fact]
        public void Frame_order_lines_come_from_an_upload_priced_by_agreement_then_submitted_by_the_distributor_and_approved()
        {
            // Sheet rows are M3 with quantity 2 and special discount "5%", and M4 with 1 and "6".
            byte[] sheet = ServerFixture.Xlsx("MLFB,Brief,PG0,PG1,PG2,PG3,Catalog,LPrice,Qty,StdDisc,SpecDisc,Net", M3 + ",a,,,,,,,2,,5%,", M4 + ",b,,,,,,,1,,6,");
            var lines = Answer(server.Upload("Order/Post_Upload_MLFB_Data_Frame", "lines.xlsx", sheet))["data"]["data"];
            // The upload answers "5%" as 5, so the percent sign is dropped.
            Assert.Equal(new[] { M3 + ":2:5", M4 + ":1:6" }, lines.Select(l => l["MLFB_Sort_Option"] + ":" + l["Initial_Qty"] + ":" + l["Initial_Special_Discount_Off"]));

            // Agreement of type 0003 for Cust on CP/P1. The first step starts at 0 with discount
            // 30, the second at 500 with discount 35.
            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", new { BaseAgreementInfo = new { ID = 0, Agreement_NO = "AG" + N, Dis_NO = Cust, Request_Type_Code = "0003", Org1 = "0001", Org2 = "00010001", Start_Date = "2020-01-01", End_Date = "2099-01-01" }, BaseAgreementDetailInfo = new[] { new { PG0 = "CP", PG1 = "P1", Step1 = 0, Step1_Discount = 30, Step2 = 500, Step2_Discount = 35 } }, Type = "New" })));
            Assert.Equal("AG" + N, (string)server.Get("Order/Get_AgreeMentNo?type=0003&venderNo=" + Cust)["data"]["data"].Single()["Agreement_NO"]);
            var priced = Answer(server.Upload("Order/Post_Upload_MLFB_Data_FrameNew?agreementNo=AG" + N, "lines.xlsx", sheet, new { Org1 = "0001", Org2 = "00010001" }));
            // the total list price, 300, is compared with the steps as a number: the first step (0 to 500)
            Assert.Equal(new[] { 30m, 30m }, priced["data"]["data"].Select(l => (decimal)l["Initial_Special_Discount_Off"]));

            string id = Guid.NewGuid().ToString();
            // Frame order of category 0003 in branch 00010003. The refusal test below shows
            // 00010001 turned away for a CP line.
            var frame = new { FORMID = id, Round = 1, Status = 1, ApplicantType = "2", ApplicantManager = "admin", Category = "0003", Customer_No = Cust, Sold_To_Name_CN = "Buyer" + N, Org1 = "0001", Org2 = "00010003", org2 = "00010003", Comments = "-" };
            var dt = new[] { Line(M3, 1, 2), Line(M4, 2, 1) };
            // The distributor saves with Status 1, and TMP12 is the answer.
            Assert.Equal("TMP12", Msg(As(Ext, extRole, "Order/Post_SaveFrameOrder", new { orderInfo = frame, dtInfo = dt })));
            // The admin saves the read-back order again with Status 2.
            var order = With(Detail(id)["order"][0], new { Status = 2, org2 = "00010003" });
            Assert.Equal("TMP12", Msg(server.Post("Order/Post_SaveFrameOrder", new { orderInfo = order, dtInfo = dt })));
            // The second save approves the order and keeps Round 1.
            Assert.Equal(new object[] { 2L, 1L }, new[] { "Status", "Round" }.Select(k => ((JValue)Detail(id)["order"][0][k]).Value));
            var his = server.Get("ProcessInfo/Get_ApprovalHistory?processName=ORDER&incident=0&orderNo=" + order["Order_NO"])["data"]["data"]["data"];
            // The history shows the distributor's submit followed by the admin's approval.
            Assert.Equal(new[] { "提交申请:" + Ext, "同意:admin" }, his.Select(h => h["Action"] + ":" + h["ApproveAccount"]));

            server.Upload("FileOpt/Post_Upload_Attachment?formid=" + id, "spec.xlsx", sheet);
            // The attachment is listed by its name without the extension.
            Assert.Equal("spec", (string)server.Post("Order/Post_OrderAllAttachment", new { Order_No = order["Order_NO"] })["data"]["data"].Single()["File_Name"]);
        }

        [Fact]
        public void Frame_order_refuses_mixed_MVC_lines_a_line_without_branch_code_and_uploads_with_missing_cells()
        {
            // Saves a frame order for Cust in branch org2 with the given lines.
            object Save(string org2, params object[] lines) => Msg(server.Post("Order/Post_SaveFrameOrder", new { orderInfo = new { FORMID = Guid.NewGuid(), Status = 1, Customer_No = Cust, org2 }, dtInfo = lines }));
            // An MVC line mixed with a CP line is refused with ERR59.
            Assert.Equal("ERR59", Save("00010003", Line(M1, 1, 1), Line(M3, 2, 1)));
            // A CP line in branch 00010001 is refused with ERR60.
            Assert.Equal("ERR60", Save("00010001", Line(M3, 1, 1)));
            // A row with no quantity is refused as missing information.
            var missing = server.Upload("Order/Post_Upload_MLFB_Data_Frame", "lines.xlsx", ServerFixture.Xlsx("MLFB,Brief,PG0,PG1,PG2,PG3,Catalog,LPrice,Qty,StdDisc,SpecDisc,Net", M3 + ",a,,,,,,,,,5,"));
            Assert.Equal("REQUIRE_INFO_MIS", Msg(Answer(missing)));
            // A post with no file at all gets NO_FILE_UPLOAD.
            Assert.Equal("NO_FILE_UPLOAD", Msg(server.Post("Order/Post_Upload_MLFB_Data_Frame", new { })));
        }

        [Fact]
        public void SO_rows_of_an_order_are_saved_listed_and_deleted()
        {
            string id = SaveOrder(Line(M1, 1, 2), Line(M2, 2, 3));
            string no = (string)Detail(id)["order"][0]["Order_NO"];
            // SO2 is added before SO1.
            Assert.Equal("Success_Add", Msg(server.Post("ProcSO/Post_Proc_SOSave", new { Order_NO = no, SO_NO = "SO2" + N })));
            Assert.Equal("Success_Add", Msg(server.Post("ProcSO/Post_Proc_SOSave", new { Order_NO = no, SO_NO = "SO1" + N })));
            var rows = server.Post("ProcSO/Post_SearchProcSOList", Page(new { Order_NO = no }, "SO_NO"))["data"];
            // Sorting ascending by SO_NO lists SO1 first, whatever the insert order.
            Assert.Equal(new[] { "SO1" + N, "SO2" + N }, rows["data"].Select(r => (string)r["SO_NO"]));
            Assert.Equal("Plant " + N, (string)rows["data"][0]["Project_Name"]);
            var first = (JObject)rows["data"][0];
            // The first listed row, SO1, is posted again with its ID and a new number.
            first["SO_NO"] = "SO3" + N;
            Assert.Equal("Success_Add", Msg(server.Post("ProcSO/Post_Proc_SOSave", first)));
            Assert.Equal("SO3" + N, (string)server.Post("ProcSO/Post_SearchProcSOList", Page(new { SO_NO = "SO3" + N }))["data"]["data"].Single()["SO_NO"]);
            Assert.Equal(new[] { M1, M2 }, server.Get("ProcSO/Get_Order_DT_ByOrderNo?Order_NO=" + no)["data"]["data"].Select(l => (string)l["Mlfb"]));

            Assert.Equal(1, (int)server.Get("ProcSO/Get_Offer_Delete?id=" + first["ID"])["data"]["data"]);
            // After SO3 is deleted by its ID only SO2 is left. So the save with an ID changed the
            // SO1 row instead of adding one.
            Assert.Equal(new[] { "SO2" + N }, server.Post("ProcSO/Post_SearchProcSOList", Page(new { Order_NO = no }))["data"]["data"].Select(r => (string)r["SO_NO"]));
            // Posting "null" instead of a row gives Error_nofound.
            Assert.Equal("Error_nofound", Msg(server.Post("ProcSO/Post_Proc_SOSave", "null")));
        }

        [Fact]
        public void VCB_order_is_initialised_at_submit_confirmed_by_distributor_and_CoC_reported_exported_and_reset()
        {
            // M1 keeps Standard "1" and M2 has Standard "0".
            string id = SaveOrder(Line(M1, 1, 2), Line(M2, 2, 3, "0"));
            // DO_VCB on submit opens a VCB review of the order.
            Assert.Equal("order_Message9", Msg(server.Post("Order/Post_SubmitOrder", new { orderInfo = Form(id, new { DO_VCB = true }), dtInfo = Lines(id) })));
            string no = (string)Detail(id)["order"][0]["Order_NO"], q = "?Order_NO=" + no;
            // The distributor has one open VCB task. The endpoint below answers the same count as
            // a bare number.
            Assert.Equal("1", (string)As(Ext, extRole, "OrderVCB/Get_VCBTaskCount")["data"]["count1"]);
            Assert.Equal(1, (int)As(Ext, extRole, "OrderVCB/Get_VCBTaskCountforfore2e"));
            Assert.Equal(no, (string)As(Ext, extRole, "OrderVCB/Post_VCBSearchOrders", Page(new { Order_No = no, Action_Status = "1" }))["data"]["data"].Single()["Order_NO"]);
            var products = As(Ext, extRole, "OrderVCB/Get_VCBOrderInfo" + q)["data"]["product_list"];
            // Both products start with technical status 1.
            Assert.Equal(new[] { M1 + ":1", M2 + ":1" }, products.Select(p => p["Product_Id"] + ":" + p["Product_Tech_Status"]));
            // The first product is M1. Its query string is reused for the product reads and
            // uploads below.
            string dtId = (string)products[0]["Order_DT_Id"], product = $"Project_Id=P{N}&Order_NO={no}&Product_Id={M1}&Order_DT_Id={dtId}";
            var review = new { Project_Id = "P" + N, Order_No = no, Product_Id = M1, Order_DT_Id = dtId, Action_Type = "1" };
            JToken Product() => As(Ext, extRole, "OrderVCB/Get_VCBProductInfo?" + product)["data"];
            Assert.Equal(5, (int)Product()["main"][0]["Total_Qty"]);

            var draft = As(Ext, extRole, "OrderVCB/Post_VCBUploadFile?" + product, content: File(new byte[] { 1, 2 }, "draft.xlsx"))["data"];
            Assert.Equal("draft.xlsx", (string)draft["filename"]);
            // The distributor submits the draft, and the task passes to the CoC user.
            As(Ext, extRole, "OrderVCB/Post_VCBSubmit", With(review, new { File_Name = draft["filename"], File_Path = draft["filepath"], Diagram_No1_Name = "D1" }));
            Assert.Equal("1", (string)As(Coc, cocRole, "OrderVCB/Get_VCBTaskCount")["data"]["count1"]);
            var drawing = As(Coc, cocRole, "OrderVCB/Post_VCBUploadFile?" + product, content: File(new byte[] { 3 }, "drawing.pdf"))["data"];
            // The CoC user answers with a drawing, a second diagram number and Is_Standard 0.
            As(Coc, cocRole, "OrderVCB/Post_VCBSubmit", With(review, new { File_Name = "drawing.pdf", File_Path = drawing["filepath"], Sec_Diagram_NO = "X" + N, Is_Standard = 0 }));
            // After both steps M1 has status 3 and holds the draft name and the CoC user.
            Assert.Equal(new object[] { 3L, "draft.xlsx", Coc }, new[] { "Status", "Draft_Name", "User_No2_Name" }.Select(k => ((JValue)Product()["content_list"][0][k]).Value));
            // The distributor's plain review confirms the product.
            As(Ext, extRole, "OrderVCB/Post_VCBSubmit", review);

            var info = As(Coc, cocRole, "OrderVCB/Get_VCBOrderInfo" + q)["data"];
            // The order's technical status is now 2 and M1's is 4, with a report location.
            Assert.Equal(2, (int)info["main"][0]["Order_Tech_Status"]);
            string report = (string)info["product_list"][0]["Product_Pdf_Location"];
            Assert.Equal(4, (int)info["product_list"][0]["Product_Tech_Status"]);
            var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(Bytes("OrderVCB/Download?path=" + report)));
            // The report is a zip of a CoC pdf and xlsx named after the product. The names are
            // sorted so zip order does not matter.
            Assert.Equal(new[] { M1 + "_CoC.pdf", M1 + "_CoC.xlsx" }, zip.Entries.Select(e => e.FileName).OrderBy(e => e));
            var tip = server.Post("OrderVCB/Post_UpdateDrawingTip", new { Project_Id = "P" + N, Order_No = no, Product_Id = M1, Round = 1, Is_Review = true, Diagram_No1_Name = "D2" });
            // Renaming the drawing of a reviewed product gets DRAWINGCHINESECHANGE and the stored
            // name D1.
            Assert.Equal(new[] { "DRAWINGCHINESECHANGE", "D1" }, new[] { Msg(tip), (string)tip["data"]["DBDrawingNo"] });

            var export = ServerFixture.Rows(Bytes("OrderVCB/Download?path=" + server.Get("OrderVCB/Get_VCBExportMLFBList" + q)["data"]["url"]));
            // Column 0 holds each product's status text, M1 first.
            Assert.Equal(new[] { "技术确认完成", "待客户上传需求" }, export.Skip(1).Select(r => r.Split(',')[0]));
            var orders = ServerFixture.Rows(Bytes("OrderVCB/Download?path=" + As(Coc, cocRole, "OrderVCB/Post_VCBExportOrderList", new { ItemParam = new { Order_No = no } })["data"]["url"]));
            // The first two columns of the order list row are the order's status text and its
            // number.
            Assert.Equal("进行中," + no, string.Join(",", orders[1].Split(',').Take(2)));
            // A raw read shows the answer is a JSON string, quotes included.
            Assert.Equal("\"VCB training is required before the first review.\"", server.Raw(HttpMethod.Get, "OrderVCB/Get_VCBTraining").Content.ReadAsStringAsync().Result);

            Assert.Equal("\"SUCCESS\"", server.Raw(HttpMethod.Get, "OrderVCB/ResetVCBOrder?orderNo=" + no).Content.ReadAsStringAsync().Result);
            // Resetting the order puts both products back to status 1.
            Assert.Equal(new[] { 1, 1 }, server.Get("OrderVCB/Get_VCBOrderInfo" + q)["data"]["product_list"].Select(p => (int)p["Product_Tech_Status"]));
            // A key of the wrong length is refused.
            Assert.Contains("KEY-1-8 WRONG", server.Raw(HttpMethod.Get, "OrderVCB/ResetAllVCBOrders?key=1").Content.ReadAsStringAsync().Result);
            server.Raw(HttpMethod.Get, "OrderVCB/ResetAllVCBOrders?key=12345678");
            // With an accepted key the reset of all orders leaves both products at status 5.
            Assert.Equal(new[] { 5, 5 }, server.Get("OrderVCB/Get_VCBOrderInfo" + q)["data"]["product_list"].Select(p => (int)p["Product_Tech_Status"]));
            server.Raw(HttpMethod.Get, "OrderVCB/InitOldVCBOrders");
            // InitOldVCBOrders sets the order's technical status back to 1.
            Assert.Equal(1, (int)server.Get("OrderVCB/Get_VCBOrderInfo" + q)["data"]["main"][0]["Order_Tech_Status"]);
        }

        [Fact]
        public void Unknown_orders_reviews_files_and_customers_get_their_messages()
        {
            // An unknown order number gets er_NoOrder from both the info and the export actions.
            Assert.Equal("er_NoOrder", Msg(server.Get("OrderVCB/Get_VCBOrderInfo?Order_NO=none")));
            Assert.Equal("er_NoOrder", Msg(server.Get("OrderVCB/Get_VCBExportMLFBList?Order_NO=none")));
            // An upload with no file gets er_FileNotFound.
            Assert.Equal("er_FileNotFound", Msg(server.Post("OrderVCB/Post_VCBUploadFile?Project_Id=P&Order_NO=none&Product_Id=M&Order_DT_Id=0", new { })));
            string no = (string)Detail(SaveOrder(Line(M3, 1, 1)))["order"][0]["Order_NO"];
            // A VCB submit on an order that never went through a DO_VCB submit gets
            // open_plan_exists.
            Assert.Equal("open_plan_exists", Msg(server.Post("OrderVCB/Post_VCBSubmit", new { Project_Id = "P", Order_No = no, Product_Id = M3, Order_DT_Id = "0", Action_Type = "1" })));
            // A user in a distributor's role with no customer of its own.
            Assert.Equal("successMessage012", Msg(server.Post("User/Post_UserSave", new { UserInfo = new { Login_ID = "nc" + N, User_Type = "1", Is_Valid = true }, UserRalate = new[] { new { Role_ID = extRole } }, UserVbezs = new object[0] })));
            // A distributor-role user without a customer gets Common_NoHasAuth.
            Assert.Equal("Common_NoHasAuth", Msg(As("nc" + N, extRole, "OrderVCB/Post_VCBSearchOrders", Page(new { }))));
            // Downloading an unknown path answers 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, server.Raw(HttpMethod.Get, "OrderVCB/Download?path=none.zip").StatusCode);
            // For this customer and ship-to the lookup returns a null data value.
            Assert.Equal(JTokenType.Null, server.Post("Order/Post_OrderForDamexE", new { End_User_Name_CN = "E", Customer_No = Cust, Ship_To_Code = "S" })["data"]["data"].Type);
        }
    }
}
