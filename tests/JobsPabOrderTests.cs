/*
 * Runs the order and pre-order web API end to end over HTTP and checks each step's answer codes,
 * statuses, quantities and spreadsheets. The first constructor call builds a shared set of roles,
 * sold-tos, agreements, users and products in the static S, and every test then makes its own
 * orders under a fresh project or offer name so that searches stay separate. Every request goes
 * through Send, which sets the fixture's ticket plus per-user login and role headers. Parse
 * unwraps the reply and Message reads its outcome code. The NPOI helpers turn downloaded sheets
 * into text rows, build sheets from rows, or fill one column of a download before it is uploaded
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Distributor orders (PabOrder) and pre-orders (PreOrder), through HTTP as a panel builder (PAB),
    // a distributor and the administrator. The parties are made once through the user, sold-to,
    // agreement, sync and product endpoints; each test makes its own orders.
    [Collection("Server")]
    public class JobsPabOrderTests
    {
        /// <summary>
        /// Shared host and client; its Ticket authorises every request, whoever the headers name.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// xUnit makes a new instance for each test, so the lock and the null check on the static S
        /// make the first constructor run Setup and every later test reuse those parties.
        /// </summary>
        public JobsPabOrderTests(ServerFixture server) { this.server = server; lock (typeof(JobsPabOrderTests)) if (S == null) S = Setup(); }

        /// <summary>
        /// A login plus the role it acts in; one login can appear in several Who values with
        /// different roles.
        /// </summary>
        class Who { public string Login; public int Role; }
        class Parties
        {
            /// <summary>
            /// Pab is the panel builder's number, D1 and D2 are distributor numbers, Company is
            /// D1's company name and Mlfb1 and Mlfb2 are the two product codes made in Setup.
            /// </summary>
            public string Pab, D1, D2, Company, Mlfb1, Mlfb2;
            /// <summary>
            /// PabUser, Dis, Buyer and Sales are the acting users; Buyer and Sales share Dis's
            /// login, and OtherOrg shares PabUser's login.
            /// </summary>
            public Who PabUser, Dis, Buyer, Sales, OtherOrg;
        }
        /// <summary>
        /// Set once by the constructor and read by every test.
        /// </summary>
        static Parties S;
        /// <summary>
        /// Role 1 is sent as the admin's CurrentRoleID header.
        /// </summary>
        static readonly Who Admin = new Who { Login = "admin", Role = 1 };
        /// <summary>
        /// Computed once when the class loads, in yyyy-MM-dd form, to match Created_Date and the
        /// date filters that the tests send.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// The first 8 hex digits of a new GUID in upper case, for example "3F9A0C12", which keep
        /// names unique between runs.
        /// </summary>
        static string Uid() => Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        /// <summary>
        /// Builds the fixed parties in dependency order: roles first, then sold-tos and agreements,
        /// then the sync, then users that refer to those roles, then products.
        /// </summary>
        Parties Setup()
        {
            string s = Uid();
            // With s = "3F9A0C12", Mlfb1 is "6ES73F9A0C121" and D1 is "D13F9A0C12"; D1 sorts
            // before D2, which the first test relies on.
            var p = new Parties { Pab = "P" + s, D1 = "D1" + s, D2 = "D2" + s, Company = "Dis one " + s, Mlfb1 = "6ES7" + s + "1", Mlfb2 = "6ES7" + s + "2" };
            // Each key becomes the first word of a role name and each value is sent as that role's
            // Role_Mark.
            var marks = new Dictionary<string, string> { { "PAB", "PAB" }, { "BA", "分销商商务" }, { "Buyer", "分销商采购" }, { "Sales", "分销商销售" }, { "Other", "PAB" } };
            foreach (var m in marks)
                Post(Admin, "User/Post_RoleSave", new { RoleInfo = new { Role_ID = 0, Role_Name = m.Key + " " + s, Role_Mark = m.Value, Org1 = "0001", Org2 = m.Key == "Other" ? "00010003" : "00010001", Is_Valid = true }, RoleMenus = new object[0], RoleUsers = new object[0] });
            // Filters by s so that only this run's roles come back, and Split(' ')[0] turns a name
            // such as "BA 3F9A0C12" back into the key "BA".
            var roles = Post(Admin, "User/Post_GetRoles", new { PageParam = new { pageNum = 1, pageSize = 10 }, ItemParam = new { Role_Name = s, Org1 = "", Org2 = "" } })["data"]["list"]
                .ToDictionary(r => ((string)r["Role_Name"]).Split(' ')[0], r => (int)r["Role_ID"]);
            roles["Other"] = roles["Sales"] + 1;   // made right after; the admin's list leaves out other organisations
            // Two-digit year, plus one from October onward: in 2024 a month of 10 gives "FY25",
            // and a month of 9 gives "FY24".
            string fy = "FY" + (DateTime.Now.Year % 100 + (DateTime.Now.Month > 9 ? 1 : 0));
            // Each distributor gets a sold-to and an agreement tying it to the PAB through
            // Factory_ID; the agreement number "A"+d is reused in the special-discount test.
            foreach (var d in new[] { p.D1, p.D2 })
            {
                // "Sold-to " + d is the Dis_NAME that the distributor-list test expects.
                Post(Admin, "BaseSoldTo/Post_BaseSoldToSave", new { BaseSoldToInfo = new { ID = 0, Cusomer_NO = d, Company_Name_CN = "Sold-to " + d, Is_Valid = true }, BaseSoldToContactInfo = new object[0], BaseSoldToSalesInfo = new object[0] });
                // The date range from 2020 to 2099 keeps the agreement in force whenever the tests
                // run.
                Post(Admin, "BaseAgreement/Post_BaseAgreementSave", new { BaseAgreementInfo = new { ID = 0, Agreement_NO = "A" + d, Factory_ID = p.Pab, Dis_NO = d, Sold_To_Branch_Code = "", Request_Type_Code = "0002", FYear_Code = fy, Start_Date = "2020-01-01", End_Date = "2099-12-31" }, BaseAgreementDetailInfo = new object[0], Type = "" });
            }
            // The pab_dis sync runs after both agreements exist, so that Get_DistributorByPab
            // returns D1 and D2 in the first test.
            Assert.Equal("Synchronization_Successful", Message(Get(Admin, "SyncData/Get_Synchronize?syncType=pab_dis")));
            // The PAB login also holds the "Other" role, so OtherOrg can use that same login from
            // another organisation.
            p.PabUser = User("pab" + s, roles["PAB"], new { ExternalType = "2", PAB_NO = p.Pab }, roles["Other"]);
            // The distributor login is tied to D1 and holds the BA, Buyer and Sales roles; only D1
            // orders appear for it.
            p.Dis = User("dis" + s, roles["BA"], new { ExternalType = "1", Customer_NO = p.D1, IsGroup = true, Company_Name = p.Company, Sold_To_Branch_Code = "" }, roles["Buyer"], roles["Sales"]);
            // Same login as Dis, acting in the Buyer role through the CurrentRoleID header.
            p.Buyer = new Who { Login = p.Dis.Login, Role = roles["Buyer"] };
            p.Sales = new Who { Login = p.Dis.Login, Role = roles["Sales"] };
            p.OtherOrg = new Who { Login = p.PabUser.Login, Role = roles["Other"] };
            // Both products get a List_Price of 100 and a PG0 of DI, which are the values that
            // Line sends and that the material look-up test expects.
            foreach (var m in new[] { p.Mlfb1, p.Mlfb2 })
                Assert.Equal("Save_Success", Message(Post(Admin, "BaseMLFB/Post_BaseMLFBSave", new { BaseMLFBInfo = new { ID = 0, Mlfb_Sort_Option = m, Description = "Desc " + m, List_Price = 100 }, BaseMLFBMDInfo = new { ID = 0, PG0 = "DI", PG1 = "FA", Is_Valid = true } })));
            return p;
        }

        /// <summary>A login of the role, holding the other roles too; it acts in one of them at a time.</summary>
        Who User(string login, int role, object profile, params int[] others)
        {
            // The profile's fields come first, and the shared fields are merged into that object.
            var info = JObject.FromObject(profile);
            info.Merge(JObject.FromObject(new { ID = 0, Login_ID = login, Password = "x", User_Type = "2", Is_Valid = true }));
            // UserRalate lists the main role first and then the others, for example BA, Buyer and
            // Sales for the distributor.
            Assert.Equal("successMessage012", Message(Post(Admin, "User/Post_UserSave", new { UserInfo = info, UserRalate = new[] { role }.Concat(others).Select(r => new { Role_ID = r }), UserVbezs = new object[0] })));
            return new Who { Login = login, Role = role };
        }

        // ---- HTTP as one user: the admin's ticket with that user's login and role headers ----

        HttpResponseMessage Send(Who who, HttpMethod method, string url, HttpContent content)
        {
            // Every request carries the admin's ticket, so the CurrentRoleID and CurrentLoginID
            // headers are what select the acting user and role.
            var request = new HttpRequestMessage(method, url) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", server.Ticket);
            request.Headers.Add("CurrentRoleID", who.Role.ToString());
            request.Headers.Add("CurrentLoginID", who.Login);
            var response = server.Client.SendAsync(request).Result;
            // Any non-2xx reply fails the test and shows the URL and body; refusals that are part
            // of the business rules come back as 2xx replies carrying a message code.
            Assert.True(response.IsSuccessStatusCode, url + ": " + response.Content.ReadAsStringAsync().Result);
            return response;
        }

        static JObject Parse(HttpResponseMessage response)
        {
            // Some endpoints return their JSON as one string token, so that string is parsed a
            // second time; any other reply must be a JSON object for the cast to succeed.
            var token = JToken.Parse(response.Content.ReadAsStringAsync().Result);
            return token.Type == JTokenType.String ? JObject.Parse((string)token) : (JObject)token;
        }

        static StringContent Body(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        JObject Get(Who who, string url) => Parse(Send(who, HttpMethod.Get, url, null));
        JObject Post(Who who, string url, object body) => Parse(Send(who, HttpMethod.Post, url, Body(body)));
        /// <summary>
        /// Sends a GET when there is no body and a POST with JSON otherwise, and returns the raw
        /// bytes of the file.
        /// </summary>
        byte[] Download(Who who, string url, object body = null) => Send(who, body == null ? HttpMethod.Get : HttpMethod.Post, url, body == null ? null : Body(body)).Content.ReadAsByteArrayAsync().Result;
        /// <summary>
        /// Every outcome code used by the asserts comes from the reply's mate.message.
        /// </summary>
        static string Message(JObject answer) => (string)answer["mate"]["message"];

        JObject Upload(Who who, string url, byte[] xlsx)
        {
            // With xlsx null the form is sent empty, which is how the missing-file refusals are
            // tested.
            var form = new MultipartFormDataContent();
            if (xlsx != null) form.Add(new ByteArrayContent(xlsx), "file", "up.xlsx");
            return Parse(Send(who, HttpMethod.Post, url, form));
        }

        // ---- .xlsx: rows as text, a sheet made from rows, a column of a downloaded sheet filled ----

        static List<string[]> Rows(byte[] xlsx)
        {
            // Reads only the first sheet; DataFormatter returns each cell as it displays, so a
            // number comes back as "4" rather than as a double.
            var sheet = new XSSFWorkbook(new MemoryStream(xlsx)).GetSheetAt(0);
            var f = new DataFormatter();
            // LastRowNum is zero-based, hence the +1, while LastCellNum is already one past the
            // last cell; every row up to the last must exist.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                .Select(row => Enumerable.Range(0, row.LastCellNum).Select(c => f.FormatCellValue(row.GetCell(c))).ToArray()).ToList();
        }

        /// <summary>
        /// The first array is the header row; every cell is written as text, numbers included.
        /// </summary>
        static byte[] Xlsx(params string[][] rows)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Puts values[i] into the given column of row i+1, which leaves the header row alone; the
        /// rows must already exist in the downloaded sheet.
        /// </summary>
        static byte[] Fill(byte[] xlsx, int column, params string[] values)
        {
            var book = new XSSFWorkbook(new MemoryStream(xlsx));
            var sheet = book.GetSheetAt(0);
            for (int i = 0; i < values.Length; i++) sheet.GetRow(i + 1).CreateCell(column).SetCellValue(values[i]);
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        // ---- orders ----

        static object Line(string mlfb, int qty, int sort, string pg0 = "DI") => new { Mlfb = mlfb, Feedback_Qty = qty, Sort_No = sort, PG0 = pg0, List_Price = 100, Total_List_Price = 100 * qty };
        /// <summary>
        /// Two lines: Mlfb1 with quantity 4 and Mlfb2 with quantity 3, which gives totals of 400
        /// and 300.
        /// </summary>
        object[] Lines() => new[] { Line(S.Mlfb1, 4, 1), Line(S.Mlfb2, 3, 2) };

        /// <summary>A request saved by the PAB and submitted to the distributors given: the new orders' FORMIDs.</summary>
        Guid[] Submit(string project, params string[] distributors)
        {
            // The draft is saved under its own FORMID, and submitting with oldFormid turns it into
            // one new order per distributor.
            var draft = Guid.NewGuid();
            Assert.Equal("MSG_SAVE_SUCCESS", Message(Post(S.PabUser, "PabOrder/Post_SavePabOrder", new { orderInfo = new { FORMID = draft, Project_Name = project }, dtInfo = Lines() })));
            // Only D1 is given a company name (S.Company); any other distributor gets null.
            var orders = distributors.Select(d => new { FORMID = Guid.NewGuid(), Project_Name = project, Dis_NO = d, Sold_To_Branch_Code = "", Company_Name = d == S.D1 ? S.Company : null }).ToArray();
            Assert.Equal("PabOrderOK19", Message(Post(S.PabUser, "PabOrder/Post_SubmitPabOrder", new { oldFormid = draft.ToString(), orderInfo = orders, dtInfo = Lines() })));
            return orders.Select(o => o.FORMID).ToArray();
        }

        /// <summary>
        /// Read as the admin: dt holds the order header rows, dt1 its lines and dt2 the order
        /// numbers written back to it.
        /// </summary>
        JObject Detail(Guid formid) => (JObject)Get(Admin, "PabOrder/Get_GetPabOrderDetils?formid=" + formid)["data"]["rows"];
        JObject Order(Guid formid) => (JObject)Detail(formid)["dt"][0];
        int Status(Guid formid) => (int)Order(formid)["Status"];

        /// <summary>The order and its lines as the order screen posts them back, after edit.</summary>
        object Form(Guid formid, Action<JObject, JArray> edit = null)
        {
            // Starts from the server's current copy, so the posted form carries every stored
            // field, and only the edit callback changes it before posting.
            var d = Detail(formid);
            var order = (JObject)d["dt"][0];
            var lines = (JArray)d["dt1"];
            edit?.Invoke(order, lines);
            return new { orderInfo = order, dtInfo = lines };
        }

        /// <summary>An order taken through the distributor's confirmation (2), the PAB's (3) and the distributor's (4).</summary>
        Guid Confirmed(int status, string project = null)
        {
            // Sent to D1 alone; a status of 2 stops after the distributor's confirmation, 3 adds
            // the PAB's and 4 adds the distributor's final one.
            var f = Submit(project ?? "Project " + Uid(), S.D1)[0];
            Assert.Equal("disconfirm_succ", Message(Post(S.Dis, "PabOrder/Post_DisConfirmList", Form(f))));
            if (status >= 3) Assert.Equal("message_type_95", Message(Post(S.PabUser, "PabOrder/Post_PabFinalConfirm", Form(f))));
            if (status >= 4) Assert.Equal("message_type_95", Message(Post(S.Dis, "PabOrder/Post_DisConfirmPreOrder", Form(f))));
            return f;
        }

        /// <summary>
        /// Always page 1; size sets how many rows come back, while totalnum still counts them all.
        /// </summary>
        static object Page(object item, int size = 10) => new { PageParam = new { pageNum = 1, pageSize = size }, ItemParam = item };

        // ---- jobs ----

        [Fact]
        public void Distributor_order_runs_from_request_through_shipping_and_receipt_to_rating()
        {
            // Walks one request through every status that the test expects: 0 draft, 1 submitted,
            // 2, 3 and 4 after the confirmations, 5 shipped, 6 received and 7 rated.
            string project = "Project " + Uid();
            var draft = Guid.NewGuid();
            Assert.Equal("MSG_SAVE_SUCCESS", Message(Post(S.PabUser, "PabOrder/Post_SavePabOrder", new { orderInfo = new { FORMID = draft, Project_Name = project }, dtInfo = Lines() })));
            Assert.Equal("0|" + Today, Order(draft)["Status"] + "|" + Order(draft)["Created_Date"]);
            var distributors = (JArray)Get(S.PabUser, "PabOrder/Get_DistributorByPab?pabNo=" + S.Pab)["data"]["rows"];
            // Both agreements made in Setup make D1 and D2 the PAB's distributors.
            Assert.Equal(new[] { S.D1, S.D2 }, distributors.Select(d => (string)d["Dis_NO"]).OrderBy(d => d));
            Assert.All(distributors, d => Assert.Equal("PAB Agreement", (string)d["Agree_Name"]));
            Assert.Equal(S.Company, (string)distributors.First(d => (string)d["Dis_NO"] == S.D1)["Company_Name"]);
            // Sorting by Dis_NO makes orders[0] the D1 order, which the Dis login can act on, and
            // orders[1] the D2 order.
            var orders = distributors.Select(d => new { FORMID = Guid.NewGuid(), Project_Name = project, Dis_NO = (string)d["Dis_NO"], Sold_To_Branch_Code = (string)d["Sold_To_Branch_Code"], Company_Name = (string)d["Company_Name"] }).OrderBy(o => o.Dis_NO).ToArray();
            Assert.Equal("PabOrderOK19", Message(Post(S.PabUser, "PabOrder/Post_SubmitPabOrder", new { oldFormid = draft.ToString(), orderInfo = orders, dtInfo = Lines() })));
            // Submitting removes the draft, so its detail has no header rows left.
            Assert.Empty(Detail(draft)["dt"]);
            Guid a = orders[0].FORMID, b = orders[1].FORMID;
            Assert.Equal(1, Status(a));
            // Orders split from one request share its ReqID.
            Assert.Equal((string)Order(a)["ReqID"], (string)Order(b)["ReqID"]);
            // 4 × 100 = 400 and 3 × 100 = 300.
            Assert.Equal(new[] { 400, 300 }, Detail(b)["dt1"].Select(l => (int)l["Total_List_Price"]));

            // The distributor changes a quantity and gives delivery dates, then confirms.
            Assert.Equal("edit_succ", Message(Post(S.Dis, "PabOrder/Post_SaveReqOrder", Form(a, (o, l) => { l[0]["Feedback_Qty"] = 5; l[0]["Confirm_Delivery_Date"] = "2030-01-10"; }))));
            Assert.Equal("disconfirm_succ", Message(Post(S.Dis, "PabOrder/Post_DisConfirmList", Form(a, (o, l) => l[1]["Confirm_Delivery_Date"] = "2030-01-20"))));
            Assert.Equal(2, Status(a));
            var log = Post(S.PabUser, "PabOrder/Post_ProductChangeLogdata", new { ItemParam = new { FORMID = a, Modify_Date_Start = Today, Modify_Date_End = Today }, PageParam = new { pageNum = 1, pageSize = 10 } })["data"];
            // Three change-log rows are expected for today's edits to this order.
            Assert.Equal(3, (int)log["page"]["totalnum"]);
            // The Chinese amendment text records the quantity going from 4 to 5, made by the
            // distributor's login.
            Assert.Contains(log["data"], r => (string)r["Amendments"] == "修改了数量，修改前：4,修改后：5" && (string)r["Modify_BY"] == S.Dis.Login);

            // The PAB confirms this distributor: the other one's order is closed; the distributor confirms too.
            Assert.Equal("message_type_95", Message(Post(S.PabUser, "PabOrder/Post_PabFinalConfirm", Form(a))));
            Assert.Equal(3, Status(a));
            Assert.Equal(8, Status(b));
            Assert.Equal("盘厂已与其他分销商确认", (string)Order(b)["Comments_Closed"]);
            Assert.Equal("message_type_95", Message(Post(S.Dis, "PabOrder/Post_DisConfirmPreOrder", Form(a))));
            Assert.Equal(4, Status(a));
            var lines = (JArray)Detail(a)["dt1"];
            Assert.Equal(new[] { 5, 3 }, lines.Select(l => (int)l["Can_Ship_Qty"]));

            // Two shipments; the second ships what is left, and the order counts as shipped.
            Func<int[], object> ship = q => new { orderInfo = Order(a), ShipReceiveInfo = q.Select((n, i) => new { PabOrder_DT_Id = (int)lines[i]["Id"], Ship_Qty = n }).Where(x => x.Ship_Qty > 0) };
            Assert.Equal("Save_Ok", Message(Post(S.Dis, "PabOrder/Post_DisShip", ship(new[] { 2, 3 }))));
            Assert.Equal(4, Status(a));
            Assert.Equal("Save_Ok", Message(Post(S.Dis, "PabOrder/Post_DisShip", ship(new[] { 3, 0 }))));
            Assert.Equal(5, Status(a));
            string reqNo = (string)Order(a)["Req_NO"];
            var shipped = (JArray)Post(S.PabUser, "PabOrder/Post_SearchNoReceiveList", Page(new { Req_NO = reqNo }))["data"]["DisInfo"];
            // Each row is batch:quantity, giving two rows in batch 1 and one row in batch 2.
            Assert.Equal(new[] { "1:2", "1:3", "2:3" }, shipped.Select(r => r["Ship_Batch"] + ":" + r["Ship_Qty"]));

            // The PAB receives the first batch, learns the second is the last, and takes all that is left.
            var receipt = new { orderInfo = Order(a) };
            // isLast is false while two batches are outstanding, and true once only batch 2
            // remains.
            Assert.False((bool)Post(S.PabUser, "PabOrder/Post_PabLastReceive", receipt)["data"]["isLast"]);
            var first = Post(S.PabUser, "PabOrder/Post_PabReceive", new { orderInfo = Order(a), ShipReceiveInfo = shipped.Where(r => (int)r["Ship_Batch"] == 1) });
            Assert.Equal("收货成功", Message(first));
            Assert.Equal(5, (int)first["data"]["Status"]);
            Assert.True((bool)Post(S.PabUser, "PabOrder/Post_PabLastReceive", receipt)["data"]["isLast"]);
            Assert.Equal(new[] { 2, 3 }, Detail(a)["dt1"].Select(l => (int)l["Has_Receive_Qty"]));
            Assert.Equal("收货成功", Message(Post(S.PabUser, "PabOrder/Post_PabAllReceive", receipt)));
            lines = (JArray)Detail(a)["dt1"];
            Assert.Equal(new[] { "5:0:2", "3:0:2" }, lines.Select(l => l["Has_Receive_Qty"] + ":" + l["HasNo_Receive_Qty"] + ":" + l["Ship_Status"]));
            Assert.Equal(6, Status(a));

            // The PAB rates the distributor.
            Assert.Equal("操作成功", Message(Post(S.PabUser, "PabOrder/Post_PabSorce", Form(a, (o, l) => { o["Dis_Service_Attitude"] = 5; o["Dis_Total_Score"] = 4.5; }))));
            Assert.Equal(7, Status(a));
            Assert.Equal(4.5m, (decimal)Order(a)["Dis_Total_Score"]);
        }

        /// <summary>
        /// Exports order lines and quantity, ship and discount sheets and uploads filled copies,
        /// all on an order that both the distributor and the PAB have confirmed (status 3).
        /// </summary>
        [Fact]
        public void Quantities_ship_quantities_and_discounts_go_out_as_xlsx_and_come_back()
        {
            var f = Confirmed(3);
            var order = Order(f);
            string reqNo = (string)order["Req_NO"];
            var lines = (JArray)Detail(f)["dt1"];
            // Fixed values sent with the export requests; ShipQty "1" and Discount_Coefficient
            // "0.3" reappear in the sheets.
            var dtInfo = lines.Select(l => new { Id = (int)l["Id"], Mlfb = (string)l["Mlfb"], Sort_No = (int)l["Sort_No"], Pre_Discount_Off = "0.4", Total_Net_Price = 10.5, ShipQty = "1", Discount_Coefficient = "0.3" }).ToArray();

            // The order's lines as the distributor exports them: the columns of its role, the sheet named by the order.
            var sheet = Rows(Download(S.Dis, "PabOrder/Post_PabOrderDTOutput", new { formid = f, status = "3", Req_NO = reqNo, dtInfo }));
            // The distributor's export includes the orderable-quantity column named in its first
            // header cell.
            Assert.Contains("西门子可下单数量", sheet[0]);
            // Columns are located by header text, "订货号" for the product code and "发货数量" for the
            // ship quantity, not by position.
            Assert.Equal(new[] { S.Mlfb1, S.Mlfb2 }, sheet.Skip(1).Select(r => r[Array.IndexOf(sheet[0], "订货号")]));
            Assert.Equal(new[] { "1", "1" }, sheet.Skip(1).Select(r => r[Array.IndexOf(sheet[0], "发货数量")]));

            // Quantities to order: exported, filled in, uploaded, saved; the lines with a quantity get the special discount look-up.
            var qty = Download(S.PabUser, "PabOrder/Post_PabSiemensQtyOutput", new { formid = f, Req_NO = reqNo });
            Assert.Equal(new[] { "序号", "订货号", "确认数量", "已下单数量", "可下单数量", "西门子下单数量" }, Rows(qty)[0]);
            var back = Upload(S.PabUser, "PabOrder/Post_Upload_SiemensQty", Fill(qty, 5, "2", "0"))["data"]["data"];
            Assert.Equal(new[] { S.Mlfb1 + ":2", S.Mlfb2 + ":0" }, back.Select(r => r["Mlfb"] + ":" + r["Siemens_Qty"]));
            lines[0]["Siemens_Qty"] = 2;
            Assert.Equal("message_type_1", Message(Post(S.PabUser, "PabOrder/Post_PabSaveOrder", new { dtInfo = lines })));
            // Agreement "A"+D1 was made without detail rows; the reply carries the Chinese message
            // about the hot-seller split rule and the single line with a quantity.
            var special = Post(S.PabUser, "PabOrder/Post_MLFB_Special_Discount_Off?formid=" + f + "&agreementNo=A" + S.D1, new { });
            Assert.Equal("拆分不符合热卖品规则", Message(special));
            Assert.Equal(new[] { "1:2" }, special["data"]["dtSearch"].Select(r => r["Sort_No"] + ":" + r["Siemens_Qty"]));
            // Steps 0 to 500 at 0.3, from 500 at 0.35: the total list price, 200, is compared with them as a number.
            string ag = "S" + Uid();
            // Quantity 2 × list price 100 = 200, which falls in the step from 0 to 500, so a
            // discount of 0.3 is expected rather than 0.35.
            Assert.Equal("save_Msg", Message(Post(Admin, "BaseAgreement/Post_BaseAgreementSave", new { BaseAgreementInfo = new { Agreement_NO = ag }, BaseAgreementDetailInfo = new[] { new { PG0 = "DI", Step1 = 0, Step1_Discount = 0.3, Step2 = 500, Step2_Discount = 0.35 } }, Type = "" })));
            var stepped = Post(S.PabUser, "PabOrder/Post_MLFB_Special_Discount_Off?formid=" + f + "&agreementNo=" + ag, new { });
            Assert.Equal(0.3m, (decimal)stepped["data"]["dtSearch"].Single()["Initial_Special_Discount_Off"]);

            // Quantities to ship.
            var ship = Download(S.Dis, "PabOrder/Post_PabShipQtyOutput", new { formid = f, Req_NO = reqNo });
            // The first line's row: sort number 1, Mlfb1 and its confirmed quantity of 4 in the
            // third and fifth columns.
            Assert.Equal(new[] { "1", S.Mlfb1, "4", "0", "4", "0" }, Rows(ship)[1]);
            var shipBack = Upload(S.Dis, "PabOrder/Post_Upload_ShipQty", Fill(ship, 5, "4", "1"))["data"]["dtOutput"];
            Assert.Equal(new[] { "4", "1" }, shipBack.Select(r => (string)r["ShipQty"]));

            // Discounts after the special discount.
            var discount = Rows(Download(S.PabUser, "PabOrder/Post_PabDiscountOffOutput", new { formid = f, Req_NO = reqNo, dtInfo }));
            Assert.Equal(new[] { "序号", "订货号", "分销商确认交货日期", "折扣后系数" }, discount[0]);
            // The discount column shows the 0.3 sent in dtInfo's Discount_Coefficient.
            Assert.Equal(new[] { "0.3", "0.3" }, discount.Skip(1).Select(r => r[3]));
            // A new sheet with the same header row carries the discounts 0.25 and 0.35 back.
            var discountBack = Upload(S.PabUser, "PabOrder/Post_Upload_DiscountOff", Xlsx(discount[0], new[] { "1", S.Mlfb1, "2030-01-10", "0.25" }, new[] { "2", S.Mlfb2, "2030-01-20", "0.35" }))["data"]["dtOutput"];
            Assert.Equal(new[] { "0.25", "0.35" }, discountBack.Select(r => (string)r["Discount_Factor"]));
        }

        /// <summary>
        /// Two orders from one request, one per distributor, checked in the PAB's list, search,
        /// pin, export and task views.
        /// </summary>
        [Fact]
        public void PAB_lists_filter_page_sort_export_count_and_pin_its_orders()
        {
            string project = "Project " + Uid();
            var f = Submit(project, S.D1, S.D2);
            // The task count is read first, because orders from other tests count too; only the
            // increase is checked.
            int tasks = (int)Get(S.PabUser, "PabOrder/Get_PabOrderTaskNumberForPab")["data"]["taskNumber"];
            // A page size of 1 with two matches gives a totalnum of 2 but only one row.
            var page = Post(S.PabUser, "PabOrder/Post_Pab_SearchView", Page(new { Project_Name = project, Status = "已提交 Submitted", Submit_Date_Start = Today }, 1))["data"];
            Assert.Equal(2, (int)page["page"]["totalnum"]);
            Assert.Single(page["data"]);
            Assert.Equal(S.D2, (string)Post(S.PabUser, "PabOrder/Post_Pab_SearchView", Page(new { Project_Name = project, Dis_Name = S.D2 }))["data"]["data"][0]["Dis_NO"]);

            // A pinned order sorts first and is flagged Is_Top_Pab; after unpinning, f[1] is
            // expected first.
            Get(S.PabUser, "PabOrder/Get_Topping_Pab?formid=" + f[0]);
            Func<JToken> top = () => Post(S.PabUser, "PabOrder/Post_Pab_SearchView", Page(new { Project_Name = project }))["data"]["data"][0];
            Assert.Equal(f[0].ToString(), (string)top()["FORMID"]);
            Assert.True((bool)top()["Is_Top_Pab"]);
            Get(S.PabUser, "PabOrder/Get_Unpin_Pab?formid=" + f[0]);
            Assert.Equal(f[1].ToString(), (string)top()["FORMID"]);

            var export = Rows(Download(S.PabUser, "PabOrder/Post_Pab_SearchViewExcelOutput", Page(new { Project_Name = project })));
            // Each order has two lines, so the export has 2 × 2 = 4 rows for the two request
            // numbers.
            Assert.Equal(4, export.Count(r => r[0] == (string)Order(f[0])["Req_NO"] || r[0] == (string)Order(f[1])["Req_NO"]));

            // The PAB's tasks: orders the distributor has answered.
            Assert.Equal(0, (int)Post(S.PabUser, "PabOrder/Post_Pab_SearchMyAssignment", Page(new { Project_Name = project }))["data"]["page"]["totalnum"]);
            Assert.Equal("disconfirm_succ", Message(Post(S.Dis, "PabOrder/Post_DisConfirmList", Form(f[0]))));
            var mine = Post(S.PabUser, "PabOrder/Post_Pab_SearchMyAssignment", Page(new { Project_Name = project }))["data"]["data"];
            Assert.Equal(new[] { f[0].ToString() }, mine.Select(r => (string)r["FORMID"]));
            Assert.Equal(tasks + 1, (int)Get(S.PabUser, "PabOrder/Get_PabOrderTaskNumberForPab")["data"]["taskNumber"]);
            var mineExport = Rows(Download(S.PabUser, "PabOrder/Post_Pab_MyAssignmentExcelOutput", Page(new { Project_Name = project })));
            Assert.Equal(new[] { "项目名称", "需求单号", "订单状态", "询价盘厂", "报价分销商", "更新时间", "提交日期" }, mineExport[0]);
            Assert.Equal(new[] { (string)Order(f[0])["Req_NO"] }, mineExport.Skip(1).Select(r => r[1]));
        }

        /// <summary>
        /// The distributor login represents D1 only, so of three orders in the project it sees the
        /// two sent to D1.
        /// </summary>
        [Fact]
        public void Distributor_lists_show_only_its_own_orders_with_task_numbers_exports_and_pins()
        {
            string project = "Project " + Uid();
            // Counted before submitting; f[0] and the second D1 submission add 2, while f[1] goes
            // to D2 and adds nothing.
            int tasks = (int)Get(S.Dis, "PabOrder/Get_PabOrderTaskNumberForDis")["data"]["data"];
            var f = Submit(project, S.D1, S.D2);
            Submit(project, S.D1);
            Assert.Equal(tasks + 2, (int)Get(S.Dis, "PabOrder/Get_PabOrderTaskNumberForDis")["data"]["data"]);
            var view = Post(S.Dis, "PabOrder/Post_Dis_SearchView", Page(new { Project_Name = project }))["data"];
            Assert.Equal(2, (int)view["page"]["totalnum"]);
            Assert.All(view["data"], r => Assert.Equal(S.D1, (string)r["Dis_NO"]));

            // Pinning puts f[0] at the top of the distributor's task list; unpinning moves it
            // down.
            Get(S.Dis, "PabOrder/Get_Topping_Dis?formid=" + f[0]);
            Func<JToken> top = () => Post(S.Dis, "PabOrder/Post_Dis_SearchMyAssignment", Page(new { Project_Name = project }))["data"]["data"][0];
            Assert.Equal(f[0].ToString(), (string)top()["FORMID"]);
            Get(S.Dis, "PabOrder/Get_Unpin_Dis?formid=" + f[0]);
            Assert.NotEqual(f[0].ToString(), (string)top()["FORMID"]);

            var export = Rows(Download(S.Dis, "PabOrder/Post_Dis_SearchViewExcelOutput", Page(new { Project_Name = project, Req_NO = (string)Order(f[0])["Req_NO"] })));
            // Filtered to f[0]'s request number, the export has one row per line, with the product
            // code in column 7.
            Assert.Equal(new[] { S.Mlfb1, S.Mlfb2 }, export.Skip(1).Select(r => r[7]).OrderBy(m => m));
            var mine = Rows(Download(S.Dis, "PabOrder/Post_Dis_MyAssignmentExcelOutput", Page(new { Project_Name = project })));
            // Two data rows below the header, one for each D1 order in this project.
            Assert.Equal(2, mine.Count - 1);
            Assert.All(mine.Skip(1), r => Assert.Equal(project, r[0]));
        }

        /// <summary>
        /// The admin lists the PAB's distributors with filters, exports them, and checks that the
        /// choice of distributors refuses an empty PAB number.
        /// </summary>
        [Fact]
        public void PAB_distributor_list_filters_and_exports_and_the_distributor_choice_needs_a_PAB()
        {
            var list = Post(Admin, "PabOrder/Post_Pab_Distributor_List", Page(new { PAB_NO = S.Pab, Is_valid = "true", IsGroup = "true" }))["data"];
            Assert.Equal(new[] { "Sold-to " + S.D1, "Sold-to " + S.D2 }, list["table"].Select(r => (string)r["Dis_NAME"]).OrderBy(n => n));
            Assert.Equal(1, (int)Post(Admin, "PabOrder/Post_Pab_Distributor_List", Page(new { PAB_NO = S.Pab, Dis_NO = S.D2 }))["data"]["pageInfo"]["totalnum"]);
            var sheet = Rows(Download(Admin, "PabOrder/Post_Pab_Distributor_Output", new { ItemParam = new { PAB_NO = S.Pab, Is_3PA = "false" } }));
            // Column 3 of the export holds the distributor number.
            Assert.Equal("经销商编号", sheet[0][3]);
            Assert.Equal(new[] { S.D1, S.D2 }, sheet.Skip(1).Select(r => r[3]).OrderBy(d => d));
            Assert.Equal("MSG_NO_PARAM", Message(Get(S.PabUser, "PabOrder/Get_DistributorByPab?pabNo=")));
        }

        /// <summary>
        /// Header row for material uploads: code, quantity, then three columns that the tests leave
        /// blank or fill with dates and discounts.
        /// </summary>
        static readonly string[] Template = { "MLFB", "Qty", "Requested", "Confirmed", "Discount" };

        /// <summary>
        /// Product codes are looked up with spaces or dashes in them; known products come back with
        /// list price and group, and unknown ones come back with Standard 0.
        /// </summary>
        [Fact]
        public void PAB_enters_materials_one_by_one_or_from_xlsx()
        {
            // Mlfb1 with a dash after the fourth character, for example "6ES7-3F9A0C121", is found
            // as "6ES73F9A0C121".
            var info = Get(S.PabUser, "PabOrder/Get_MLFB_Info?Mlfb_Sort_Option=" + S.Mlfb1.Insert(4, "-"))["data"]["data"]["data"][0];
            Assert.Equal(S.Mlfb1 + ":100:1:DI", info["Mlfb"] + ":" + (int)info["List_Price"] + ":" + info["Standard"] + ":" + info["PG0"]);
            // An unknown code is returned in data.data as the plain code.
            Assert.Equal("NEW" + S.Pab, (string)Get(S.PabUser, "PabOrder/Get_MLFB_Info?Mlfb_Sort_Option=NEW" + S.Pab)["data"]["data"]);

            var rows = Upload(S.PabUser, "PabOrder/Post_Upload_MLFB_Data", Xlsx(Template,
                new[] { "NEW-" + S.Pab, "7", "2030-02-02", "", "" }, new[] { S.Mlfb2.Insert(4, " "), "2", "2030-02-01", "", "0.5" }))["data"]["data"];
            // The dash and space are stripped; the unknown code gets Standard 0 and List_Price 0,
            // and Mlfb2 gets 1 and 100.
            Assert.Equal(new[] { "NEW" + S.Pab + ":0:7:0", S.Mlfb2 + ":1:2:100" }, rows.Select(r => r["Mlfb"] + ":" + r["Standard"] + ":" + r["Feedback_Qty"] + ":" + (int)r["List_Price"]));
            // The second row's code is a single space, so the whole upload is refused with
            // serial_001.
            Assert.Equal("serial_001", Message(Upload(S.PabUser, "PabOrder/Post_Upload_MLFB_Data", Xlsx(Template, new[] { S.Mlfb1, "1", "", "", "" }, new[] { " ", "2", "", "", "" }))));
        }

        /// <summary>
        /// A pre-order goes from save (status 1) to submit (2) to approval (3) with approved
        /// quantities uploaded from its own export, then is deleted.
        /// </summary>
        [Fact]
        public void Pre_order_is_saved_submitted_found_approved_exported_and_updated_from_xlsx()
        {
            var f = Guid.NewGuid();
            string offer = "Offer " + Uid();
            // The offer number also makes up the offer, sales and BDM names, so the searches match
            // only this pre-order.
            object info = new { FORMID = f, Offer_No = offer, Offer_Name = offer + " project", Sales_Name = "Sales " + offer, BDM_Name = "BDM " + offer, Est_OI_Date = "2030-01-01", Est_Delivery_Date = "2030-03-01" };
            var dt = new[] { new { MLFB = S.Mlfb1, Request_Qty = 10 }, new { MLFB = S.Mlfb2, Request_Qty = 4 } };
            Assert.Equal("Save_Success", Message(Post(Admin, "PreOrder/Post_SavePre_Order", new { Pre_OrderInfo = info, dtInfo = dt })));
            Func<JObject> detail = () => (JObject)Get(Admin, "PreOrder/Get_GetPre_OrderDetils?formid=" + f)["data"]["data"];
            var saved = (JObject)detail()["tabel_Base"][0];
            Assert.Equal(1, (int)saved["Status"]);
            Assert.StartsWith("Pre-Order-", (string)saved["Pre_Order_NO"]);
            Assert.Equal("BDM " + offer, (string)saved["BDM_Name"]);
            // Project_Name matches the offer, and Sales_Name "Sales" matches part of the stored
            // name.
            var found = Post(Admin, "PreOrder/Post_SearchMyAssignment", Page(new { Project_Name = offer, Sales_Name = "Sales" }))["data"];
            Assert.Equal(new[] { (string)saved["Pre_Order_NO"] }, found["data"].Select(r => (string)r["Pre_Order_NO"]));

            var d = detail();
            // Submitting posts back the header and lines just read, and the admin is recorded as
            // approver.
            Assert.Equal("Submit_Success", Message(Post(Admin, "PreOrder/Post_SubmitPre_Order", new { Pre_OrderInfo = d["tabel_Base"][0], dtInfo = d["tableDt"] })));
            var submitted = (JObject)Post(Admin, "PreOrder/Post_SearchView", Page(new { Offer_No = offer, Status = "2" }))["data"]["data"][0];
            Assert.Equal("Processing(审批中)|admin", submitted["OrderStatus"] + "|" + submitted["Approver_Login_ID"]);

            // The approver fills in the approved quantities from the exported sheet, then approves.
            var sheet = Rows(Download(Admin, "PreOrder/Get_PreOrderDTExcelOutput?Formid=" + f));
            Assert.Equal(new[] { "物料型号", "申请数量", "批复数量", "Vendor编号", "物料类型", "库存数量", "Re_OrderPoint" }, sheet[0]);
            Assert.Equal(new[] { S.Mlfb1 + ":10", S.Mlfb2 + ":4" }, sheet.Skip(1).Select(r => r[0] + ":" + r[1]));
            // The approved quantities are 8 of 10 and 4 of 4, each with its own vendor number.
            var approve = Xlsx(sheet[0], new[] { S.Mlfb1, "10", "8", "V1", "STD", "3", "2" }, new[] { S.Mlfb2, "4", "4", "V2", "STD", "1", "1" });
            Assert.Equal("Save_Success", Message(Upload(Admin, "PreOrder/Post_Upload_MLFB_Data_Approve?Formid=" + f, approve)));
            d = detail();
            Assert.Equal(new[] { "8:V1", "4:V2" }, d["tableDt"].Select(r => r["Approval_Qty"] + ":" + r["Vendor_NO"]));
            var base0 = (JObject)d["tabel_Base"][0];
            // ActionType "1" approves; the rejection test sends "2".
            base0["ActionType"] = "1";
            Assert.Equal("Approval_PASS", Message(Post(Admin, "PreOrder/Post_ApprovalPre_Order", new { Pre_OrderInfo = base0, dtInfo = d["tableDt"] })));
            Assert.Equal(3, (int)detail()["tabel_Base"][0]["Status"]);

            // A sales sheet of known materials is read back; the pre-order can be deleted.
            var sales = Upload(Admin, "PreOrder/Post_Upload_MLFB_Data_Sales", Xlsx(new[] { "MLFB", "Qty", "LP", "TLP" }, new[] { S.Mlfb1, "2", "100", "200" }, new[] { S.Mlfb2, "1", "100", "100" }))["data"]["data"];
            Assert.Equal(new[] { "2", "1" }, sales.Select(r => (string)r["Request_Qty"]));
            // Deleting also removes the lines, so the detail's tableDt is empty afterwards.
            Assert.Equal(1, (int)Post(Admin, "PreOrder/Post_Pre_Order_Delete?formid=" + f, new { })["data"]["count"]);
            Assert.Empty(detail()["tableDt"]);
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void Submitting_MVC_lines_with_other_product_groups_is_refused()
        {
            // A line in group MVC next to a DI line makes the submission fail with PabOrderFail27.
            var draft = Guid.NewGuid();
            var mixed = new[] { Line(S.Mlfb1, 1, 1, "MVC"), Line(S.Mlfb2, 1, 2) };
            var answer = Post(S.PabUser, "PabOrder/Post_SubmitPabOrder", new { oldFormid = draft.ToString(), orderInfo = new[] { new { FORMID = Guid.NewGuid(), Dis_NO = S.D1 } }, dtInfo = mixed });
            Assert.Equal("PabOrderFail27", Message(answer));
        }

        /// <summary>
        /// A distributor step repeated on the same order gets a refusal code instead of a second
        /// success.
        /// </summary>
        [Fact]
        public void Returned_request_is_resubmitted_and_each_distributor_step_counts_once()
        {
            string project = "Project " + Uid();
            var f = Submit(project, S.D1)[0];
            // Returning moves the order into the PAB's tasks under the Chinese "Returned" status,
            // and a second return is refused with message_0108.
            Assert.Equal("message_0101", Message(Post(S.Dis, "PabOrder/Post_DisGoBack", Form(f))));
            Assert.Single(Post(S.PabUser, "PabOrder/Post_Pab_SearchMyAssignment", Page(new { Project_Name = project, Status = "已退回 Returned" }))["data"]["data"]);
            Assert.Equal("message_0108", Message(Post(S.Dis, "PabOrder/Post_DisGoBack", Form(f))));
            Assert.Equal("message_0031", Message(Post(S.PabUser, "PabOrder/Post_PabSubmitAgain", Form(f, (o, l) => l[1]["Feedback_Qty"] = 6))));
            Assert.Equal(1, Status(f));
            Assert.Equal(6, (int)Detail(f)["dt1"][1]["Feedback_Qty"]);

            Assert.Equal("disconfirm_succ", Message(Post(S.Dis, "PabOrder/Post_DisConfirmList", Form(f))));
            // A second confirmation from the list is answered with order_disconfirm, and a second
            // final confirmation with pab_Orderfinalconfirmation; the status stays 4.
            Assert.Equal("order_disconfirm", Message(Post(S.Dis, "PabOrder/Post_DisConfirmList", Form(f))));
            Assert.Equal("message_type_95", Message(Post(S.PabUser, "PabOrder/Post_PabFinalConfirm", Form(f))));
            Assert.Equal("message_type_95", Message(Post(S.Dis, "PabOrder/Post_DisConfirmPreOrder", Form(f))));
            Assert.Equal("pab_Orderfinalconfirmation", Message(Post(S.Dis, "PabOrder/Post_DisConfirmPreOrder", Form(f))));
            Assert.Equal(4, Status(f));
        }

        /// <summary>
        /// Closing depends on the status: the distributor cannot close a submitted order, while the
        /// PAB can, once.
        /// </summary>
        [Fact]
        public void Orders_close_only_from_the_statuses_allowed_and_delete_with_their_lines()
        {
            var f = Submit("Project " + Uid(), S.D1)[0];
            // PabOrderFail1013 is returned while the order is still submitted.
            Assert.Equal("PabOrderFail1013", Message(Get(S.Dis, "PabOrder/Get_DisConfirmOrderClose?formid=" + f + "&username=u&userrole=r")));
            Get(S.PabUser, "PabOrder/Get_PabOrderColse?formid=" + f + "&comments=" + Uri.EscapeDataString("不再需要"));
            // The PAB's close sets status -1 and stores the Chinese comment ("no longer needed")
            // passed in the query.
            Assert.Equal("-1|不再需要", Order(f)["Status"] + "|" + Order(f)["Comments_Closed"]);
            Assert.Equal("PabOrderFail1013", Message(Get(S.PabUser, "PabOrder/Get_PabOrderColse?formid=" + f + "&comments=x")));
            // After the PAB's close, the distributor's close sets status 8 and records the user
            // and role names from the query.
            Get(S.Dis, "PabOrder/Get_DisConfirmOrderClose?formid=" + f + "&username=" + S.Dis.Login + "&userrole=BA");
            Assert.Equal("8|" + S.Dis.Login + "|BA", Order(f)["Status"] + "|" + Order(f)["Status8_UserName"] + "|" + Order(f)["Status8_RoleName"]);

            // The reply counts 1 deleted order, and both its header and lines are gone.
            Assert.Equal(1, (int)Get(S.PabUser, "PabOrder/Get_PabOrder_Delete?formid=" + f)["data"]["rows"]);
            Assert.Empty(Detail(f)["dt"]);
            Assert.Empty(Detail(f)["dt1"]);
        }

        /// <summary>
        /// Two orders in one project: one submitted (status 1) and one after the final distributor
        /// confirmation (status 4).
        /// </summary>
        [Fact]
        public void Distributor_roles_see_the_statuses_of_their_step()
        {
            string project = "Project " + Uid();
            var submitted = Submit(project, S.D1)[0];
            var toBuy = Confirmed(4, project);
            Func<Who, string[]> seen = who => Post(who, "PabOrder/Post_Dis_SearchMyAssignment", Page(new { Project_Name = project }))["data"]["data"].Select(r => (string)r["FORMID"]).OrderBy(x => x).ToArray();
            // The BA role sees both orders, Buyer only the status 4 one and Sales only the
            // submitted one.
            Assert.Equal(new[] { submitted.ToString(), toBuy.ToString() }.OrderBy(x => x), seen(S.Dis));
            Assert.Equal(new[] { toBuy.ToString() }, seen(S.Buyer));
            Assert.Equal(new[] { submitted.ToString() }, seen(S.Sales));
        }

        [Fact]
        public void SPR_orders_written_back_count_once_and_deleting_them_gives_the_quantity_back()
        {
            var f = Confirmed(4);
            string reqNo = (string)Order(f)["Req_NO"], spr = "SO" + Uid();
            var both = new[] { new { Mlfb = S.Mlfb1, Sort_No = 1, Initial_Qty = 3 }, new { Mlfb = S.Mlfb2, Sort_No = 2, Initial_Qty = 3 } };
            string url = "PabOrder/WriteBackOrderNo?reqNo=" + reqNo + "&orderNo=" + spr;
            Post(Admin, url, both);
            Post(Admin, url, both);
            Func<string[]> qty = () => Detail(f)["dt1"].Select(l => l["Siemens_Has_Qty"] + ":" + l["Siemens_Can_Qty"]).ToArray();
            Assert.Equal(new[] { "3:1", "3:0" }, qty());
            Assert.Equal(spr, (string)Order(f)["SprOrders"]);
            Assert.Equal(2, Detail(f)["dt2"].Count());

            Send(Admin, HttpMethod.Delete, url.Replace("WriteBack", "DeleteWriteBack"), Body(new[] { both[0] }));
            Assert.Equal(new[] { "0:4", "3:0" }, qty());
            Assert.Empty(Detail(f)["dt2"]);
        }

        /// <summary>
        /// Each upload endpoint has its own code for a missing file or a blank required cell, and
        /// products of another organisation are refused as serial_002.
        /// </summary>
        [Fact]
        public void Uploads_refuse_a_missing_file_a_blank_required_cell_and_products_of_another_organisation()
        {
            Assert.Equal("Upload_File_Null", Message(Upload(S.PabUser, "PabOrder/Post_Upload_MLFB_Data", null)));
            Assert.Equal("noFileUp", Message(Upload(S.PabUser, "PabOrder/Post_Upload_ShipQty", null)));
            var head = new[] { "a", "b", "c", "d", "e", "f" };
            // The sixth cell, the ship quantity, is blank, so the ship upload is refused with
            // paboderdtisnull.
            Assert.Equal("paboderdtisnull", Message(Upload(S.Dis, "PabOrder/Post_Upload_ShipQty", Xlsx(head, new[] { "1", S.Mlfb1, "4", "0", "4", "" }))));
            Assert.Equal("DataVerifyFail", Message(Upload(S.PabUser, "PabOrder/Post_Upload_SiemensQty", Xlsx(head, new[] { "1", S.Mlfb1, "4", "0", "4", "" }))));
            // The third cell, the delivery date, is blank, so the discount upload is refused with
            // paboderdiscountisnull.
            Assert.Equal("paboderdiscountisnull", Message(Upload(S.PabUser, "PabOrder/Post_Upload_DiscountOff", Xlsx(head, new[] { "1", S.Mlfb1, "", "0.3" }))));
            // OtherOrg acts in organisation 00010003, so both the look-up and the upload of Mlfb1
            // are refused.
            Assert.Equal("serial_002", Message(Get(S.OtherOrg, "PabOrder/Get_MLFB_Info?Mlfb_Sort_Option=" + S.Mlfb1)));
            Assert.Equal("serial_002", Message(Upload(S.OtherOrg, "PabOrder/Post_Upload_MLFB_Data", Xlsx(Template, new[] { S.Mlfb1, "1", "", "", "" }))));
        }

        /// <summary>
        /// The pre-order save checks dates and the offer number, and the approval upload checks
        /// quantities, blank cells and products, before the order is rejected.
        /// </summary>
        [Fact]
        public void Pre_order_checks_dates_offer_quantities_and_materials_and_can_be_rejected()
        {
            var f = Guid.NewGuid();
            Func<object, string> save = info => Message(Post(Admin, "PreOrder/Post_SavePre_Order", new { Pre_OrderInfo = info, dtInfo = new[] { new { MLFB = S.Mlfb1, Request_Qty = 5 } } }));
            // An OI date after the delivery date gets Est_DateUnavailable, a missing delivery date
            // gets Create_Est_Date_Failed and a missing offer number gets OfferNoEmpty.
            Assert.Equal("Est_DateUnavailable", save(new { FORMID = f, Offer_No = "O", Est_OI_Date = "2030-05-01", Est_Delivery_Date = "2030-03-01" }));
            Assert.Equal("Create_Est_Date_Failed", save(new { FORMID = f, Offer_No = "O", Est_OI_Date = "2030-05-01" }));
            Assert.Equal("OfferNoEmpty", save(new { FORMID = f, Est_OI_Date = "2030-01-01", Est_Delivery_Date = "2030-03-01" }));
            Assert.Equal("Save_Success", save(new { FORMID = f, Offer_No = "O" + Uid(), Est_OI_Date = "2030-01-01", Est_Delivery_Date = "2030-03-01" }));

            string url = "PreOrder/Post_Upload_MLFB_Data_Approve?Formid=" + f;
            var head = new[] { "MLFB", "Req", "Appr", "Vendor", "Type", "Inv", "ROP" };
            // Approving 6 when 5 were requested is refused; Mlfb2 is not in this pre-order, and a
            // blank approved cell is refused on its own.
            Assert.Equal("No_Approval_Qty", Message(Upload(Admin, url, Xlsx(head, new[] { S.Mlfb1, "5", "6", "V", "T", "1", "1" }))));
            Assert.Equal("NoMLFB", Message(Upload(Admin, url, Xlsx(head, new[] { S.Mlfb2, "5", "1", "V", "T", "1", "1" }))));
            Assert.Equal("PreOrder_RowNull", Message(Upload(Admin, url, Xlsx(head, new[] { S.Mlfb1, "5", "", "V", "T", "1", "1" }))));
            // The sales upload refuses a product code that is not known.
            Assert.Equal("Verify_Pricing_System_NoMLFB", Message(Upload(Admin, "PreOrder/Post_Upload_MLFB_Data_Sales", Xlsx(new[] { "MLFB", "Qty" }, new[] { "NO" + S.Mlfb1, "1" }))));

            var d = (JObject)Get(Admin, "PreOrder/Get_GetPre_OrderDetils?formid=" + f)["data"]["data"];
            var info2 = (JObject)d["tabel_Base"][0];
            // ActionType "2" with a comment rejects the pre-order, which then has status 4.
            info2["ActionType"] = "2";
            info2["Comments"] = "too many";
            Assert.Equal("Approval_SuccessReject", Message(Post(Admin, "PreOrder/Post_ApprovalPre_Order", new { Pre_OrderInfo = info2, dtInfo = d["tableDt"] })));
            Assert.Equal(4, (int)Get(Admin, "PreOrder/Get_GetPre_OrderDetils?formid=" + f)["data"]["data"]["tabel_Base"][0]["Status"]);
        }
    }
}
