/*
 * Drives the offer and forecast endpoints end to end through the shared server fixture. xUnit
 * builds a new class instance for each fact, so the suffix u keeps every fact's codes, customers
 * and product groups apart from other facts' rows. Private helpers create the master data, mail
 * templates and approval definitions a fact needs, and wrap posting, listing, downloading and
 * re-parsing answers. Each fact runs its steps in order and relies on state the earlier steps
 * left: a draft saved before it is submitted, task rows inserted before the lists or an approval
 * look for them, and mail templates registered before the action that queues their mail.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Offers and forecasts. Master data, the mail template and the approval definition are
    // made through their screens' endpoints; the workflow engine is not rebuilt, so the rows it writes
    // (UltimusDB.dbo.Tasks, WF_Approval_His, an offer's approval and its Proc_Offer_Win row) and the rows
    // synced from outside systems (OEMs, customers' branch codes) are written into the database here, and
    // the rows the program queues for it (TASKSEND_TEMP, COM_EmailNotice), which no endpoint lists, are read from it.
    [Collection("Server")]
    public class JobsOfferTests
    {
        readonly ServerFixture server;
        /// <summary>
        /// Eight hex characters of a fresh GUID, appended to every code, customer and product group
        /// a fact creates so its rows can be told apart from those of other facts and earlier runs.
        /// </summary>
        readonly string u = Guid.NewGuid().ToString("N").Substring(0, 8);
        public JobsOfferTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// Paging block the list endpoints take: always page 1, ten rows unless size is given, with
        /// sortItem and sortType sent as empty strings by default.
        /// </summary>
        static JObject Page(string sortItem = "", string sortType = "", int size = 10) => JObject.FromObject(new { pageNum = 1, pageSize = size, sortItem, sortType });

        JArray List(string action, object item, JObject page = null)
        {
            // The page and the filter go under the PageParam and ItemParam keys the search actions
            // bind.
            var data = server.Post("Offer/" + action, new { PageParam = page ?? Page(), ItemParam = item })["data"];
            // Some lists answer their rows under data.data and others under data.oldData, as the
            // paged Post_SearchView answer in the search fact does, so whichever key is present is
            // taken; the cast fails if neither is.
            return (JArray)(data["data"] ?? data["oldData"]);
        }

        static DataTable Db(string db, string sql, params object[] args) => ServerFixture.Sql(db, sql, args);

        /// <summary>
        /// Header of the line-upload sheet; each data row passed to ServerFixture.Xlsx below it is
        /// comma separated in this column order, so the ninth value is Qty and the last is Net.
        /// </summary>
        const string Head = "MLFB,Description,PG0,PG1,PG2,PG3,Catalog,List price,Qty,Std,Special,Net";


        /// <summary>The answer of an upload: the JSON string the action returns, parsed.</summary>
        static JObject Json(HttpResponseMessage response) => JObject.Parse((string)JToken.Parse(response.Content.ReadAsStringAsync().Result));

        /// <summary>The first sheet of a downloaded .xlsx, as text rows.</summary>
        string[][] Download(HttpResponseMessage response)
        {
            // The body is the failure message, so a server error shows its own text rather than a
            // workbook parse error further on.
            Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            // Reads the whole body into memory and opens it with NPOI as an .xlsx workbook; only
            // sheet 0 is examined.
            var sheet = new XSSFWorkbook(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)).GetSheetAt(0);
            // DataFormatter renders each cell as the text a spreadsheet would display, so numbers
            // arrive as strings such as "350" and are parsed back where sums are checked.
            var f = new DataFormatter();
            // LastRowNum is the zero-based index of the last row, hence the +1; LastCellNum is
            // already one past the last cell, so each row yields that many strings, with blank
            // cells formatted as empty text.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                .Select(row => Enumerable.Range(0, row.LastCellNum).Select(c => f.FormatCellValue(row.GetCell(c))).ToArray()).ToArray();
        }

        /// <summary>A GET (no body) or POST as login in role.</summary>
        HttpResponseMessage Send(string url, object body, string login = "admin", int role = 1)
        {
            // Built by hand so that extra headers can be set: a null body means GET, anything else
            // is serialised to UTF-8 JSON and POSTed.
            var r = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json") };
            // Every call authenticates with the fixture's ticket under the Basic scheme; who acts
            // is told by the headers below.
            r.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", server.Ticket);
            // The role goes on every call; the invitation fact shows that it, not the body's
            // roleName, decides which columns the lines export returns.
            r.Headers.Add("CurrentRoleID", role.ToString());
            if (login != "admin") r.Headers.Add("CurrentLoginID", login);   // acting as that login
            // Blocks on the send and returns the raw response, so callers can either download a
            // workbook or parse the body themselves.
            return server.Client.SendAsync(r).Result;
        }

        /// <summary>Two products of product group pg0 in the master data: list prices 100 and 200.</summary>
        string[] Products(string pg0)
        {
            // Product codes 1TA+u and 2TA+u; Lines builds the offer lines in the same order, so
            // index i links each product to its line.
            var m = new[] { "1TA" + u, "2TA" + u };
            // Each save sets List_Price to 100*(i+1), giving 100 and 200, a standard discount of
            // 10, PG1 pg0+"1" and PG2 pg0+"12", the group the reference and COC checks read back;
            // both saves must answer Save_Success.
            for (int i = 0; i < 2; i++)
                Assert.Equal("Save_Success", (string)server.Post("BaseMLFB/Post_BaseMLFBSave", new
                {
                    BaseMLFBInfo = new { Mlfb_Sort_Option = m[i], Description = "breaker " + m[i], List_Price = 100 * (i + 1), List_Price_Currency = "CNY", GA_Price = 40, GA_Currency = "EUR", Country = "Local", Sales_Org = "CN01" },
                    BaseMLFBMDInfo = new { PG0 = pg0, PG1 = pg0 + "1", PG2 = pg0 + "12", Standard_Discount_Off = 10, Is_Valid = true }
                })["mate"]["message"]);
            return m;
        }

        /// <summary>An offer approval definition for the customer and product group: BDM (admin), then SM.</summary>
        void Definition(string pg0, string customer, string bdm = "admin", string sm = null)
        {
            // Each node travels as a JSON string inside the body, with one user named by Login_ID.
            Func<string, string, string> node = (n, user) => JsonConvert.SerializeObject(new { Node_Name = n, Users = new[] { new { Login_ID = user } } });
            // Covers every PG1 and PG2 under pg0 for a single sold-to customer and the
            // 0001/00010001 organisation the offers carry; the BDM defaults to admin and the SM to
            // sm+u, the logins the queued request and the header are later checked for.
            Assert.Equal("batchinsert_msg_12", (string)server.Post("WorkFlow/Post_Save_WorkFlow", new
            {
                WF_Definition_Name = "Offer " + pg0, WF_Type = "2", WF_Category = "0001", Org1 = "0001", Org2 = "00010001", Is_valid = true,
                Sold_To = customer, PG0 = pg0, PG1 = "All", PG2 = "All", Node20 = "0", Node1 = node("BDM", bdm), Node2 = node("SM", sm ?? "sm" + u)
            })["mate"]["message"]);
        }

        /// <summary>
        /// Registers the template of one mail sub category under category 0002; the content is the
        /// subject followed by the [Offer_No] placeholder, so a queued body reads "Please approve "
        /// plus the offer number. The answer is not checked.
        /// </summary>
        void Mail(string sub, string subject) => server.Post("BaseMail/Post_BaseMailSave", new { Mail_Category = "0002", Mail_Sub_Category = sub, Mail_Subject = subject, Mail_Content = subject + " [Offer_No]", Is_Enable = true });

        /// <summary>
        /// A draft header, Status 0 and Round 1, for a customer and project; org1 and org2 match
        /// the definition's organisation, and the non-empty Branch_Violation_Reason lets the branch
        /// check pass, as the refusal fact shows by clearing it. FORMID is the key every later call
        /// uses.
        /// </summary>
        static JObject Offer(string formid, string customer, string project) => JObject.FromObject(new
        {
            FORMID = formid, Round = 1, Status = 0, Category = "0002", Application = "0001", Project_Id = project, Project_Name = "Tower " + project, Customer_No = customer, Sold_To_Name_CN = "Buyer " + customer,
            Sales_BA_Name = 1, Gross_Margin = 30, Total_Price = 1000, Branch_Violation_Reason = "new customer", org1 = "0001", org2 = "00010001", Is_Special = ""
        });

        /// <summary>
        /// One line per product, in order: Sort_No i+1, initial and approved quantity 2+i and net
        /// price 70*(i+1), so two products give 2 at 70 and 3 at 140, against list prices 100 and
        /// 200.
        /// </summary>
        static JArray Lines(string[] m, string pg0) => JArray.FromObject(m.Select((x, i) => new
        {
            Mlfb = x, Description = "part " + x, PG0 = pg0, PG1 = pg0 + "1", PG2 = pg0 + "12", Sort_No = i + 1, Initial_Qty = 2 + i, Approval_Qty = 2 + i, List_Price = 100 * (i + 1), Net_Price = 70 * (i + 1)
        }));

        /// <summary>
        /// dt_first holds the header row, empty once the offer is deleted, and dt_second holds the
        /// lines.
        /// </summary>
        JToken Detail(string formid) => server.Get("Offer/Get_GetOfferDetils?view_only=false&Formid=" + formid)["data"]["dt"];

        /// <summary>The BDM step's action (1 approve, 2 revoke) on the offer as the screen sends it: the offer read back with the task.</summary>
        string Approve(string formid, string taskId, string action)
        {
            // The offer is read back first so that the approval carries the server's current
            // header, with its Offer_NO and Status, not the test's draft.
            var dt = Detail(formid);
            var info = (JObject)dt["dt_first"][0];
            // Only these four fields are added; the step is always BDM, whatever label the named
            // task has.
            info["TaskID"] = taskId; info["StepName"] = "BDM"; info["ActionType"] = action; info["Comments"] = "seen";
            // Only the message text is returned; callers check the queued request in
            // TASKSEND_TEMP.
            return (string)server.Post("Offer/Post_ApprovalOffer", new { offerInfo = info, dtInfo = dt["dt_second"] })["mate"]["message"];
        }

        // Without the engine an offer keeps Incident 0, the number its tasks are then filed under.
        static void Task(string id, string step, int status) => Db("UltimusDB",
            "INSERT INTO Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS, STARTTIME) VALUES (@p0, 'Offer', 0, @p1, 'ULTIMUS/admin', @p2, GETDATE())", id, step, status);

        /// <summary>
        /// The full life of one offer, each step relying on the state the one before it left.
        /// </summary>
        [Fact]
        public void Offer_job_saves_prices_uploads_submits_approves_records_the_win_lists_exports_comments_closes_and_deletes()
        {
            // pg0 and customer tie this offer to its own products and definition; formid is the
            // fresh GUID the server keys the offer by.
            string pg0 = "Q" + u, customer = "C" + u, formid = Guid.NewGuid().ToString();
            var m = Products(pg0);
            Mail("00020001", "Please approve");
            // The submit mail template and the definition must exist before the submit below,
            // which looks both up.
            Definition(pg0, customer);

            // Save with two lines and read it back.
            var offer = Offer(formid, customer, "PRJ" + u);
            var lines = Lines(m, pg0);
            // Saving a draft makes the server assign the Offer_NO that the detail read returns.
            Assert.Equal("msg12", (string)server.Post("Offer/Post_SaveOffer", new { offerInfo = offer, dtInfo = lines })["mate"]["message"]);
            var dt = Detail(formid);
            string no = (string)dt["dt_first"][0]["Offer_NO"];
            // Offer numbers start with OFFER and end in today's date as yyyyMMdd followed by four
            // digits.
            Assert.Matches("^OFFER.*" + DateTime.Now.ToString("yyyyMMdd") + @"\d{4}$", no);
            // Lines come back in saved order, with Initial_Qty and Net_Price as saved: 2 at 70 and
            // 3 at 140.
            Assert.Equal(new[] { m[0] + ":2:70", m[1] + ":3:140" }, dt["dt_second"].Select(x => x["Mlfb"] + ":" + x["Initial_Qty"] + ":" + x["Net_Price"]));
            Assert.Equal("Tower PRJ" + u, (string)dt["dt_first"][0]["Project_Name"]);
            // Only the date part is compared, since the server stamps the time as well.
            Assert.Equal(DateTime.Today, ((DateTime)dt["dt_first"][0]["Created_Date"]).Date);

            // Price its products; an unknown one is left out.
            var prices = server.Post("Offer/Post_MLFBPrice", new { mlfbs = new[] { m[0], m[1], "NONE" + u } })["data"]["data"];
            // Only products found in the master data come back, with their list prices 100 and
            // 200; the unknown code is left out instead of coming back with an empty price.
            Assert.Equal(new[] { m[0] + ":100", m[1] + ":200" }, prices.Select(x => x["MLFB_Sort_Option"] + ":" + x["List_Price"]));
            var one = server.Get("Offer/Get_MLFB_Info?Mlfb_Sort_Option=" + m[1])["data"]["dt"]["dt"][0];
            // The single-product lookup answers under dt.dt, with Standard "1" and the product's
            // PG2.
            Assert.Equal(new object[] { 200m, "1", pg0 + "12" }, new object[] { (decimal)one["List_Price"], (string)one["Standard"], (string)one["PG2"] });

            // Lines from .xlsx: a known product comes with the offer's approved quantity, an unknown one as typed.
            var up = server.Upload("Offer/Post_Upload_MLFB_Data?formid=" + formid, "lines.xlsx", ServerFixture.Xlsx(Head,
                m[1] + ",x,,,,,c,1,4,10,20,70", "NEW" + u + ",new one,X,X1,X12,,c,50,3,0,5,47"));
            // The upload answers a JSON string, so it goes through Json.
            var upRows = Json(up)["data"]["dt"];
            // m[1] is in the master data: Standard 1, the offer line's approved quantity 3 instead
            // of the typed 4, and its list price 200 instead of the typed 1. The new code is not:
            // Standard 0, quantity 0 and the typed list price 50. The cast to int drops the
            // decimal scale before comparing.
            Assert.Equal(new[] { m[1] + ":1:3:200", "NEW" + u + ":0:0:50" }, upRows.Select(x => x["MLFB_Sort_Option"] + ":" + x["Standard"] + ":" + x["Offer_Qty"] + ":" + (int)(decimal)x["List_Price"]));

            // Submit: approval definition found, workflow request and mail queued, approvers set on the offer.
            offer["Offer_NO"] = no;
            // The header is posted again carrying the server-assigned Offer_NO, so it names the
            // saved draft.
            Assert.Equal("Submitsuccessfully", (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = offer, dtInfo = lines })["mate"]["message"]);
            // Nothing lists the engine queue, so it is read from the table; Rows[0] requires that
            // the submit queued a row for this form.
            var request = Db("SPR", "select type, taskid, stepname, varstr from TASKSEND_TEMP where formid = @p0", formid).Rows[0];
            // The queued string names BDM as the next step and each node's user, A_BDM admin and
            // A_SM sm+u, as set by Definition.
            Assert.Equal(new object[] { "NewRequest", "Offer-Begin", "Sales", "RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|BDM$A_BDM|admin$A_SM|sm" + u }, request.ItemArray);
            // The queued mail carries the template body with [Offer_No] replaced by the number
            // read above.
            Assert.Equal("Please approve " + no, Db("SPR", "select Mail_Body from COM_EmailNotice where FORMID = @p0 and Message = N'提交申请'", formid).Rows[0][0]);
            var head = Detail(formid)["dt_first"][0];
            // After the submit the header has Status 1, and the definition's BDM and SM logins are
            // copied onto it.
            Assert.Equal("1|admin|sm" + u, head["Status"] + "|" + head["BDM"] + "|" + head["SM"]);
            var his = server.Get("Offer/Get_GetOfferDetilsHis?Formid=" + formid)["data"]["data"];
            // The history view answers the header under dt_offer and both lines under dt_offerDT.
            Assert.Equal(no + ":2", his["dt_offer"][0]["Offer_NO"] + ":" + his["dt_offerDT"].Count());
            var other = Offer(Guid.NewGuid().ToString(), customer, "PRJ" + u);
            // A second form for the same customer and project is refused on submit, yet it is
            // saved as a draft further on, so the check holds for submitting only.
            Assert.Equal("OfferExist", (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = other, dtInfo = lines })["mate"]["message"]);

            // The engine's tasks: the start step done, the BDM step open for admin.
            Task("S" + formid, "Sales", 3);
            // Status 3 marks a finished task and 1 an open one; task ids are built from formid so
            // the approval below can name its task.
            Task("B" + formid, "BDM", 1);
            // Filtering on the offer number and a submit date from today makes each list below
            // hold just this offer.
            var item = new { Offer_No = no, Submit_Date_Start = DateTime.Today.ToString("yyyy-MM-dd") };
            // Single requires one row: the open BDM task is listed and the finished Sales task is
            // not.
            Assert.Equal("BDM", (string)List("Post_SearchMyAssignment", item).Single()["STEPLABEL"]);
            Assert.Equal(no, (string)List("Post_MyWorkflow", item).Single()["Offer_NO"]);
            // All three views show the submitted offer; the search fact shows that All view and
            // history leave drafts out.
            foreach (var list in new[] { "Post_SearchView", "Post_AllView", "Post_SearchView_His" })
                Assert.Equal("Submitted(提交流程)", (string)List(list, item).Single()["OfferStatus"]);

            // Approve as the BDM: the request for the next step is queued.
            Assert.Equal("处理成功", Approve(formid, "B" + formid, "1"));
            var approval = Db("SPR", "select taskid, varstr from TASKSEND_TEMP where formid = @p0 and type = 'Approval'", formid).Rows[0];
            Assert.Equal("B" + formid, approval[0]);
            // The queued string now names SM as the next step.
            Assert.StartsWith("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|SM$", (string)approval[1]);

            // Reference prices of a new offer for the same products count only approved offers: none until the engine
            // ends the flow (here 100 days ago), approving the offer and opening its win row for the sales and the CoC.
            Assert.Equal("msg12", (string)server.Post("Offer/Post_SaveOffer", new { offerInfo = other, dtInfo = lines })["mate"]["message"]);
            // Reference rows for the new form, counted from a start date far in the past; Single
            // expects one row, for the shared PG2.
            Func<JToken> reference = () => server.Get($"Offer/GetOfferReference?formid={other["FORMID"]}&start_date=2000-01-01&type=")["data"]["data"].Single();
            // Zero while the first offer is only submitted.
            Assert.Equal(0, (int)reference()["Offer_Count"]);
            // Marks the first offer approved, Status 2, with a process end 100 days back, as the
            // engine does when the flow finishes.
            Db("SPR", "update Proc_Offer set Status = 2, Process_End_Date = DATEADD(dd, -100, GETDATE()) where FORMID = @p0", formid);
            // The win row names admin as sales and VBEZ1 and coc+u as CoC; the win mail later goes
            // to that CoC.
            Db("SPR", "insert into Proc_Offer_Win (Formid, Sales_Login_ID, CoC, VBEZ1) values (@p0, 'admin', @p1, 'admin')", formid, "coc" + u);
            var refer = reference();
            // Now exactly one approved offer counts for PG2 pg0+"12", so it is both the first and
            // the last one.
            Assert.Equal(pg0 + "12:1:" + no + ":" + no, refer["pg2"] + ":" + refer["Offer_Count"] + ":" + refer["first_agrade"] + ":" + refer["last_agrade"]);
            // The same reference as a workbook, fetched raw so that its bytes can be read.
            var referx = Download(server.Raw(HttpMethod.Get, $"Offer/GetOfferReferenceExport?formid={other["FORMID"]}&start_date=2000-01-01&type="));
            Assert.Equal(new[] { "pg2", "offer_no" }, referx[0].Take(2));
            // One row per product of the approved offer, with the product in column 6 and the
            // offer number in column 1; sorting keeps the check independent of row order.
            Assert.Equal(new[] { m[0] + ":" + no, m[1] + ":" + no }, referx.Skip(1).Select(r => r[6] + ":" + r[1]).OrderBy(x => x));

            // Win or loss: the approved offer is overdue until a win is recorded, which tells the CoC; then the sales split.
            Assert.Equal("保存成功", (string)server.Post("BaseSysParameter/Post_BaseSysParameterSave", new { Para_Name = "Offer_Win_Period", Para_Value = "30" })["mate"]["message"]);
            // With a 30-day win period and the flow ended 100 days ago, the approved offer is
            // listed as awaiting its result.
            Assert.Equal("Approved(审批通过)", (string)List("Post_SalesWinLossList", item).Single()["OfferStatus"]);
            // The won template must exist before the save that queues the CoC mail.
            Mail("00020009", "Won");
            // The booking detail is read and posted back whole, so the save keeps every field the
            // test leaves unchanged.
            var win = (JObject)server.Get("Offer/Get_FigureBookingDetail?formid=" + formid)["data"]["data"];
            Assert.Equal("coc" + u, (string)win["CoC"]);
            // The WinLoss type goes with the result fields; the split save below sends no Type at
            // all.
            win["Type"] = "WinLoss"; win["Win_Status"] = "Win"; win["WinLossUpdatedOn"] = "2024-05-06";
            Assert.Equal("Tip__success", (string)server.Post("Offer/Post_FigureBookingSave", win)["mate"]["message"]);
            // The win mail goes to the win row's CoC with the template body filled in.
            Assert.Equal("Won " + no, Db("SPR", "select Mail_Body from COM_EmailNotice where FORMID = @p0 and RemindUserCode = @p1", formid, "coc" + u).Rows[0][0]);
            // Recording the win takes the offer off the win/loss list.
            Assert.Empty(List("Post_SalesWinLossList", item));
            // A separate save of only the sales split: 60 for admin and 40 for sm+u, together 100.
            var split = new { Formid = formid, VBEZ1 = "admin", VBEZ1_Ratio = 60, VBEZ2 = "sm" + u, VBEZ2_Ratio = 40 };
            Assert.Equal("Tip__success", (string)server.Post("Offer/Post_FigureBookingSave", split)["mate"]["message"]);
            win = (JObject)server.Get("Offer/Get_FigureBookingDetail?formid=" + formid)["data"]["data"];
            // The split save keeps the recorded result: Win, the two sales with 60 and 40, an
            // empty VBEZ3 (a null joins as empty text, hence the double colon) and the result date
            // saved above.
            Assert.Equal("Win:admin:60:sm" + u + ":40::2024-05-06", string.Join(":", new[] { "Win_Status", "VBEZ1", "VBEZ1_Ratio", "VBEZ2", "VBEZ2_Ratio", "VBEZ3" }.Select(k => (string)win[k])) + ":" + ((DateTime)win["WinLossUpdatedOn"]).ToString("yyyy-MM-dd"));

            // Exports: the offers list and the offer's lines.
            var all = Download(Send("Offer/Post_OfferExcelOutput", new { ItemParam = item }));
            // Header text is lowercased so the check does not depend on its case.
            Assert.Equal("offer_no", all[0][3].ToLower());
            Assert.Equal(new[] { no }, all.Skip(1).Select(r => r[3]));
            // The lines export for the Sales role, whose first two headers are the line number and
            // the product model.
            var dtx = Download(Send("Offer/Post_OfferDTOutput", new { formid, roleName = "Sales", Offer_NO = no }));
            Assert.Equal(new[] { "No.", "产品型号" }, dtx[0].Take(2));
            // Rows are numbered from 1 in line order, with product and description as saved.
            Assert.Equal(new[] { "1:" + m[0] + ":part " + m[0], "2:" + m[1] + ":part " + m[1] }, dtx.Skip(1).Select(r => r[0] + ":" + r[1] + ":" + r[2]));

            // Attachments of the offer number.
            server.Upload("FileOpt/Post_Upload_Attachment?formid=" + formid, "terms.txt", new byte[] { 65 });
            // Attachments are found by offer number, and the name comes back without its
            // extension.
            Assert.Equal("terms", (string)server.Post("Offer/Post_OfferAllAttachment", new { Offer_No = no })["data"]["data"].Single()["File_Name"]);

            // Comments: saved, answered and read back.
            Assert.Equal("Tip__success", (string)server.Post("Offer/Post_CommentsSave", new { Formid = formid, Remark = "check price " + u, SPR_Type = "Offer" })["mate"]["message"]);
            // Single shows one comment row for the form; the row is taken whole so that its own
            // fields go back with the answer.
            var comment = (JObject)server.Get($"Offer/Get_Comments?formid={formid}&processName=Offer")["data"]["data"].Single();
            comment["Content"] = "price ok " + u;
            // Saving the row read back answers the comment instead of adding one, as the next read
            // still finds a single row that keeps the first Remark.
            Assert.Equal("Tip__success", (string)server.Post("Offer/Post_CommentsSave", comment)["mate"]["message"]);
            comment = (JObject)server.Get($"Offer/Get_Comments?formid={formid}&processName=Offer")["data"]["data"].Single();
            Assert.Equal("check price " + u + ":price ok " + u, comment["Remark"] + ":" + comment["Content"]);

            // Close, then delete with its lines.
            server.Get("Offer/Get_OfferColse?formid=" + formid);
            // Closing changes the status the search view shows; the close call's own answer is not
            // checked.
            Assert.Equal("Close(关闭）", (string)List("Post_SearchView", item).Single()["OfferStatus"]);
            // The delete answers id 1 under data.
            Assert.Equal(1, (int)server.Get("Offer/Get_Offer_Delete?formid=" + formid)["data"]["id"]);
            dt = Detail(formid);
            // The header is gone, and the next check shows its lines went with it.
            Assert.Empty(dt["dt_first"]);
            Assert.Empty(dt["dt_second"]);
        }
            /// <summary>
            /// Forecast periods are kept per line of a saved, unsubmitted offer, read back as
            /// quantities or volumes and exported.
            /// </summary>
            [Fact]
        public void Forecast_job_saves_and_shows_quantities_and_volumes_per_line_and_exports_them()
        {
            string formid = Guid.NewGuid().ToString();
            var m = new[] { "1FC" + u, "2FC" + u };
            // The save's answer is not checked; the offer number is read back next.
            server.Post("Offer/Post_SaveOffer", new { offerInfo = Offer(formid, "C" + u, "F" + u), dtInfo = Lines(m, "F" + u) });
            string no = (string)Detail(formid)["dt_first"][0]["Offer_NO"];
            // A month of 10 or later gives the next calendar year, any earlier month the current
            // one.
            string fy = (DateTime.Now.Month >= 10 ? DateTime.Now.Year + 1 : DateTime.Now.Year).ToString();
            // One forecast row per product: P1 is 1 then 2, and P2 is 2 for both.
            var rows = m.Select((x, i) => new { FORMID = formid, Offer_NO = no, Fiscal_Year = fy, MLFB = x, P1 = i + 1, P2 = 2 });
            Assert.Equal("保存成功", (string)server.Post("Forecast/Post_SaveForecast", new { Forecast = rows })["mate"]["message"]);
            // Looked up by offer number with an empty formid.
            var qty = server.Get($"Forecast/Post_ShowQty?Offer_NO={no}&formid=")["data"]["data"];
            // Qty is each line's Initial_Qty, 2 and 3, beside the saved P1 and P2.
            Assert.Equal(new[] { m[0] + ":2:1:2", m[1] + ":3:2:2" }, qty.Select(x => x["MLFB"] + ":" + x["Qty"] + ":" + x["P1"] + ":" + x["P2"]));

            var first = (JObject)qty[0];
            // Only m[0]'s row is changed and saved back alone; m[1]'s row keeps its values.
            first["P1"] = 5;
            Assert.Equal("保存成功", (string)server.Post("Forecast/Post_SaveForecast", new { Forecast = new[] { first } })["mate"]["message"]);
            // Looked up by formid this time, with an empty offer number.
            var vol = server.Get($"Forecast/Post_ShowVol?Offer_NO=&formid={formid}")["data"]["data"];
            // Volumes are quantity times Net_Price: m[0] gives 2*70=140 and P1 5*70=350, m[1]
            // gives 3*140=420 and P1 2*140=280, while QtyP1 keeps the quantities 5 and 2.
            Assert.Equal(new[] { m[0] + ":140:5:350", m[1] + ":420:2:280" }, vol.Select(x => x["MLFB"] + ":" + (int)x["Qty"] + ":" + x["QtyP1"] + ":" + (int)x["P1"]));

            // Each export: a grand total row summing the offer's lines, then the lines.
            foreach (var kind in new[] { "Qty", "Vol" })
            {
                // Each export is a GET by formid, read raw as a workbook.
                var sheet = Download(server.Raw(HttpMethod.Get, $"Forecast/Get_Forecast{kind}ExcelOutput?Formid={formid}"));
                // The third column holds the offer's quantity or volume, depending on the kind.
                Assert.Equal(new[] { "Offer_NO", "MLFB", kind == "Qty" ? "Offer Qty" : "Offer Volume" }, sheet[0].Take(3));
                // Row 1 is the total row, labelled in column 1.
                Assert.Equal("Qty Grand Total", sheet[1][1]);
                // The offer's lines follow, picked out by the offer number in column 0.
                var lines = sheet.Skip(2).Where(r => r[0] == no).ToList();
                Assert.Equal(m, lines.Select(r => r[1]).Take(2));
                // The total equals the sum of the lines' column 2: 2+3=5 for Qty, 140+420=560 for
                // Vol.
                Assert.Equal(lines.Sum(r => decimal.Parse(r[2])), decimal.Parse(sheet[1][2]));
                // Column 4 of m[0]'s row holds its P1: the edited quantity 5, or its volume 350.
                Assert.Equal(kind == "Qty" ? "5" : "350", lines[0][4]);
            }
        }

        /// <summary>
        /// Submit checks, each triggered by one change to an otherwise passing header.
        /// </summary>
        [Fact]
        public void Submit_is_refused_without_customer_body_assignment_branch_reason_key_account_right_OEM_group_or_definition()
        {
            var lines = Lines(new[] { "1SR" + u }, "R" + u);
            // Posts a fresh offer with the given change and lines, defaulting to one line in
            // product group R+u, and returns the message.
            Func<Action<JObject>, JArray, string> submit = (change, dt) =>
            {
                var offer = Offer(Guid.NewGuid().ToString(), "C" + u, "PRJS" + u);
                change(offer);
                return (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = offer, dtInfo = dt ?? lines })["mate"]["message"];
            };
            // An empty customer number.
            Assert.Equal("CustomerNoIsNull", submit(o => o["Customer_No"] = "", null));
            // Sales_BA_Name 0.
            Assert.Equal("SalesBodyAssIsNull", submit(o => o["Sales_BA_Name"] = 0, null));
            // Lines mixing PG0 MVC with another group.
            Assert.Equal("OfferMVCnotMorePg", submit(o => { }, JArray.FromObject(new[] { new { Mlfb = "A", PG0 = "MVC" }, new { Mlfb = "B", PG0 = "CP" } })));
            Assert.Equal("OfferbranchisNotMoreStdBranchInfo", submit(o => o["Branch_Violation_Reason"] = "", null));
            // Category 0005 with a key account name created nowhere gives OfferInRight.
            Assert.Equal("OfferInRight", submit(o => { o["Category"] = "0005"; o["Key_Account_Name"] = "KA" + u; }, null));
            // Category 0001 with no branch reason and the other org2, 00010003, gives this message
            // rather than the general branch one.
            Assert.Equal("Offerbranchisno1", submit(o => { o["Category"] = "0001"; o["Branch_Violation_Reason"] = ""; o["org2"] = "00010003"; }, null));
            // Every other check passes, but no definition exists for this customer and product
            // group.
            Assert.Equal("CanTFindDefine", submit(o => { }, null));
        }

        [Fact]
        public void Save_and_uploads_refuse_bad_input_and_COC_lines_match_the_products()
        {
            // A key-account offer with a made-up key account name is refused on save.
            Assert.Equal("msg13", (string)server.Post("Offer/Post_SaveOffer", new { offerInfo = new { Category = "0005", Key_Account_Name = "KA" + u }, dtInfo = new object[0] })["mate"]["message"]);
            // A null header.
            Assert.Equal("msg18", (string)server.Post("Offer/Post_SaveOffer", new { offerInfo = (object)null, dtInfo = new object[0] })["mate"]["message"]);
            // A JSON body with no file.
            Assert.Equal("message_35", (string)server.Post("Offer/Post_Upload_MLFB_Data", new { })["mate"]["message"]);
            // The only row leaves the Qty column empty.
            Assert.Equal("message_36", (string)Json(server.Upload("Offer/Post_Upload_MLFB_Data", "l.xlsx", ServerFixture.Xlsx(Head, "1AB,d,CP,,,,,1,,10,20,70")))["mate"]["message"]);
            Assert.Equal("Tip__file", (string)server.Post("Offer/Post_Upload_MLFB_COC", new { })["mate"]["message"]);
            // A COC sheet whose row has an empty Qty.
            Assert.Equal("COC_000011", (string)Json(server.Upload("Offer/Post_Upload_MLFB_COC", "c.xlsx", ServerFixture.Xlsx("MLFB,Qty", "1AB,")))["mate"]["message"]);
            var m = Products("U" + u);
            // One unknown product refuses the whole sheet, even though the other is known.
            Assert.Equal("tip_mlfx_notMatch", (string)Json(server.Upload("Offer/Post_Upload_MLFB_COC", "c.xlsx", ServerFixture.Xlsx("MLFB,Qty", m[0] + ",1", "NONE" + u + ",2")))["mate"]["message"]);
            var coc = Json(server.Upload("Offer/Post_Upload_MLFB_COC", "c.xlsx", ServerFixture.Xlsx("MLFB,Qty", m[0] + ",1", m[1] + ",2")))["data"]["data"];
            // Each row gets its product's PG2, U+u+"12", from the master data alongside the typed
            // Qty.
            Assert.Equal(new[] { m[0] + ":1:U" + u + "12", m[1] + ":2:U" + u + "12" }, coc.Select(x => x["MLFB_Sort_Option"] + ":" + x["Qty"] + ":" + x["PG2"]));
        }

        [Fact]
        public void Lookups_need_their_key_and_find_OEMs_and_a_customers_ship_to_addresses_branch_codes_and_regional_BA()
        {
            // Without a code or name the OEM lookups refuse.
            Assert.Equal("msg18", (string)server.Get("Offer/Get_OEMInfo")["mate"]["message"]);
            Assert.Equal("msg18", (string)server.Post("Offer/Get_OEMList", new { OEMName = "", recordNo = 5 })["mate"]["message"]);
            // OEMs and their product groups as the sync leaves them: two of admin's in a branch of the screen's, one of another sales.
            server.Post("BaseBranch/Post_BaseBranchSave", new { Org1 = "0001", Org2 = "00010001", Level_1 = "O" + u, Level_4_Code = "L4" + u, Level_4_CN = "East" + u, Level_4_EN = "East" });
            // All three OEMs point at the branch saved above through its Level_4_Code; the last
            // one belongs to the sales login 'other'.
            Db("SPR", "insert into Base_OEM_List (OEM_NO, OEM_Name_CN, OEM_Name_EN, OEM_Type, OEM_City, OEM_Province, Level_4_Code, Sales_Login_ID, Status) values " +
                "(@p0, @p1, 'A', 'OEM', '3101', '31', @p6, 'admin', 1), (@p2, @p3, 'B', 'OEM', '4401', '44', @p6, 'admin', 1), (@p4, @p5, 'C', 'OEM', '4403', '44', @p6, 'other', 1)",
                "OA" + u, "A" + u, "OB" + u, "B" + u, "OC" + u, "C" + u, "L4" + u);
            // Product groups for OA only.
            Db("SPR", "insert into Base_OEM_Biz_Detail (OEM_NO, OEM_PG, FYearCode) values (@p0, 'CP', 'FY24'), (@p0, 'PD', 'FY24')", "OA" + u);
            var oem = server.Get("Offer/Get_OEMInfo?OEMCode=OA" + u)["data"]["data"];
            // City and province come back as names, and Level_4_CN comes from the branch.
            Assert.Equal("A" + u + ":上海:上海:East" + u, string.Join(":", new[] { "Name", "City_Name", "Province_Name", "Level_4_CN" }.Select(k => (string)oem["oem"].Single()[k])));
            Assert.Equal(new[] { "CP", "PD" }, oem["bizdetail"].Select(x => (string)x["OEM_PG"]).OrderBy(x => x));
            // The lookup by name returns the OEM's code.
            Assert.Equal("OB" + u, (string)server.Get("Offer/Get_OEMInfo?OEMName=B" + u)["data"]["data"]["oem"].Single()["Code"]);
            // The search on u also matches C+u, but only admin's two OEMs come back.
            Assert.Equal(new[] { "OA" + u, "OB" + u }, server.Post("Offer/Get_OEMList", new { OEMName = u, recordNo = 5 })["data"]["data"]["oems"].Select(x => (string)x["Code"]).OrderBy(x => x));
            Assert.Equal("showfail_message_parameterr", (string)server.Get("Offer/Get_ShipTo")["mate"]["message"]);
            // S2 is saved before S1, so the answer's order cannot simply be the order of saving.
            foreach (var code in new[] { "S2" + u, "S1" + u })
                server.Post("BaseSoldToShipToMapping/Post_BaseSoldToShipToMappingSave?Is_Extend=0", new { Cusomer_NO = "B" + u, Ship_To_Address_Code = code, Org1 = "0001", Org2 = "00010001" });
            // Codes come back in ascending order.
            Assert.Equal(new[] { "S1" + u, "S2" + u }, server.Get("Offer/Get_ShipTo?Cusomer_NO=B" + u)["data"]["data"].Select(x => (string)x["Ship_To_Address_Code"]));
            Assert.Equal("showfail_message_parameterr", (string)server.Get("Offer/Get_VendorBranchCode?customerNo=")["mate"]["message"]);
            // A customer's branch codes as the sync leaves them: customer-office, the office named by its code's last three digits.
            Db("SPR", "insert into Base_Sold_To_Branch_Code (Customer_NO, Branch_Code_NO, Branch_Name) values (@p0, @p1, 'N'), (@p0, @p2, 'X')", "V" + u, "V" + u + "-001", "V" + u + "-999");
            // Both codes belong to customer V+u; each differs only in its last three digits.
            var codes = server.Get("Offer/Get_VendorBranchCode?customerNo=V" + u)["data"]["data"];
            // The -001 code's office name is Beijing followed by the office suffix.
            Assert.Contains("Beijing办事处", codes.Where(x => (string)x["Branch_Code_NO"] == "V" + u + "-001").Select(x => (string)x["OfficeName"]));
            // The -999 code names no office, so only the suffix remains.
            Assert.Equal("办事处", (string)codes.Single(x => (string)x["Branch_Code_NO"] == "V" + u + "-999")["OfficeName"]);
            Assert.Equal("showfail_message_parameterr", (string)server.Get("Offer/Get_SalesRegionBA?Cusomer_NO=")["mate"]["message"]);
            // Makes admin the regional BA of customer B+u; the answer is not checked.
            server.Post("BaseSoldTo/Post_BaseSoldToBASave", new { BaseSoldToRegionalBAInfo = new { Cusomer_NO = "B" + u, BA_Login_ID = "admin" } });
            var ba = server.Get("Offer/Get_SalesRegionBA?Cusomer_NO=B" + u)["data"]["data"].Single();
            // The name starts with the admin's display name and a separator.
            Assert.StartsWith("管理员 | ", (string)ba["Name"]);
        }

        [Fact]
        public void Search_lists_filter_sort_and_page_and_leave_drafts_out_of_all_view_and_history()
        {
            // Two drafts for the same project and customer.
            var ids = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            foreach (var id in ids)
                Assert.Equal("msg12", (string)server.Post("Offer/Post_SaveOffer", new { offerInfo = Offer(id, "C" + u, "PRJL" + u), dtInfo = Lines(new[] { "1LS" + u }, "L" + u) })["mate"]["message"]);
            // The numbers are sorted, so nos[0] is the lower.
            var nos = ids.Select(id => (string)Detail(id)["dt_first"][0]["Offer_NO"]).OrderBy(x => x).ToArray();
            // Filters on the project and on a part of the sold-to name, "Buyer " plus the
            // customer.
            var item = new { Project_Name = "PRJL" + u, Sold_To_Name_CN = "Buyer" };
            foreach (var sort in new[] { "asc", "desc" })
            {
                // Pages of one row, sorted by Offer_NO.
                var data = server.Post("Offer/Post_SearchView", new { PageParam = Page("Offer_NO", sort, 1), ItemParam = item })["data"];
                // totalnum counts both offers although each page returns one row.
                Assert.Equal(2, (int)data["pageInfo"]["totalnum"]);
                Assert.Equal(sort == "asc" ? nos[0] : nos[1], (string)data["oldData"].Single()["Offer_NO"]);
            }
            // My Assignment includes both drafts; Distinct collapses repeated rows of one offer.
            Assert.Equal(nos, List("Post_SearchMyAssignment", item).Select(x => (string)x["Offer_NO"]).Distinct().OrderBy(x => x));
            // Drafts are left out of All view and history.
            foreach (var list in new[] { "Post_AllView", "Post_SearchView_His" })
                Assert.Empty(List(list, item));
        }

        [Fact]
        public void The_invited_finds_the_offer_and_its_comments_until_a_revoke_rejects_it_and_tells_them_it_lapsed()
        {
            // Its own product group and customer, so the definition found is this one.
            string pg0 = "V" + u, customer = "CV" + u, formid = Guid.NewGuid().ToString();
            Definition(pg0, customer);
            Mail("00020005", "Invited");
            Mail("00020006", "Invitation lapsed");
            var offer = Offer(formid, customer, "PRJV" + u);
            Assert.Equal("Submitsuccessfully", (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = offer, dtInfo = Lines(new[] { "1RV" + u }, pg0) })["mate"]["message"]);
            // Invites in+u with the comment, a login that is created only afterwards.
            Assert.Equal("Tip__success", (string)server.Post("Offer/Post_CommentsSave", new { Formid = formid, Remark = "your view?", SPR_Type = "Offer", Invited = "in" + u })["mate"]["message"]);
            // While the engine has a step of the offer open (under its incident), the invited, a sales user,
            // finds the offer in My Assignment and reads the invitation.
            int incident = new Random().Next(100000, 999999);
            // Moves the offer off incident 0 onto its own random incident, so only this fact's
            // task matches it.
            Db("SPR", "update Proc_Offer set Incident = @p0 where FORMID = @p1", incident, formid);
            // An open BDM task under that incident.
            Db("UltimusDB", "INSERT INTO Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS) VALUES (@p0, 'Offer', @p1, 'BDM', 'ULTIMUS/admin', 1)", "T" + u, incident);
            server.Post("User/Post_RoleSave", new { RoleInfo = new { Role_Name = "SM" + u, Role_Mark = "SM", Org1 = "0001", Org2 = "00010001", Is_Valid = true }, RoleMenus = new object[0], RoleUsers = new object[0] });
            // The new role's id is found by name among the listed roles.
            int role = (int)server.Post("User/Post_GetRoles", new { ItemParam = new { Role_Name = "SM" + u, Org1 = "", Org2 = "" }, PageParam = Page() })["data"]["list"].First(r => (string)r["Role_Name"] == "SM" + u)["Role_ID"];
            // The invited login gets that role only.
            Assert.Equal("successMessage012", (string)server.Post("User/Post_UserSave", new { UserInfo = new { Login_ID = "in" + u, User_Type = "1", Is_Valid = true }, UserRalate = new[] { new { Role_ID = role } }, UserVbezs = new object[0] })["mate"]["message"]);
            // Calls as the invited in that role and parses the doubly encoded answer, as Json
            // does.
            JObject As(string url, object body = null) => JObject.Parse((string)JToken.Parse(Send(url, body, "in" + u, role).Content.ReadAsStringAsync().Result));
            // The invited finds the offer in My Assignment, with Invited holding its
            // ULTIMUS/-prefixed account.
            Assert.Equal("ULTIMUS/in" + u, (string)As("Offer/Post_SearchMyAssignment", new { PageParam = Page(), ItemParam = new { Project_Name = "PRJV" + u } })["data"]["data"].Single()["Invited"]);
            Assert.Equal("your view?", (string)As($"Offer/Get_Comments?formid={formid}&processName=Offer")["data"]["data"].Single()["Remark"]);
            // The lines' export has the columns of the role acted in, whatever role the body names; the history is the admin's.
            Assert.DoesNotContain("成本", Download(Send("Offer/Post_OfferDTOutput", new { formid, roleName = "ADMIN", Offer_NO = "O" + u }, "in" + u, role))[0]);
            // The history list is empty for the invited.
            Assert.Empty(As("Offer/Post_SearchView_His", new { PageParam = Page(), ItemParam = new { Project_Name = "PRJV" + u } })["data"]["data"]);

            // Action 2 revokes the offer through the open task.
            Assert.Equal("撤销Offer成功", Approve(formid, "T" + u, "2"));
            // A revoked offer has Status 4.
            Assert.Equal("4", (string)Detail(formid)["dt_first"][0]["Status"]);
            // The queued Approval request carries action type 2.
            Assert.Equal("2", Db("SPR", "select actiontype from TASKSEND_TEMP where formid = @p0 and type = 'Approval'", formid).Rows[0][0]);
            // Mails to the invited, sorted by message: the invitation text, then the lapse notice.
            var mails = Db("SPR", "select Message from COM_EmailNotice where FORMID = @p0 and RemindUserCode = @p1 order by Message", formid, "in" + u).Rows.Cast<DataRow>().Select(r => r[0]);
            Assert.Equal(new[] { "your view?", "邀请失效" }, mails);
        }

        [Fact]
        public void An_approver_whose_LoA_covers_the_offer_finishes_the_flow()
        {
            string pg0 = "A" + u, customer = "CA" + u, formid = Guid.NewGuid().ToString();
            Definition(pg0, customer);
            // Admin's LoA: volume 500 and margin 99, active over a wide span of time.
            Assert.Equal("Success_Save", (string)server.Post("BaseLoA/Post_BaseLoASave", new { User_Login_ID = "admin", LoA_Volume = 500, LoA_Margin = 99, Org1 = "0001", Org2 = "00010001", Active_Time = "2000-01-01", Inactive_Time = "2100-01-01" })["mate"]["message"]);
            var offer = Offer(formid, customer, "PRJA" + u);
            offer["Total_Price"] = 400;
            // A total of 400 within the volume of 500, and a margin of 99.5 against 99.
            offer["Gross_Margin"] = 99.5;
            Assert.Equal("Submitsuccessfully", (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = offer, dtInfo = Lines(new[] { "1AL" + u }, pg0) })["mate"]["message"]);
            // The task id L+u names no task row; it is only carried on the request.
            Assert.Equal("处理成功", Approve(formid, "L" + u, "1"));
            // The BDM's LoA covers the offer, so the next step is Finish instead of SM.
            Assert.Equal("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|Finish", Db("SPR", "select varstr from TASKSEND_TEMP where formid = @p0 and type = 'Approval'", formid).Rows[0][0]);
        }

        [Fact]
        public void Submitting_goes_to_the_first_step_when_the_applicant_approves_a_later_one()
        {
            string pg0 = "K" + u, customer = "CK" + u, formid = Guid.NewGuid().ToString();
            // bdm+u is the BDM and admin, the applicant, is the SM.
            Definition(pg0, customer, "bdm" + u, "admin");
            Assert.Equal("Submitsuccessfully", (string)server.Post("Offer/Post_SubmitOffer", new { offerInfo = Offer(formid, customer, "PRJK" + u), dtInfo = Lines(new[] { "1KS" + u }, pg0) })["mate"]["message"]);
            // The submit still queues BDM as the next step.
            Assert.StartsWith("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|BDM$", (string)Db("SPR", "select varstr from TASKSEND_TEMP where formid = @p0", formid).Rows[0][0]);
        }

        [Fact]
        public void Withdrawing_reopens_the_approvers_step_and_tells_the_next_approvers_but_not_once_the_flow_finished()
        {
            // A random incident keeps this fact's task and history rows separate from others.
            int incident = new Random().Next(100000, 999999);
            // The withdraw call names the process and incident only.
            string formid = Guid.NewGuid().ToString(), back = $"Offer/Get_ProcessBack?processname=Offer&incident={incident}";
            // The template of the withdraw mail to the next approvers.
            Mail("00020007", "Withdrawn");
            // The engine after the BDM (admin) approved: its task done, the SM's open, the approval in the history.
            Db("UltimusDB", "INSERT INTO Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS) VALUES (@p0, 'Offer', @p1, 'BDM', 'ULTIMUS/admin', 3), (@p2, 'Offer', @p1, 'SM', @p3, 1)", "B" + incident, incident, "M" + incident, "ULTIMUS/sm" + u);
            // The BDM's approval as the history holds it, under the same incident and the form the
            // mail is filed under.
            Db("SPR", "INSERT INTO WF_Approval_His (FormID, ProcessName, StepName, Incident, Approve_Date, Action, ApproveAccount, ApproveName) VALUES (@p0, 'Offer', 'BDM', @p1, GETDATE(), 'Approve', 'ULTIMUS/admin', N'管理员')", formid, incident);
            // Withdrawing answers a success text.
            Assert.Equal("撤回成功", (string)server.Get(back)["mate"]["message"]);
            // The BDM's task is open again (1) and the SM's is set to 4.
            Assert.Equal(new[] { "BDM:1", "SM:4" }, Db("UltimusDB", "select STEPLABEL, STATUS from Tasks where INCIDENT = @p0 order by STEPLABEL", incident).Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
            // The approval row of that incident is removed.
            Assert.Equal(0, Db("SPR", "select ID from WF_Approval_His where Incident = @p0", incident).Rows.Count);
            // The withdraw mail goes to the SM's login, sm+u.
            Assert.Equal("sm" + u, Db("SPR", "select RemindUserCode from COM_EmailNotice where FORMID = @p0 and Message = N'撤回Offer审批'", formid).Rows[0][0]);

            // A finished Finish task under the same incident.
            Db("UltimusDB", "INSERT INTO Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS) VALUES (@p0, 'Offer', @p1, 'Finish', 'ULTIMUS/admin', 3)", "F" + incident, incident);
            // Once the flow has finished, the withdraw is refused.
            Assert.Equal("流程已经终止", (string)server.Get(back)["mate"]["message"]);
        }
    }
}
