/*
 * Integration tests drive the project registration and DG project registration endpoints through
 * the shared ServerFixture, using HTTP calls, direct SQL against the SPR and UltimusDB databases,
 * and Excel files read or built with Spire.Xls. The constructor seeds a branch, two cities, an
 * office-to-region mapping and a workflow definition once per process, and every test depends on
 * that data. Helpers build request bodies and read answers back, and most tests check the
 * mate.message code first. A project must be saved before it is submitted, because the submit body
 * takes its FORMID and Project_NO from the saved draft. A project must be submitted before it is
 * approved, with a task row inserted by Task standing in for the one the engine would make.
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
    // Project registration (ProjectRegistry, ProcessInfo) and DG project registration (DGRegistry).
    // The workflow engine is not rebuilt: the task rows it would make are written into its Tasks table.
    [Collection("Server")]
    public class JobsProjectTests
    {
        /// <summary>
        /// Shared fixture for the whole collection: it supplies Post, Get, Upload and Raw calls,
        /// the Basic ticket and the HttpClient.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// xUnit builds a new instance for each test, so this flag is static to make the seeding
        /// run only once per process; tests in one collection run one after another.
        /// </summary>
        static bool setUp;
        /// <summary>
        /// Both cities are mapped to Office in the constructor, and Branch is the Level_4_Code of
        /// the seeded branch; "0000" is used elsewhere as a city that is never seeded.
        /// </summary>
        const string City = "9913", DGCity = "9914", Office = "0004001", Branch = "B4J13";

        public JobsProjectTests(ServerFixture server)
        {
            this.server = server;
            // Skips the seeding for every instance after the first successful one.
            if (setUp) return;
            // Master data and the approval definition the registrations are routed by.
            server.Post("BaseBranch/Post_BaseBranchSave", new { Org1 = "0001", Org2 = "00010001", Level_1 = "J13", Level_2 = "J13", Level_3 = "J13", Level_4_Code = Branch, Level_4_CN = "行业J13", Level_4_EN = "Industry J13" });
            // Both the registration city and the DG city point at the same main office, so
            // projects in either city resolve to Office.
            foreach (var city in new[] { City, DGCity })
                server.Post("BaseCity/Post_BaseCMSave", new { Org1 = "0001", Org2 = "00010001", City_Code = city, Main_Office_ID = Office });
            // Only the registration city gets admin as its OM.
            server.Post("BaseCity/Post_BaseCityOMSave", new { Org1 = "0001", Org2 = "00010001", City_Code = City, OM = "admin" });
            // Office belongs to region 0004, the same region and category the workflow definition
            // below is saved with.
            server.Post("BaseCity/Post_BaseMRSaveDG", new { Main_Office_ID = Office, Region_ID = "0004" });
            // Because admin's office is in region 0001, the same-region check for City against
            // 0001001 is expected to answer false.
            server.Post("BaseCity/Post_BaseMRSaveDG", new { Main_Office_ID = "0001001", Region_ID = "0001" });   // admin's own office
            // Node1 lists admin, so submissions are routed to admin as BDM, which the varstr check
            // later sees as A_BDM|admin. If this assertion fails, setUp stays false and the next
            // test tries the seeding again.
            Assert.Equal("batchinsert_msg_12", Msg(server.Post("WorkFlow/Post_Save_WorkFlow", new { WF_Definition_Name = "PR J13", WF_Type = "1", WF_Category = "0004", Org1 = "0001", Org2 = "00010001", Region = "0004", Office, Is_valid = true, Node1 = "{\"Users\":[{\"Login_ID\":\"admin\"}]}", Node20 = "0" })));
            // Set only after every seeding call has run and the definition was accepted.
            setUp = true;
        }

        /// <summary>
        /// Reads the message code of a response from its "mate" object; most assertions compare
        /// only this code.
        /// </summary>
        static string Msg(JObject r) => (string)r["mate"]["message"];
        /// <summary>
        /// Adds the first 8 hex digits of a dashless GUID, for example "注册" becomes "注册3f9a0c1b".
        /// Names stay distinct across tests and runs, so name-uniqueness checks and Single()
        /// lookups meet only this test's rows.
        /// </summary>
        static string Unique(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 8);

        static DataTable Sql(string db, string sql, params object[] args) => ServerFixture.Sql(db, sql, args);

        // The task the engine gives the next approver (admin) of a request (incident 0, as the program stores it).
        static string Task(string process, string step)
        {
            // The returned id is later passed as TaskID in approvals and looked for in the
            // my-assignment lists; step must match the StepName the approval sends.
            string id = Unique("T");
            Sql("UltimusDB", "insert into Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS) values (@p0, @p1, 0, @p2, 'ULTIMUS/admin', 1)", id, process, step);
            return id;
        }

        /// <summary>
        /// Used where the raw response is needed, for Excel downloads and the plain boolean of
        /// IsSelf, or where the role and login headers must be set.
        /// </summary>
        HttpResponseMessage Send(string url, object body, string role = "1", string login = null)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            // Authenticates with the fixture's ticket under the Basic scheme.
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", server.Ticket);
            // Role "1" is the default; the distributor test passes its own role id here.
            req.Headers.Add("CurrentRoleID", role);
            if (login != null) req.Headers.Add("CurrentLoginID", login);   // acting as that login
            // Blocks on the send, so the caller reads the response synchronously.
            return server.Client.SendAsync(req).Result;
        }

        /// <summary>
        /// Fails the test on any non-success status before loading the bytes into a workbook and
        /// exporting the chosen worksheet. The tests look up columns by header text, and the DG
        /// export is read at indexes 0 to 3.
        /// </summary>
        static DataTable Sheet(HttpResponseMessage file, int index = 0)
        {
            Assert.True(file.IsSuccessStatusCode);
            var book = new Workbook();
            book.LoadFromStream(new MemoryStream(file.Content.ReadAsByteArrayAsync().Result));
            return book.Worksheets[index].ExportDataTable();
        }

        /// <summary>
        /// Builds a search filter in which every known key is an empty string, then overwrites the
        /// keys given as name-value pairs. For example, Items("type", "2", "Project_Name_CN", n)
        /// leaves every other key "" and sets those two. Pairs must come in even numbers, because
        /// kv[i + 1] is read for each name.
        /// </summary>
        static JObject Items(params string[] kv)
        {
            var o = new JObject();
            foreach (var k in "Region_ID,Main_Office_ID,Created_By,Project_Name_CN,PaB_Name_CN,Project_Status,Project_Source,Project_NO,Level_4_Code,Customer_Name,End_User_Name,PG0,Approved_Date_Sart,Approved_Date_End,Bidding_Date_Start,Bidding_Date_End,Win_Rate,BDM,FullText,type,Product_Line,Org1,Org2".Split(','))
                o[k] = "";
            for (int i = 0; i < kv.Length; i += 2) o[kv[i]] = kv[i + 1];
            return o;
        }

        /// <summary>
        /// Always asks for page 1. Size 1 is used to see only the first row of the default order.
        /// </summary>
        static object Page(int size = 10) => new { pageNum = 1, pageSize = size };

        // ---- project registration ----

        object Registry(string name, string city = City) => new
        {
            projectInfo = new { Project_Name_CN = name, Project_Name_EN = name + " EN", Province_Code = "11", City_Code = city, Level_4_Code = Branch, Delivery_Term = "DDP", Is_Special = false, Project_Status = "", Win_Rate = "70%", org1 = "0001", org2 = "00010001" },
            dtInfo = new[] { new { Created_Date = "2024-01-01" }, new { Created_Date = "2024-02-01" } }
        };

        /// <summary>
        /// Finds a project by its Chinese name with recordNo 0. Single() requires exactly one
        /// match, which the unique names provide, and it fails if the project was never saved or
        /// was saved twice.
        /// </summary>
        JObject Saved(string name) => (JObject)server.Post("ProjectRegistry/Post_GetProjectData", new { Project_Name_CN = name, recordNo = 0 })["data"]["dataInfo"].Single();

        // A saved and submitted project, read back: its row and lines.
        JToken Submitted(string name, bool save = true)
        {
            // The save is optional so the first test can save by itself and inspect the draft
            // before submitting.
            if (save) Assert.Equal("saveSuccessful", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", Registry(name))));
            // Sends the same registration again, now carrying the draft's FORMID and Project_NO.
            // In the validation test, submitting the bare registration of an already saved name is
            // answered with Project31 instead.
            var body = JObject.FromObject(Registry(name));
            var saved = Saved(name);
            body["projectInfo"]["FORMID"] = saved["FORMID"];
            body["projectInfo"]["Project_NO"] = saved["Project_NO"];
            // Project32 is the code this suite expects for a successful submit.
            Assert.Equal("Project32", Msg(server.Post("ProjectRegistry/Post_SubmitRegisteredProject", body)));
            // Returns the data node, whose dataInfo holds the project row and dataDetail its
            // lines.
            return server.Get("ProjectRegistry/Get_RegisteredProjectDetail?Formid=" + body["projectInfo"]["FORMID"])["data"];
        }

        JObject Approve(JToken detail, string task, string action, Action<JObject> change = null)
        {
            // Works on a clone, so the change callback does not alter the caller's detail, which
            // can still be reused.
            var info = (JObject)detail["dataInfo"][0].DeepClone();
            change?.Invoke(info);
            // StepName BDM matches the step the Task rows are made for. Action "1" approves
            // (Message_19) and "2" rejects (Message_21) in the tests below.
            info["TaskID"] = task; info["StepName"] = "BDM"; info["ActionType"] = action; info["Comments"] = "ok";
            // The lines are sent back unchanged from the detail.
            return server.Post("ProjectRegistry/Post_ApprovalRegisteredProject", new { projectInfo = info, dtInfo = detail["dataDetail"] });
        }

        [Fact]
        public void Project_is_saved_submitted_approved_found_exported_and_its_log_read()
        {
            string name = Unique("注册");
            // Saved but not submitted, so the draft can be checked on its own first.
            Assert.Equal("saveSuccessful", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", Registry(name))));
            var saved = Saved(name);
            var draft = server.Get("ProjectRegistry/Get_RegisteredProjectDetail?Formid=" + saved["FORMID"])["data"];
            // Both dtInfo entries of Registry come back as lines, and the draft status is 0001.
            Assert.Equal(2, draft["dataDetail"].Count());
            Assert.Equal("0001", (string)draft["dataInfo"][0]["Project_Status"]);
            Assert.Equal("DDP", (string)draft["dataInfo"][0]["Delivery_Term"]);

            // Submits the draft saved above without saving it again.
            var detail = Submitted(name, false);
            var row = detail["dataInfo"][0];
            string formid = (string)row["FORMID"], no = (string)row["Project_NO"];
            // Submitting keeps the draft's number, moves the status to 0002, sets admin as BDM and
            // takes Main_Office_ID from the city's office mapping.
            Assert.Equal(((string)saved["Project_NO"], "0002", "admin", Office), (no, (string)row["Project_Status"], (string)row["BDM"], (string)row["Main_Office_ID"]));
            // The submit queues a NewRequest row for the workflow engine in TASKSEND_TEMP, keyed
            // by the FORMID.
            var request = Sql("SPR", "select * from TASKSEND_TEMP where formid = @p0", formid).Rows[0];
            Assert.Equal(("NewRequest", "ProjectRegistration-Begin"), ((string)request["type"], (string)request["taskid"]));
            Assert.StartsWith("RETURNSTEP|0$CONTINUE|$A_BDM|admin", (string)request["varstr"]);
            // The submit also stores one audit copy of the definition it was routed by, with
            // category 0004 and the row's WF_Definition_ID.
            var audit = server.Get("ProcessInfo/Get_WorkFlow?formid=" + formid)["data"]["data"]["data"].Single();
            Assert.Equal(("0004", (string)row["WF_Definition_ID"]), ((string)audit["WF_Category"], (string)audit["WF_Definition_ID"]));

            string task = Task("ProjectRegistration", "BDM");
            // type "2" selects the assignment search, which should list the inserted task for
            // admin.
            var mine = server.Post("ProjectRegistry/Post_SearchMyAssign", new { PageParam = Page(), ItemParam = Items("type", "2", "Project_Name_CN", name) })["data"]["data"];
            Assert.Contains(mine, t => (string)t["TASKID"] == task && (string)t["ASSIGNEDTOUSER"] == "ULTIMUS/admin");
            Assert.Equal("BDM", (string)server.Get("ProcessInfo/Get_ProcessActiveStep?processName=ProjectRegistration&incident=0")["data"]["data"]);
            // Approving with a changed English name and status 0004 gives two changes, which the
            // edit log returns further down.
            Assert.Equal("Message_19", Msg(Approve(detail, task, "1", i => { i["Project_Name_EN"] = name + " v2"; i["Project_Status"] = "0004"; })));
            // Exactly one Approval row is queued, carrying the task id that was approved.
            Assert.Equal(1, Sql("SPR", "select count(1) from TASKSEND_TEMP where formid = @p0 and type = 'Approval' and taskid = @p1", formid, task).Rows[0][0]);

            // The three searches return their rows under different keys: data, dt and items.
            Assert.Contains(server.Post("ProjectRegistry/Post_SearchView", new { PageParam = Page(), ItemParam = Items("Project_Name_CN", name, "Win_Rate", "70%") })["data"]["data"], p => (string)p["FORMID"] == formid);
            Assert.Contains(server.Post("ProjectRegistry/Post_SearchAllView", new { PageParam = Page(), ItemParam = Items("Project_Name_CN", name) })["data"]["dt"], p => (string)p["FORMID"] == formid);
            Assert.Contains(server.Post("ProjectRegistry/Post_AllView", new { PageParam = Page(), ItemParam = Items("Project_Name_CN", name) })["data"]["items"], p => (string)p["FORMID"] == formid);
            // Sent through Send because the answer is a file and not JSON.
            var sheet = Sheet(Send("ProjectRegistry/Post_ProjectExcelOutput", new { ItemParam = Items("Project_Name_CN", name) }));
            // The name holds only Chinese characters and hex digits and no quote, so it can sit
            // inside the DataTable filter literal.
            var exported = sheet.Select("Project_Name_CN = '" + name + "'").Single();
            Assert.Equal((no, "行业J13", "Approved"), ((string)exported["Project_NO"], (string)exported["Branch_Name_CN"], (string)exported["Project_Status_Name"]));   // the branch of the project's Org1/Org2
            Assert.Contains("Submit_Date", sheet.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            // Limiting the log to the two changed elements gives exactly two entries, one for each
            // field changed at approval.
            var log = server.Post("ProjectRegistry/Post_RPEditLogdata", new { PageParam = Page(), ItemParam = new { Project_NO = no, Modify_Element = "Project_Name_EN,Project_Status", Modify_Date_Start = "", Modify_Date_End = "" } })["data"];
            Assert.Equal(2, (int)log["page"]["totalnum"]);
            var en = log["items"].Single(l => (string)l["Modify_Element"] == "Project_Name_EN");
            // The original English name is the one Registry built, and the user is admin's Chinese
            // name.
            Assert.Equal((name + " EN", name + " v2", "管理员"), ((string)en["Original_Data"], (string)en["New_Data"], (string)en["User_Name_CN"]));
            var logSheet = Sheet(server.Raw(HttpMethod.Get, "ProjectRegistry/Get_ChangeLogExcelOutput?Project_NO=" + no + "&Modify_Element=Project_Status"));
            // Filtered to Project_Status, the log export has one row, whose new value is the
            // approved status.
            Assert.Equal("0004", (string)logSheet.Rows.Cast<DataRow>().Single()["New_Data"]);
            // The engine writes the approval history; the row is written as it leaves it.
            Sql("SPR", "insert into WF_Approval_His (FormID, ProcessName, StepName, Incident, Approve_Date, Action, ApproveAccount, ApproveName) values (@p0, 'ProjectRegistration', 'BDM', 0, GETDATE(), 'Approve', 'admin', N'管理员')", formid);
            Assert.Equal("BDM", (string)server.Get("ProcessInfo/Get_ApprovalHistory?processName=ProjectRegistration&incident=0&orderNo=" + no)["data"]["data"]["data"].Single()["StepName"]);

            // Deleting reports one row removed, after which the name search finds nothing.
            Assert.Equal(1, (int)server.Get("ProjectRegistry/Get_RegisteredProject_Delete?Formid=" + formid)["data"]["Num"]);
            Assert.Empty(server.Post("ProjectRegistry/Post_GetProjectData", new { Project_Name_CN = name, recordNo = 0 })["data"]["dataInfo"]);
        }

        [Fact]
        public void Registration_form_lookups_answer_from_master_data()
        {
            // Depends on master data giving exactly two cities for province 44, in this order.
            Assert.Equal(new[] { "4401", "4403" }, server.Get("ProjectRegistry/Get_City?Province=44")["data"]["data"].Select(c => (string)c["City_Code"]));
            Assert.True(server.Get("ProjectRegistry/Get_Province")["data"]["data"].Count() >= 3);
            // An empty province is answered with an error message instead of a list.
            Assert.Equal("数据传输失败", Msg(server.Get("ProjectRegistry/Get_City?Province=")));
            // City and Office are both in region 0004, while 0001001 is in region 0001, so only
            // the first pair counts as the same region.
            Assert.True((bool)server.Get("ProjectRegistry/Get_IsSameRegion?city_code=" + City + "&office_code=" + Office)["data"]["result"]);
            var other = server.Get("ProjectRegistry/Get_IsSameRegion?city_code=" + City + "&office_code=0001001");
            Assert.Equal((false, "数据传输失败"), ((bool)other["data"]["result"], Msg(other)));

            string eu = Unique("EU");
            // Two end users share the prefix eu, so a number search by the prefix finds both, and
            // an added English-name filter "End 2" narrows it to the second.
            foreach (var n in new[] { "1", "2" })
                server.Post("BaseEndUser/Post_BaseEndUserSave", new { End_User_NO = eu + n, Company_Name_CN = eu + "终端" + n, Company_Name_EN = eu + " End " + n });
            Assert.Equal(2, server.Post("ProjectRegistry/Post_CheckEndUserData", new { End_User_Number = eu, Company_Name_En = "", Company_Name_Cn = "", recordNo = 0 })["data"]["data"].Count());
            Assert.Equal(eu + "2", (string)server.Post("ProjectRegistry/Post_CheckEndUserData", new { End_User_Number = eu, Company_Name_En = "End 2", Company_Name_Cn = "", recordNo = 1 })["data"]["data"].Single()["End_User_NO"]);
            string st = Unique("ST");
            // One sold-to is a distributor and one is not. Their numbers end in "True" and "False"
            // from the bool, and only the distributor is returned by the check.
            foreach (var d in new[] { true, false })
                server.Post("BaseSoldTo/Post_BaseSoldToSave", new { BaseSoldToInfo = new { Cusomer_NO = st + d, Company_Name_CN = st + d, Company_Name_EN = st + d, Is_Distributor = d, Is_Valid = true }, BaseSoldToContactInfo = new object[0], BaseSoldToSalesInfo = new object[0] });
            Assert.Equal(st + "True", (string)server.Post("ProjectRegistry/Post_CheckSoldToData", new { Customer_NO = st, Company_Name_En = "", Company_Name_Cn = "", recordNo = 0 })["data"]["data"].Single()["Cusomer_NO"]);
            // An empty DI name with no other condition is refused with NoConditionQuery.
            Assert.Equal("NoConditionQuery", Msg(server.Post("ProjectRegistry/Post_DIBasicInfo", new { DI_Name_Cn = "", recordNo = 10 })));
            // No PaB exists under the new sold-to prefix, so both PaB lookups return empty lists.
            Assert.Empty(server.Post("ProjectRegistry/Post_PabListData", new { PAB_Name_CN = st, PAB_NO = "", recordNo = 0 })["data"]["data"]);
            Assert.Empty(server.Post("ProjectRegistry/Get_PabInfo", new { PAB_Name_CN = "", PAB_NO = st, recordNo = 0 })["data"]["data"]);

            // A submitted project is made first, so the office, sales and BDM lists include Office
            // and admin.
            Submitted(Unique("查询"));
            Assert.Contains(server.Get("ProjectRegistry/Get_QueryMainOfficeListData?Type=0")["data"]["data"], o => (string)o["Main_Office_ID"] == Office);
            Assert.Contains(server.Get("ProjectRegistry/Get_QuerySalesListData?Type=0")["data"]["data"], o => (string)o["User_Name_CN"] == "管理员");
            Assert.Contains(server.Get("ProjectRegistry/Get_QueryBDMListData?Type=0")["data"]["rows"], o => (string)o["User_Name_CN"] == "管理员");
            // Type 2 yields error codes from both the region and the BDM list lookups.
            Assert.Equal("数据传输失败", Msg(server.Get("ProjectRegistry/Get_QueryRegionListData?Type=2")));
            Assert.Equal("Show_Message_ID_18", Msg(server.Get("ProjectRegistry/Get_QueryBDMListData?Type=2")));
        }

        [Fact]
        public void Projects_uploaded_from_excel_are_drafts_and_bad_rows_are_reported()
        {
            string a = Unique("导入"), b = Unique("导入");
            // Builds an upload file with the Chinese headers the import reads, writes the table
            // from cell (1, 1) with a header row, saves it as an .xlsx in the temp folder and
            // returns its bytes.
            byte[] Book(params string[][] rows)
            {
                var t = new DataTable();
                foreach (var c in "项目中文名称,项目英文名称,销售,BDM,行业".Split(',')) t.Columns.Add(c);
                foreach (var r in rows) t.Rows.Add(r);
                var book = new Workbook();
                book.Worksheets[0].InsertDataTable(t, true, 1, 1);
                string file = Path.Combine(Path.GetTempPath(), Unique("up") + ".xlsx");
                book.SaveToFile(file, ExcelVersion.Version2013);
                return File.ReadAllBytes(file);
            }
            // Parsing the body and then parsing its text again reads it the same way whether it
            // arrives as a JSON object or as a JSON string holding one.
            var bad = JObject.Parse(JToken.Parse(server.Upload("ProjectRegistry/Post_Upload_ProjectRegistry_Data", "p.xlsx", Book(new[] { a, "", "nobody", "admin", "" }, new[] { b, "", "admin", "", "" })).Content.ReadAsStringAsync().Result).ToString());
            Assert.Equal("Show_Message_ID_74", Msg(bad));
            // Errors are listed by zero-based row: row 0 names an unknown sales login and row 1
            // has an empty BDM. Neither row is saved, as the Single() lookups after the second
            // upload show.
            Assert.Equal("0: 有不存在的销售登录号;1:BDM不能为空;", (string)bad["data"]["FaileMessage"]);

            // Both rows are now valid. Only the first names an industry, and 行业J13 is the seeded
            // branch's Chinese name.
            server.Upload("ProjectRegistry/Post_Upload_ProjectRegistry_Data", "p.xlsx", Book(new[] { a, a + " EN", "admin", "admin", "行业J13" }, new[] { b, b + " EN", "admin", "admin", "" }));
            var first = Saved(a);
            // Imported projects are drafts with status 0001 and source 3, with the industry
            // resolved to the branch code.
            Assert.Equal(("0001", 3, Branch, "admin"), ((string)first["Project_Status"], (int)first["Project_Source"], (string)first["Level_4_Code"], (string)first["BDM"]));
            // An empty industry leaves Level_4_Code null.
            Assert.Null((string)Saved(b)["Level_4_Code"]);
        }

        [Fact]
        public void Saving_and_submitting_check_names_fields_city_and_approval_definition()
        {
            string name = Unique("校验");
            Assert.Equal("saveSuccessful", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", Registry(name))));
            var twin = JObject.FromObject(Registry(name));
            // A second save with the same Chinese name is refused.
            Assert.Equal("requestProjectNumberforThisNamealreadyexistsPleaseconfirmthatthenameiscorrect", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", twin)));
            // A new Chinese name still carries the first English name, so the English-name check
            // refuses it.
            twin["projectInfo"]["Project_Name_CN"] = Unique("其他");
            Assert.Equal("enNameIsExisting", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", twin)));
            Assert.Equal("Project31", Msg(server.Post("ProjectRegistry/Post_SubmitRegisteredProject", Registry(name))));

            // Each case breaks one field of a fresh, uniquely named project, so only that field's
            // check fails. City 0000 is never seeded, and org2 00010003 has no workflow
            // definition, because the seeded one is for 00010001.
            foreach (var (field, value, message) in new[] { ("Province_Code", "", "Project24"), ("City_Code", "", "Project25"), ("City_Code", "0000", "Project26"),
                ("Level_4_Code", "", "Project27"), ("Delivery_Term", "", "Project28"), ("org2", "00010003", "Project21") })
            {
                var body = JObject.FromObject(Registry(Unique("校验")));
                body["projectInfo"][field] = value;
                Assert.Equal(message, Msg(server.Post("ProjectRegistry/Post_SubmitRegisteredProject", body)));
            }
            // Asking for the detail without a Formid is answered with Age_Data.
            Assert.Equal("Age_Data", Msg(server.Get("ProjectRegistry/Get_RegisteredProjectDetail")));
        }

        [Fact]
        public void Rejected_project_is_marked_and_its_submitter_mailed()
        {
            var detail = Submitted(Unique("拒绝"));
            string formid = (string)detail["dataInfo"][0]["FORMID"];
            // Before rejecting, the BDM list is widened to admin and bdm2.
            Assert.Equal("Message_21", Msg(Approve(detail, Task("ProjectRegistration", "BDM"), "2", i => i["BDM"] = "admin,bdm2")));
            var row = server.Get("ProjectRegistry/Get_RegisteredProjectDetail?Formid=" + formid)["data"]["dataInfo"][0];
            // A rejection sets the project status to 0006 and Status to 4.
            Assert.Equal(("0006", 4), ((string)row["Project_Status"], (int)row["Status"]));
            var mail = Sql("SPR", "select RemindUserCode, Message from COM_EmailNotice where FORMID = @p0", formid).Rows[0];
            // The rejection mail row is addressed to bdm2, with 拒绝 as its message.
            Assert.Equal(("bdm2", "拒绝"), ((string)mail[0], (string)mail[1]));
        }

        [Fact]
        public void Approved_project_past_its_valid_date_is_saved_as_expired()
        {
            var row = (JObject)Submitted(Unique("过期"))["dataInfo"][0];
            // Marks the row as approved with a valid date of yesterday and saves it back with no
            // lines.
            row["Status"] = 2; row["Project_Status"] = "0004"; row["Valid_Date"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Equal("saveSuccessful", Msg(server.Post("ProjectRegistry/Post_SaveRegisteredProject", new { projectInfo = row, dtInfo = new object[0] })));
            // The save stores it as 0005, so a search for status 0005 by its number finds it with
            // that status.
            var all = server.Post("ProjectRegistry/Post_AllView", new { PageParam = Page(), ItemParam = Items("Project_Status", "0005", "Project_NO", (string)row["Project_NO"]) })["data"];
            Assert.Equal("0005", (string)all["items"].Single()["Project_Status"]);
        }

        [Fact]
        public void Search_lists_count_all_matches_and_return_the_sorted_page_asked_for()
        {
            string name = Unique("分页");
            // Submits two projects, name+"a" and name+"b", and reads their numeric Project_NO
            // values.
            var nos = new[] { "a", "b" }.Select(x => (int)Submitted(name + x)["dataInfo"][0]["Project_NO"]).ToList();
            // Page 2 of size 1, sorted ascending by Project_NO, must hold the larger number, while
            // the total still counts both matches.
            var page = server.Post("ProjectRegistry/Post_SearchView", new { PageParam = new { pageNum = 2, pageSize = 1, sortItem = "Project_NO", sortType = "asc" }, ItemParam = Items("Project_Name_CN", name) })["data"];
            Assert.Equal((2, nos.Max()), ((int)page["page"]["totalnum"], (int)page["data"].Single()["Project_NO"]));
            Assert.Equal(nos.Max(), (int)server.Post("ProjectRegistry/Post_SearchView", new { PageParam = Page(1), ItemParam = Items("Project_Name_CN", name) })["data"]["data"].Single()["Project_NO"]);   // newest first by ID

            string dg = Unique("DG分页");
            // DG projects are submitted without a prior save. The names differ only in the last
            // character, so "b" is the maximum.
            var dgNames = new[] { "a", "b" }.Select(x => { server.Post("DGRegistry/Post_SubmitProject", DG(Guid.NewGuid(), dg + x)); return dg + x; }).ToList();
            var search = DGSearch(dg);
            // Replaces the default paging with one row sorted descending by Chinese name, so the
            // single row shown is the "b" project and the total is 2.
            search["PageParam"] = JObject.FromObject(new { pageNum = 1, pageSize = 1, sortItem = "Project_Name_CN", sortType = "desc" });
            var dgPage = server.Post("DGRegistry/Post_SearchView", search)["data"];
            // DG search returns its total under datenew and its rows under table.
            Assert.Equal((2, dgNames.Max()), ((int)dgPage["datenew"]["totalnum"], (string)dgPage["table"].Single()["Project_Name_CN"]));
        }

        [Fact]
        public void Process_information_of_a_request_is_edited_and_mailed()
        {
            string formid = (string)Submitted(Unique("流程"))["dataInfo"][0]["FORMID"];
            var audit = server.Get("ProcessInfo/Get_WorkFlow?formid=" + formid)["data"]["data"]["data"].Single();
            // Edits the stored audit copy so Node1 lists bdm2, and reading it back shows the new
            // JSON.
            Assert.Equal("Success_Add", Msg(server.Post("ProcessInfo/Post_SaveWorkFlow", new { ID = (int)audit["ID"], Node1 = "{\"Users\":[{\"Login_ID\":\"bdm2\"}]}", Node2 = "{\"Users\":[]}" })));
            Assert.Equal("{\"Users\":[{\"Login_ID\":\"bdm2\"}]}", (string)server.Get("ProcessInfo/Get_WorkFlow?formid=" + formid)["data"]["data"]["data"][0]["Node1"]);
            // ID 0 matches no audit row and is answered with Error_nofound.
            Assert.Equal("Error_nofound", Msg(server.Post("ProcessInfo/Post_SaveWorkFlow", new { ID = 0 })));
            Assert.Equal("Finish", (string)server.Get("ProcessInfo/Get_ProcessActiveStep4External?formid=" + formid)["data"]["data"]);
            // Queues a mail for the request, and the COM_EmailNotice row is then found by its
            // subject.
            Assert.Equal("Success_Add", Msg(server.Post("ProcessInfo/Post_EmailSend", new { FunctionName = "ProjectRegistration", tableName = "Proc_Project_Registry", sendToUser = "admin", formid, message = "m", subject = "Subject J13", mailBody = "b" })));
            Assert.Equal("admin", (string)Sql("SPR", "select RemindUserCode from COM_EmailNotice where FORMID = @p0 and Mail_Subject = 'Subject J13'", formid).Rows[0][0]);
        }

        // ---- DG project registration ----

        JObject DG(Guid formid, string name, string city = DGCity) => JObject.FromObject(new
        {
            projectInfo = new { FORMID = formid, Project_Name_CN = name, Project_Name_EN = name + " EN", City_Code = city, Bidding_Date = "2031-01-01", OI_Date = "2031-02-01", OI_Volume = 1000, Project_Status = "0001", Applicant_Name = "管理员", Status = 1, Province_Code = "11", org1 = "0001", org2 = "00010001" },
            dtInfo = new[] { new { } },
            CPdtInfo = new[] { new { CPNameCN = "成套厂甲" }, new { CPNameCN = "成套厂乙" } },
            PGdtInfo = new[] { new { PG2 = "7SJ686", Qty = 3 }, new { PG2 = "SICAM P1", Qty = 5 } },
            EPdtInfo = new[] { new { City_Code = city } }
        });

        /// <summary>
        /// list1 holds the project row; the other lists hold its line arrays.
        /// </summary>
        JToken DGDetail(Guid formid) => server.Get("DGRegistry/Get_ProjectDetail?Formid=" + formid)["data"]["data"];

        /// <summary>
        /// Filters on the given name, DGCity, Office, applicant 管理员 and OI dates from 2031-01-01,
        /// which the DG body's OI_Date of 2031-02-01 meets. A province can be added, and the
        /// all-view search uses "11".
        /// </summary>
        static JObject DGSearch(string name, string province = "") => JObject.FromObject(new { PageParam = Page(), ItemParam = new { Project_Name = name, Project_NO = "", Province_Code = province, City_Code = DGCity, Main_Office_ID = Office, OI_Date_Start = "2031-01-01", OI_Date_End = "", Submit_Date_Start = "", Submit_Date_End = "", Applicant_Name = "管理员" } });

        [Fact]
        public void DG_project_is_saved_submitted_approved_found_exported_changed_and_deleted()
        {
            var formid = Guid.NewGuid();
            string name = Unique("DG");
            var body = DG(formid, name);
            Assert.Equal("SaveSuccess", Msg(server.Post("DGRegistry/Post_SaveProject", body)));
            var draft = DGDetail(formid);
            // A saved draft has Status 0. list3 and list5 hold two lines each and list4 one,
            // matching the body's two two-line arrays and one one-line array.
            Assert.Equal((0, 2, 1, 2), ((int)draft["list1"][0]["Status"], draft["list3"].Count(), draft["list4"].Count(), draft["list5"].Count()));

            Assert.Equal("ADDSUCCESS", Msg(server.Post("DGRegistry/Post_SubmitProject", body)));
            var row = (JObject)DGDetail(formid)["list1"][0];
            string no = (string)row["Project_NO"];
            // A DG number is given at submit as SPA-PRO-West, today's date as yyyyMMdd and four
            // digits.
            Assert.Matches("^SPA-PRO-West-" + DateTime.Now.ToString("yyyyMMdd") + @"-\d{4}$", no);
            Assert.Equal(Office, (string)row["Main_Office_ID"]);
            // Like registration, the DG submit queues a NewRequest row and a to-do mail.
            Assert.Equal("DGRegistry-Begin", Sql("SPR", "select taskid from TASKSEND_TEMP where formid = @p0 and type = 'NewRequest'", formid.ToString()).Rows[0][0]);
            Assert.StartsWith("DG项目注册平台待办任务提醒", (string)Sql("SPR", "select Mail_Subject from COM_EmailNotice where FORMID = @p0", formid.ToString()).Rows[0][0]);

            string task = Task("DGRegistry", "办事处审批人");
            Assert.Contains(server.Post("DGRegistry/Post_SearchMyAssignment", DGSearch(name))["data"]["data"], t => (string)t["TASKID"] == task);
            row["TaskID"] = task; row["StepName"] = "办事处审批人"; row["ActionType"] = "1"; row["Comments"] = "ok";
            // The approval reuses the submitted body with its projectInfo replaced by the row read
            // back plus the task fields.
            var approval = (JObject)body.DeepClone();
            approval["projectInfo"] = row;
            Assert.Equal("Message27", Msg(server.Post("DGRegistry/Post_ApprovalProject", approval)));
            Assert.Equal(1, Sql("SPR", "select count(1) from TASKSEND_TEMP where formid = @p0 and type = 'Approval' and taskid = @p1", formid.ToString(), task).Rows[0][0]);

            Assert.Equal(no, (string)server.Post("DGRegistry/Post_SearchView", DGSearch(name))["data"]["table"].Single()["Project_NO"]);
            var all = server.Post("DGRegistry/Post_SearchAllView", DGSearch(name, "11"))["data"];
            Assert.Equal((1, no), ((int)all["page"]["totalnum"], (string)all["data"][0]["Project_NO"]));
            // The export is read at several sheet indexes.
            var export = Send("DGRegistry/Post_ProjectExcelOutput", DGSearch(name));
            Assert.Equal(name, (string)Sheet(export).Rows[0]["项目名称(中文)"]);
            // Sheets 1 to 3 hold 2, 1 and 2 rows, and sheet 3 holds the contractor names.
            Assert.Equal(new[] { 2, 1, 2 }, new[] { 1, 2, 3 }.Select(i => Sheet(export, i).Rows.Count));
            Assert.Contains("成套厂甲", Sheet(export, 3).Rows.Cast<DataRow>().Select(r => (string)r["成套厂名称(中文)"]));

            // Changed once it has its number, and again in its lines once approved (Status 2).
            body["projectInfo"]["Project_NO"] = no; body["projectInfo"]["Bidding_Date"] = "2031-03-01"; body["projectInfo"]["Project_Status"] = "0002"; body["projectInfo"]["Status"] = 2;
            // The first change sets the number, moves the status from 0001 to 0002 and changes the
            // bidding date.
            Assert.Equal("SaveSuccess", Msg(server.Post("DGRegistry/Post_SaveProject", body)));
            // Product lines change: 7SJ686 goes from 3 to 4, SICAM P1 is dropped and SICAM P2 is
            // added, which the product log shows as three entries.
            body["PGdtInfo"] = JArray.FromObject(new[] { new { PG2 = "7SJ686", Qty = 4 }, new { PG2 = "SICAM P2", Qty = 1 } });
            Assert.Equal("SaveSuccess", Msg(server.Post("DGRegistry/Post_SaveProject", body)));
            // The status change is logged by name, Tracking to Bidding, under admin's Chinese
            // name.
            var status = server.Post("DGRegistry/Post_ChangeLogdata", new { PageParam = Page(), ItemParam = new { Project_NO = no, Modify_Element = "Project_Status", Modify_Date_Start = "", Modify_Date_End = "" } })["data"]["data"].Single();
            Assert.Equal(("Tracking", "Bidding", "管理员"), ((string)status["Original_Data"], (string)status["New_Data"], (string)status["User_Name_CN"]));
            // An empty element filter exports every field change, two rows here.
            Assert.Equal(2, Sheet(Send("DGRegistry/Post_ChangeLogExcelOutput", new { Project_NO = no, Modify_Element = "" })).Rows.Count);
            var products = server.Post("DGRegistry/Post_ProductChangeLogdata", new { PageParam = Page(), ItemParam = new { Project_NO = no } })["data"];
            Assert.Equal(3, (int)products["pageParam"]["totalnum"]);
            Assert.Contains(products["pageinof"], p => (string)p["New_Product"] == "7SJ686" && (int)p["Original_Qty"] == 3 && (int)p["New_Qty"] == 4);
            // A dropped product has a null New_Product.
            Assert.Contains(products["pageinof"], p => (string)p["Original_Product"] == "SICAM P1" && p["New_Product"].Type == JTokenType.Null);

            Assert.Equal(new[] { "办事处审批人", "区域业务拓展经理" }, server.Get("ProcessInfo/Get_DGWorkFlow?formid=" + formid)["data"]["data"]["data"].Select(n => (string)n["Node_Name"]));
            // StepName is 'DG' plus this project's number, so the history assertion can pick out
            // this row among others that also use incident 0.
            Sql("SPR", "insert into WF_Approval_His (FormID, ProcessName, StepName, Incident, Approve_Date, Action, ApproveAccount) values (@p0, 'DGRegistry', 'DG' + @p1, 0, GETDATE(), 'Approve', 'admin')", formid, no);
            Assert.Contains(server.Get("ProcessInfo/Get_DGApprovalHistory?processName=DGRegistry&incident=0")["data"]["data"]["data"], h => (string)h["StepName"] == "DG" + no);
            // Deleting reports one row removed, and list1 is empty afterwards.
            Assert.Equal(1, (int)server.Get("DGRegistry/Get_DGProject_Delete?Formid=" + formid)["data"]["i"]);
            Assert.Empty(DGDetail(formid)["list1"]);
        }

        [Fact]
        public void DG_form_lookups_give_product_groups_countries_and_offices()
        {
            Assert.Contains(server.Get("DGRegistry/Get_PG0")["data"]["PG0"], p => (string)p["PG0"] == "DG");
            var pg0 = server.Get("DGRegistry/Get_PG0LevelChild?pg0=DG")["data"];
            // Counts depend on the seeded product tree: DG has 2 PG1 and 7 PG2 entries, and
            // Metering has three PG2 entries.
            Assert.Equal((2, 7), (pg0["PG1"].Count(), pg0["PG2"].Count()));
            Assert.Equal(new[] { "SICAM P1", "SICAM P2", "SICAM P3" }, server.Get("DGRegistry/Get_PG1LevelChild?pg1=Metering")["data"]["PG2"].Select(p => (string)p["PG2"]));
            // The search for "国" returns two countries, and an empty name with recordNo 1 gives a
            // single row.
            Assert.Equal(new[] { "中国", "德国" }, server.Post("DGRegistry/Post_NationList", new { Name = "国", recordNo = 0 })["data"]["allData"].Select(c => (string)c["cy_name"]));
            Assert.Single(server.Post("DGRegistry/Post_NationList", new { Name = "", recordNo = 1 })["data"]["allData"]);
            Assert.True(server.Get("DGRegistry/Get_NationList")["data"]["allData"].Count() >= 4);
            Assert.Contains(server.Get("DGRegistry/Get_UserOfferRegion?login_id=admin")["data"]["kkmcdata"], r => (string)r["Region_Name"] == "North");
            // An empty login is refused with PARAM_ERROR.
            Assert.Equal("PARAM_ERROR", Msg(server.Get("DGRegistry/Get_UserOfferRegion?login_id=")));
        }

        [Fact]
        public void Distributor_bids_are_its_own_by_quantities_or_a_bidding_date_within_60_days()
        {
            string role = Unique("Distributor ");
            // A uniquely named role marked distributor is created, then its id is looked up by
            // that name.
            server.Post("User/Post_RoleSave", new { RoleInfo = new { Role_Name = role, Role_Mark = "distributor", Org1 = "0001", Org2 = "00010001", Is_Valid = true }, RoleMenus = new object[0], RoleUsers = new object[0] });
            string id = (string)server.Post("User/Post_GetBuRoleList", new { })["data"]["list"].Single(r => (string)r["Role_Name"] == role)["Role_ID"];
            string login = Unique("dis");
            // A user holding only that role acts as the distributor.
            server.Post("User/Post_UserSave", new { UserInfo = new { Login_ID = login, User_Type = "1", Is_Valid = true }, UserRalate = new[] { new { Role_ID = id } }, UserVbezs = new object[0] });
            // Posts the lines as a JSON array, with a bidding date the given number of days from
            // today. The login header is sent only with the distributor role, and the body is a
            // bare boolean.
            bool IsSelf(string roleId, int days, params object[] lines) =>
                (bool)JToken.Parse(Send("DGRegistry/IsSelf?Bidding_Date=" + DateTime.Today.AddDays(days).ToString("yyyy-MM-dd"), lines, roleId, roleId == id ? login : null).Content.ReadAsStringAsync().Result);
            // With a bidding date a year away, 7SJ58 up to 15 and SICAM P3 up to 100 count, but
            // one more of either, an unlisted product or no lines do not.
            Assert.True(IsSelf(id, 365, new { PG2 = "7SJ58", Qty = 15 }, new { PG2 = "SICAM P3", Qty = 100 }));
            Assert.False(IsSelf(id, 365, new { PG2 = "7SJ58", Qty = 16 }));
            Assert.False(IsSelf(id, 365, new { PG2 = "SICAM P3", Qty = 101 }));
            Assert.False(IsSelf(id, 365, new { PG2 = "7SJ58", Qty = 1 }, new { PG2 = "OTHER", Qty = 1 }));
            Assert.False(IsSelf(id, 365));
            // A bidding date 60 days away counts whatever the products are, and 61 days does not.
            Assert.True(IsSelf(id, 60, new { PG2 = "OTHER", Qty = 1 }));
            Assert.False(IsSelf(id, 61, new { PG2 = "OTHER", Qty = 1 }));
            // Role "1" is not the distributor, so even a small 7SJ58 line is false.
            Assert.False(IsSelf("1", 0, new { PG2 = "7SJ58", Qty = 1 }));
        }

        [Fact]
        public void DG_save_and_submit_check_city_office_and_names()
        {
            string name = Unique("DG校验");
            Assert.Equal("SaveSuccess", Msg(server.Post("DGRegistry/Post_SaveProject", DG(Guid.NewGuid(), name))));
            // Each call uses a fresh FORMID, so these are new projects whose Chinese name already
            // exists; save and submit refuse it with different codes.
            Assert.Equal("Project_NameExist", Msg(server.Post("DGRegistry/Post_SaveProject", DG(Guid.NewGuid(), name))));
            Assert.Equal("DGXMZWMCCXZBCZ", Msg(server.Post("DGRegistry/Post_SubmitProject", DG(Guid.NewGuid(), name))));
            var en = DG(Guid.NewGuid(), Unique("DG其他"));
            // A new Chinese name with the first project's English name is refused by the
            // English-name check.
            en["projectInfo"]["Project_Name_EN"] = name + " EN";
            Assert.Equal("Project_EnNameExist", Msg(server.Post("DGRegistry/Post_SaveProject", en)));
            Assert.Equal("DGXMYWMCCXZBCZ", Msg(server.Post("DGRegistry/Post_SubmitProject", en)));

            // Without a city, and also without a contractor city since the EP line uses the same
            // empty value, the submit is refused.
            var noCity = DG(Guid.NewGuid(), Unique("DG"), "");
            Assert.Equal("SCZDQYSJ", Msg(server.Post("DGRegistry/Post_SubmitProject", noCity)));
            // City 0000 has no office mapping and is refused with its own code.
            Assert.Equal("OFFICEORORGJSDBG", Msg(server.Post("DGRegistry/Post_SubmitProject", DG(Guid.NewGuid(), Unique("DG"), "0000"))));
            // Without a project city the first contractor's city is used.
            noCity["EPdtInfo"][0]["City_Code"] = DGCity;
            Assert.Equal("ADDSUCCESS", Msg(server.Post("DGRegistry/Post_SubmitProject", noCity)));
            // A missing Formid is refused, and a Formid that is not a GUID is answered with
            // Exception.
            Assert.Equal("未取到有效请求参数", Msg(server.Get("DGRegistry/Get_ProjectDetail")));
            Assert.Equal("Exception", Msg(server.Get("DGRegistry/Get_DGProject_Delete?Formid=x")));
        }

        [Fact]
        public void Rejected_DG_project_goes_back_to_handling_and_mails_its_applicant()
        {
            var formid = Guid.NewGuid();
            var body = DG(formid, Unique("DG拒绝"));
            server.Post("DGRegistry/Post_SubmitProject", body);
            var row = (JObject)DGDetail(formid)["list1"][0];
            // The read-back row is set to Status 0 and given a rejecting action and a task.
            row["Status"] = 0; row["TaskID"] = Task("DGRegistry", "办事处审批人"); row["StepName"] = "办事处审批人"; row["ActionType"] = "2"; row["Comments"] = "no";
            body["projectInfo"] = row;
            Assert.Equal("Message29", Msg(server.Post("DGRegistry/Post_ApprovalProject", body)));
            // After rejection the DG project is back at Status 1.
            Assert.Equal(1, (int)DGDetail(formid)["list1"][0]["Status"]);
            var mail = Sql("SPR", "select RemindUserCode, Mail_Subject from COM_EmailNotice where FORMID = @p0 and Mail_Subject like '%拒绝%'", formid.ToString()).Rows[0];
            // The rejection mail goes to a list of users that starts with admin.
            Assert.StartsWith("admin,", (string)mail[0]);
        }
    }
}
