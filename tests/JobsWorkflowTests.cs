/*
 * Exercises the web API end to end through the shared ServerFixture: workflow definitions, the
 * pickers that feed them, task counters, report and user Excel exports, attachments, and reading
 * of uploaded PDF, PNG and CSV files. Each test instance draws its own short tag and appends it to
 * every name, number and organisation it creates, then filters listings by that tag, so rows left
 * by other tests in the shared database do not disturb the asserts. Workflow engine tasks are
 * inserted with ServerFixture.Sql and then read back through endpoints. Most calls use the
 * fixture's Get and Post; report exports use the local Send so the binary workbook can be read.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spire.Xls;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Workflow definitions and their pickers, task counts, report exports, attachments and OCR.
    [Collection("Server")]
    public class JobsWorkflowTests
    {
        /// <summary>
        /// One fixture for the whole "Server" collection, so the database keeps every row that
        /// earlier tests wrote.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// The first eight hex digits of a GUID in "N" format (no hyphens); xUnit builds a new
        /// instance for each test, so each test gets its own tag.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public JobsWorkflowTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// Always serializes body as JSON and returns the raw response, so callers can read a
        /// binary body; it sets the same Basic ticket and CurrentRoleID header as the fixture's
        /// requests.
        /// </summary>
        HttpResponseMessage Send(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", server.Ticket);
            request.Headers.Add("CurrentRoleID", "1");
            return server.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// The body is a JSON string literal whose text is itself JSON, so it is parsed twice: once
        /// to get the string, once to get the object. Used on Upload responses, which the fixture
        /// returns unparsed.
        /// </summary>
        static JObject Json(HttpResponseMessage response) => JObject.Parse((string)JToken.Parse(response.Content.ReadAsStringAsync().Result));

        /// <summary>
        /// Asserts success before reading, then loads the body with Spire.Xls and exports the first
        /// worksheet; the tests look cells up by the header names of that table.
        /// </summary>
        static DataTable Sheet(HttpResponseMessage response)
        {
            Assert.True(response.IsSuccessStatusCode);
            var book = new Workbook();
            book.LoadFromStream(response.Content.ReadAsStreamAsync().Result);
            return book.Worksheets[0].ExportDataTable();
        }

        /// <summary>
        /// Reads the named field of each element as a string and sorts the results, so asserts do
        /// not depend on the order the server returns.
        /// </summary>
        static string[] Values(JToken list, string name) => list.Select(t => (string)t[name]).OrderBy(v => v).ToArray();

        // A task of the workflow engine, written into its database (no endpoint writes them).
        // Incidents of their own, so that no form of another test joins these tasks.
        static int incident = 900000;

        /// <summary>
        /// Increments the shared incident counter before the insert, so the first task gets 900001
        /// and incident then holds the number just used. Every task has step label SM, is assigned
        /// to "ULTIMUS/" plus the login, and starts at the database's current time.
        /// </summary>
        static void AddTask(string process, string login, int status, string summary = "")
        {
            ServerFixture.Sql("UltimusDB", "insert into Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS, STARTTIME, SUMMARY) values (@p0, @p1, @p2, 'SM', @p3, @p4, GETDATE(), @p5)",
                Guid.NewGuid().ToString(), process, ++incident, "ULTIMUS/" + login, status, summary);
        }

        /// <summary>
        /// Body for Post_Save_WorkFlow. Org2 is "9" plus the tag, so a definition can only overlap
        /// with others from the same test. Node1 is sent as a serialized JSON string naming one
        /// node and two users, u1 and u2 with the tag.
        /// </summary>
        object Definition(string name, string type, string node) => new
        {
            WF_Definition_Name = name + tag, WF_Type = type, WF_Category = "0001", Org1 = "0001", Org2 = "9" + tag, Is_valid = true, Node20 = "0", PG0 = "All", PG1 = "All", PG2 = "All",
            Node1 = JsonConvert.SerializeObject(new { Node_Name = node, Users = new[] { new { Login_ID = "u1" + tag }, new { Login_ID = "u2" + tag } } })
        };

        /// <summary>
        /// The offer uses the same org1 and org2 as Definition, so the next-step search finds this
        /// test's definitions; it returns only mate.message.
        /// </summary>
        string SubmitOffer(string form) => (string)server.Post("Offer/Post_SubmitOffer", new
        {
            offerInfo = new { FORMID = form, Category = "0003", Customer_No = "C" + tag, Sales_BA_Name = 1, org1 = "0001", org2 = "9" + tag },
            dtInfo = new[] { new { Mlfb = "M" + tag, PG0 = "P" + tag, Sort_No = 1 } }
        })["mate"]["message"];

        /// <summary>
        /// Filters by the tag as the definition name with a page size of 1, so page n holds the
        /// n-th match and objParam.totalnum counts all matches.
        /// </summary>
        JObject Search(int page) => (JObject)server.Post("WorkFlow/Post_SearchWorkFlowList", new { ItemParam = new { Is_valid = true, WF_Definition_Name = tag }, PageParam = new { pageNum = page, pageSize = 1 } })["data"];

        [Fact]
        public void Workflow_definitions_are_saved_searched_read_found_by_an_offer_and_deleted()
        {
            // The first three valid nodes of category 0001 come back in this order.
            Assert.Equal(new[] { "SM", "BDM", "BD TL" }, server.Get("WorkFlow/Get_ValidWFNodeList?WF_Category=0001")["data"]["obj"].Take(3).Select(n => (string)n["name_cn"]));
            Assert.Equal("batchinsert_msg_12", (string)server.Post("WorkFlow/Post_Save_WorkFlow", Definition("A", "1", "SM"))["mate"]["message"]);
            Assert.Equal("batchinsert_msg_12", (string)server.Post("WorkFlow/Post_Save_WorkFlow", Definition("B", "2", "GM"))["mate"]["message"]);
            // With two definitions and one row per page, page 2 is expected to hold B.
            var page2 = Search(2);
            Assert.Equal(2, (int)page2["objParam"]["totalnum"]);
            Assert.Equal("B" + tag, (string)page2["obj"].Single()["WF_Definition_Name"]);
            // A's ID comes from page 1 and B's from page 2; both are needed for the config read
            // and the delete.
            int a = (int)Search(1)["obj"][0]["WF_Definition_ID"], b = (int)page2["obj"][0]["WF_Definition_ID"];
            // Node1 comes back as the stored JSON string, so a substring check finds the second
            // user.
            Assert.Contains("u2" + tag, (string)server.Get("WorkFlow/Get_WorkFlow_Config?WF_Definition_ID=" + a)["data"]["obj"]["Node1"]);

            // The next-step search prefers a definition of type 2; its nodes go with the offer.
            string form = Guid.NewGuid().ToString();
            Assert.Equal("Submitsuccessfully", SubmitOffer(form));
            // The audit record of the submitted form sits four levels deep in the response.
            var audit = server.Get("ProcessInfo/Get_WorkFlow?formid=" + form)["data"]["data"]["data"][0];
            Assert.Equal(b, (int)audit["WF_Definition_ID"]);
            Assert.Contains("GM", (string)audit["Node1"]);

            // The IDs go in one comma-separated query value; the response is the number of rows
            // deleted, here 2.
            Assert.Equal(2, (int)server.Get($"WorkFlow/Get_Workflow_Delete?Ids={a},{b}")["data"]["obj"]);
            Assert.Equal(0, (int)Search(1)["objParam"]["totalnum"]);
            // With both definitions gone, the next-step search finds nothing for this
            // organisation.
            Assert.Equal("CanTFindDefine", SubmitOffer(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void A_definition_is_refused_when_its_name_is_taken_or_it_overlaps_one_of_its_type()
        {
            // Seeds A of type 1; later saves are judged against it.
            server.Post("WorkFlow/Post_Save_WorkFlow", Definition("A", "1", "SM"));
            // The same name with a different type is refused.
            Assert.Equal("batchinsert_msg_4", (string)server.Post("WorkFlow/Post_Save_WorkFlow", Definition("A", "2", "SM"))["mate"]["message"]);
            var overlap = server.Post("WorkFlow/Post_Save_WorkFlow", Definition("C", "1", "GM"));
            Assert.Equal("batchinsert_msg_11", (string)overlap["mate"]["message"]);
            // The refusal names the definition it collides with in worksheetassnum.
            Assert.Equal("A" + tag, (string)overlap["data"]["worksheetassnum"]);
            var shared = JObject.FromObject(Definition("D", "1", "GM"));
            // Org2 takes a comma-separated list; one shared organisation is enough to overlap.
            shared["Org2"] = "n" + tag + ",9" + tag;
            Assert.Equal("batchinsert_msg_11", (string)server.Post("WorkFlow/Post_Save_WorkFlow", shared)["mate"]["message"]);
            // The literal string "null" is posted unchanged, so the action receives an empty body.
            Assert.Equal("batchinsert_msg_18", (string)server.Post("WorkFlow/Post_Save_WorkFlow", "null")["mate"]["message"]);
        }

        [Fact]
        public void Product_group_pickers_narrow_level_by_level()
        {
            string x = "X" + tag, y = "Y" + tag;
            // Three paths: two under x that share PG1 x1 but split at PG2 (2 and 2b), one under y.
            // Each row value is the PG0 value followed by the level's suffix, and Mlfb_Sort_Option
            // differs for each path through pg[0] plus pg[4].
            foreach (var pg in new[] { new[] { x, "1", "2", "3", "4" }, new[] { x, "1", "2b", "3b", "4b" }, new[] { y, "1c", "2c", "3c", "4c" } })
                Assert.Equal("Save_Success", (string)server.Post("BaseMLFB/Post_BaseMLFBSave", new
                {
                    BaseMLFBInfo = new { Mlfb_Sort_Option = "WF" + tag + pg[0] + pg[4] },
                    BaseMLFBMDInfo = new { PG0 = pg[0], PG1 = pg[0] + pg[1], PG2 = pg[0] + pg[2], PG3 = pg[0] + pg[3], PG4 = pg[0] + pg[4], Is_Valid = true }
                })["mate"]["message"]);
            // Level 0 lists PG0 across all rows, so only this test's two values are kept.
            Assert.Equal(new[] { x, y }, Values(server.Get("WorkFlow/Get_PGLevelDataList?level=0")["data"]["obj"], "PG0").Where(v => v.EndsWith(tag)));
            var pg0 = server.Get("WorkFlow/Get_PG0LevelChild?pg0=" + x)["data"]["obj"];
            Assert.Equal(new[] { x + "2", x + "2b" }, Values(pg0["PG2s"], "PG2"));
            // "All" is passed for pg0; with PG1 x1, both PG3 branches come back.
            Assert.Equal(new[] { x + "3", x + "3b" }, Values(server.Get($"WorkFlow/Get_PG1LevelChild?pg0=All&pg1={x}1")["data"]["obj"]["PG3s"], "PG3"));
            // Adding PG2 x2b narrows the PG3 list to the single branch below it.
            Assert.Equal(new[] { x + "3b" }, Values(server.Get($"WorkFlow/Get_PG2LevelChild?pg0={x}&pg1={x}1&pg2={x}2b")["data"]["obj"]["PG3"], "PG3"));
            // With the full path down to PG3 x3, only x4 remains.
            Assert.Equal(new[] { x + "4" }, Values(server.Get($"WorkFlow/Get_PG3LevelChild?pg0={x}&pg1={x}1&pg2={x}2&pg3={x}3")["data"]["obj"]["PG4"], "PG4"));
        }

        [Fact]
        public void Sold_to_branch_and_VBEZ_pickers_list_valid_and_own_organisation_rows()
        {
            // One valid and one invalid customer; bool.ToString makes the numbers end in "True"
            // and "False".
            foreach (var valid in new[] { true, false })
                server.Post("BaseSoldTo/Post_BaseSoldToSave", new { BaseSoldToInfo = new { Cusomer_NO = "S" + tag + valid, Is_Valid = valid }, BaseSoldToContactInfo = new object[0], BaseSoldToSalesInfo = new object[0] });
            // Only the valid customer's number is expected.
            Assert.Equal(new[] { "S" + tag + "True" }, Values(server.Post("WorkFlow/Get_BaseSoldToList?Is_Valid=true", "{}")["data"]["obj"], "Cusomer_NO").Where(v => v.Contains(tag)));
            // Two branches of org1 0001 with different org2 values; the listing below is expected
            // to return only 00010001.
            foreach (var org2 in new[] { "00010001", "00019999" })
                server.Post("BaseBranch/Post_BaseBranchSave", new { Org1 = "0001", Org2 = org2, Level_4_Code = "B" + tag + org2 });
            Assert.Equal(new[] { "B" + tag + "00010001" }, Values(server.Get("WorkFlow/Get_BranchDataList")["data"]["obj"], "Level_4_Code").Where(v => v.Contains(tag)));
            // One user with two VBEZ entries; both appear in the VBEZ list.
            server.Post("User/Post_UserSave", new
            {
                UserInfo = new { Login_ID = "v" + tag, User_Type = "1", Is_Valid = true },
                UserRalate = new[] { new { Role_ID = 1 } },
                UserVbezs = new[] { new { Login_ID = "v" + tag, VBEZ_Info = "V1" + tag }, new { Login_ID = "v" + tag, VBEZ_Info = "V2" + tag } }
            });
            Assert.Equal(new[] { "V1" + tag, "V2" + tag }, Values(server.Get("WorkFlow/Get_VBEZDataList")["data"]["obj"], "VBEZ_Info").Where(v => v.Contains(tag)));
        }

        [Fact]
        public void Task_counts_come_from_the_open_tasks_and_pre_orders()
        {
            string login = "t" + tag;
            // Six tasks for one login: three DGRegistry (two with status 1, one with status 2) and
            // one each of order, offer and ProjectRegistration with status 1.
            foreach (var (process, status) in new[] { ("DGRegistry", 1), ("DGRegistry", 1), ("DGRegistry", 2), ("order", 1), ("offer", 1), ("ProjectRegistration", 1) })
                AddTask(process, login, status);
            // Only open DGRegistry tasks count: 2 of the 3.
            Assert.Equal(2, (int)server.Get($"Dictionary/Get_TaskNumber?processName=DGRegistry&loginId={login}&type=2")["data"]["data"]);
            // Open tasks across these processes: 2 DGRegistry + order + offer +
            // ProjectRegistration = 5.
            Assert.Equal(5, (int)server.Get("Dictionary/Get_TaskNumberfore2e?loginId=" + login)["data"]["data"]);

            // The pre-order count is not filtered by user, so the test checks how much it grows.
            int before = (int)server.Get("Dictionary/Get_PreOrderTaskNumber")["data"]["data"];
            for (int i = 0; i < 2; i++)
                Assert.Equal("Save_Success", (string)server.Post("PreOrder/Post_SavePre_Order", new
                {
                    Pre_OrderInfo = new { FORMID = Guid.NewGuid(), Offer_No = "O" + tag, Est_OI_Date = "2026-01-01", Est_Delivery_Date = "2026-02-01" },
                    dtInfo = new object[0]
                })["mate"]["message"]);
            Assert.Equal(before + 2, (int)server.Get("Dictionary/Get_PreOrderTaskNumber")["data"]["data"]);
            // Read raw: the body is the bare text 0, not a JSON object.
            Assert.Equal("0", server.Raw(HttpMethod.Get, "Dictionary/Get_VCBTaskCountforfore2e?loginId=admin").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Month_task_list_holds_the_users_open_tasks()
        {
            AddTask("Offer", "admin", 1, "open" + tag);
            // Status 2 marks the task that must not appear in the list.
            AddTask("Order", "admin", 2, "done" + tag);
            // An order's task carries the order's number, under the incident the engine gave it.
            string order = Guid.NewGuid().ToString();
            server.Post("Order/Post_SaveOrder", new { orderInfo = new { FORMID = order, Round = 1 }, dtInfo = new object[0] });
            AddTask("Order", "admin", 1, "order" + tag);
            // Runs after AddTask, so incident holds the task just inserted and the order is linked
            // to it.
            ServerFixture.Sql("SPR", "update Proc_Order set Incident = @p0 where FORMID = @p1", incident, order);
            var tasks = server.Post("ShowReport/Post_SearchSIPManagementList", "{}")["data"]["data"];
            var summaries = tasks.Select(t => (string)t["SUMMARY"]).ToList();
            Assert.Contains("open" + tag, summaries);
            Assert.DoesNotContain("done" + tag, summaries);
            // The task's FORM_NO must equal the Order_NO the server assigned to the order.
            Assert.Equal((string)server.Get("Order/Get_GetOrderDetils?formid=" + order)["data"]["data"]["order"][0]["Order_NO"], (string)tasks.Single(t => (string)t["SUMMARY"] == "order" + tag)["FORM_NO"]);
        }

        [Fact]
        public void Report_export_holds_the_filtered_rows()
        {
            string pg0 = "R" + tag;
            // One order with two lines under the same PG0 and different PG1 values.
            server.Post("Order/Post_SaveOrder", new { orderInfo = new { FORMID = Guid.NewGuid(), Round = 1 }, dtInfo = new[] { new { Mlfb = "A" + tag, PG0 = pg0, PG1 = "a", Sort_No = 1 }, new { Mlfb = "B" + tag, PG0 = pg0, PG1 = "b", Sort_No = 2 } } });
            // Filtering only by PG0 returns both lines; adding PG1 b below leaves one.
            var all = Sheet(Send(HttpMethod.Post, "ShowReport/Post_ReportExcelOutput", new { ReportType = "SummaryByPGOrder", PG0 = pg0 }));
            Assert.Equal(new[] { "a", "b" }, all.Rows.Cast<DataRow>().Select(r => (string)r["PG1"]).OrderBy(v => v));
            var one = Sheet(Send(HttpMethod.Post, "ShowReport/Post_ReportExcelOutput", new { ReportType = "SummaryByPGOrder", PG0 = pg0, PG1 = "b" }));
            Assert.Equal("b", (string)one.Rows.Cast<DataRow>().Single()["PG1"]);

            // The reports by case and by product, with the columns that the first rows give the administrator in
            // the view's order: an offer or an order by its first line's groups, a project by its product line.
            server.Post("Offer/Post_SaveOffer", new { offerInfo = new { FORMID = Guid.NewGuid(), Round = 1 }, dtInfo = new[] { new { Mlfb = "A" + tag, PG0 = pg0, PG1 = "a", Sort_No = 1 } } });
            server.Post("ProjectRegistry/Post_SaveRegisteredProject", new { projectInfo = new { Project_Name_CN = "P" + tag, Product_Line = pg0, org1 = "0001", org2 = "00010001" }, dtInfo = new object[0] });
            // Each tuple gives the report type, the expected first column header, the column to
            // read, and the expected values. SummaryByMLFBOrder returns both order lines (a and
            // b), while SummaryByCaseOrder returns only "a".
            foreach (var (type, first, label, want) in new[] { ("ProjectSummaryList", "Applicant", "Project Name CN", new[] { "P" + tag }), ("SummaryByCaseOffer", "Applicant", "PG1", new[] { "a" }),
                ("SummaryByCaseOrder", "Applicant", "PG1", new[] { "a" }), ("SummaryByMLFBOffer", "Offer NO", "PG1", new[] { "a" }), ("SummaryByMLFBOrder", "Order NO", "PG1", new[] { "a", "b" }) })
            {
                var sheet = Sheet(Send(HttpMethod.Post, "ShowReport/Post_ReportExcelOutput", new { ReportType = type, PG0 = pg0 }));
                Assert.Equal(first, sheet.Columns[0].ColumnName);
                Assert.Equal(want, sheet.Rows.Cast<DataRow>().Select(r => (string)r[label]).OrderBy(v => v));
            }
        }

        [Fact]
        public void Attachments_are_uploaded_listed_downloaded_and_removed()
        {
            string form = Guid.NewGuid().ToString();
            // The uploads post different content, the name plus the tag, so the download can be
            // matched. fileids ends in a comma, which is trimmed off to get the id.
            string[] ids = new[] { "a.txt", "b.csv" }.Select(name =>
                (string)Json(server.Upload("FileOpt/Post_Upload_Attachment?formid=" + form, name, Encoding.UTF8.GetBytes(name + tag)))["data"]["fileids"]).Select(s => s.TrimEnd(',')).ToArray();
            // The list shows names without their extensions.
            Assert.Equal(new[] { "a", "b" }, Values(server.Get("FileOpt/Get_Attachment_List?formid=" + form)["data"]["returndata"]["data"], "File_Name"));
            // Returns one record, the first attachment, marked active.
            var first = server.Get("FileOpt/Get_Attachment?formid=" + form)["data"]["returndata"]["data"];
            Assert.Equal("a", (string)first["File_Name"]);
            Assert.Equal(1, (int)first["Is_Active"]);
            Assert.Equal("b.csv" + tag, server.Raw(HttpMethod.Get, "FileOpt/Get_Download_Attachment?fileid=" + ids[1]).Content.ReadAsStringAsync().Result);

            // After removing b, only a is listed; removing b a second time fails, and an upload
            // with an empty body is refused.
            server.Post("FileOpt/FileRemove?fileid=" + ids[1], "");
            Assert.Equal(new[] { "a" }, Values(server.Get("FileOpt/Get_Attachment_List?formid=" + form)["data"]["returndata"]["data"], "File_Name"));
            Assert.Equal("Error_Attachment_Remove", (string)server.Post("FileOpt/FileRemove?fileid=" + ids[1], "")["mate"]["message"]);
            Assert.Equal("Error_Attachment_Empty", (string)server.Post("FileOpt/Post_Upload_Attachment?formid=" + form, "")["mate"]["message"]);
        }

        [Fact]
        public void User_list_is_exported_and_read_back_in()
        {
            // The exported bytes are checked for the admin row and then imported unchanged, so the
            // import must accept the export's own format.
            var export = server.Raw(HttpMethod.Get, "FileOpt/ExcelOutput?ui=Users");
            byte[] file = export.Content.ReadAsByteArrayAsync().Result;
            var book = new Workbook();
            book.LoadFromStream(new MemoryStream(file));
            Assert.Contains("admin", book.Worksheets[0].ExportDataTable().Rows.Cast<DataRow>().Select(r => (string)r["Login_ID"]));
            Assert.True(server.Upload("FileOpt/ExcelInput?ui=Users", "users.xlsx", file).IsSuccessStatusCode);
        }

        static byte[] Pdf(params string[] lines)
        {
            string content = "BT /F1 12 Tf " + string.Concat(lines.Select((l, i) => $"1 0 0 1 50 {750 - 20 * i} Tm ({l}) Tj ")) + "ET";
            // Objects 1 to 5 are catalog, page tree, page, Helvetica font and content stream, and
            // the references inside them follow that numbering. Length is content.Length, which
            // equals the byte count because the text is ASCII.
            string[] objects = { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>", $"<</Length {content.Length}>>stream\n{content}\nendstream" };
            // Numbers each object from its position, i + 1, to match those references.
            return Encoding.ASCII.GetBytes("%PDF-1.4\n" + string.Concat(objects.Select((o, i) => $"{i + 1} 0 obj\n{o}\nendobj\n")) + "trailer<</Root 1 0 R>>\n%%EOF");
        }

        // An image of the lines, drawn by ImageMagick (Debian's convert).
        static byte[] Png(params string[] lines)
        {
            string file = Path.GetTempFileName() + ".png";
            // Lines are joined with a literal backslash-n, which convert's -annotate turns into
            // line breaks. WaitForExit must come before the file is read.
            System.Diagnostics.Process.Start("/usr/bin/convert", "-size 1200x300 xc:white -font /usr/share/fonts/truetype/wqy/wqy-zenhei.ttc -pointsize 28 -annotate +40+50 \"" + string.Join("\\n", lines) + "\" " + file).WaitForExit();
            return File.ReadAllBytes(file);
        }

        [Fact]
        public void Uploaded_pdf_image_and_csv_are_read_for_the_order_parties()
        {
            string form = Guid.NewGuid().ToString();
            // Uploads into the same form and returns the id without its trailing comma.
            string Upload(string name, byte[] data) => ((string)Json(server.Upload("FileOpt/Post_Upload_Attachment?formid=" + form, name, data))["data"]["fileids"]).TrimEnd(',');
            // The tag appears in both the buyer and the order number, so the result comes from
            // this test's file.
            string pdf = Upload("e.pdf", Pdf("Date: 2026-03-04", "Customer (Buyer) ACME " + tag, "Recipient of Goods Beta Co", "Ultimate End-User Gamma Inc", "Order No, N" + tag));
            // The three names match the parties in the PDF, so recognition succeeds and returns
            // its number and date.
            var ok = server.Post("Ocr/Post_RecognizeOCR", new { FileId = pdf, Sold_To_Name_EN = "ACME " + tag, Ship_To_Name_EN = "Beta Co", End_User_Name_EN = "Gamma Inc" });
            Assert.Equal("OPERATOR_SUCCESS", (string)ok["mate"]["message"]);
            Assert.Equal("N" + tag, (string)ok["data"]["number"]);
            // The date keeps the space that follows "Date:".
            Assert.Equal(" 2026-03-04", (string)ok["data"]["date"]);
            // A ship-to name that does not match the document gives SHIP_EXCEPTION.
            Assert.Equal("SHIP_EXCEPTION", (string)server.Post("Ocr/Post_RecognizeOCR", new { FileId = pdf, Sold_To_Name_EN = "ACME " + tag, Ship_To_Name_EN = "Other", End_User_Name_EN = "Gamma Inc" })["mate"]["message"]);
            string png = Upload("e.png", Png("Date: 2026-03-04", "Customer (Buyer) ACME", "Recipient of Goods Beta Co", "Ultimate End-User Gamma Inc", "Order No, N4711"));
            Assert.Equal("N4711", (string)server.Post("Ocr/Post_RecognizeOCR", new { FileId = png, Sold_To_Name_EN = "ACME", Ship_To_Name_EN = "Beta Co", End_User_Name_EN = "Gamma Inc" })["data"]["number"]);

            // A semicolon-separated CSV with a header; a row is looked up by its first column.
            string csv = Upload("d.csv", Encoding.UTF8.GetBytes("No;Name;Customer;Date\nE1;x;C1;2026-01-01\nE2;y;C2;2026-02-02\n"));
            var found = server.Post("Ocr/Post_RecognizeCSV", new { FileId = csv, DamexENo = "E2" });
            Assert.Equal("C2", (string)found["data"]["customer_number"]);
            Assert.Equal("2026-02-02", (string)found["data"]["csv_date"]);
            // A number with no matching row gives ERROR_SHOW.
            Assert.Equal("ERROR_SHOW", (string)server.Post("Ocr/Post_RecognizeCSV", new { FileId = csv, DamexENo = "E9" })["mate"]["message"]);
        }
    }
}
