/*
 * Drives the master-data endpoints of a running server through the shared ServerFixture and checks
 * each screen's save, list, read, update and delete steps in the order a user would take them.
 * Each test builds its keys from N, a six-character random suffix, so its rows can be picked out
 * by filters such as `Dis_NO = "D" + N`. Steps within a test depend on rows stored by earlier
 * steps: later counts, sort orders and ids assume exactly those rows. Page builds the paging
 * envelope the list endpoints take, Msg reads the result message, Json unwraps upload replies
 * whose body is a JSON string, and PostFile fetches export files as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Master data II: agreements, end users, key accounts, LoA, PG, MLFB, SGA quota,
    // sold-to, ship-to mapping, transfer and sync, each screen through its endpoints in order.
    [Collection("Server")]
    public class JobsMasterData2Tests
    {
        /// <summary>
        /// Injected by xUnit because the class is in the "Server" collection; tests in one
        /// collection do not run in parallel, so the numbering and count checks below see only
        /// their own rows.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// Each test gets a new class instance, so each test has its own suffix: the first six hex
        /// digits of a new GUID, upper-cased. Being hex, it holds only 0-9 and A-F. That matters
        /// where parts of it are reused as customer numbers.
        /// </summary>
        readonly string N = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        public JobsMasterData2Tests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// pageNum is always 1. A small size with a sort reads only the head of the ordered result.
        /// For example, Page(item, 1, "End_User_NO", "desc") returns the highest number first while
        /// the page total still counts every match.
        /// </summary>
        static object Page(object item, int size = 10, string sort = null, string type = null) =>
            new { PageParam = new { pageNum = 1, pageSize = size, sortItem = sort, sortType = type }, ItemParam = item };
        /// <summary>
        /// Every save and most endpoints report their outcome as a message key or text under
        /// mate.message. The tests compare it verbatim.
        /// </summary>
        static string Msg(JObject r) => (string)r["mate"]["message"];
        /// <summary>
        /// The upload endpoints return a body whose JSON value is itself a string holding JSON. The
        /// body is therefore parsed once to a token, cast to string, and parsed again into an
        /// object. A body that is already an object would fail at the string cast.
        /// </summary>
        static JObject Json(HttpResponseMessage r) { var t = JToken.Parse(r.Content.ReadAsStringAsync().Result); return JObject.Parse((string)t); }


        /// <summary>
        /// Builds its own request rather than going through the fixture's JSON helpers, because
        /// export endpoints answer with a file. It sends the fixture's ticket as Basic
        /// authorization and role 1, then blocks on the response and returns the body bytes
        /// unparsed.
        /// </summary>
        byte[] PostFile(string url, object body)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", server.Ticket);
            req.Headers.Add("CurrentRoleID", "1");
            return server.Client.SendAsync(req).Result.Content.ReadAsByteArrayAsync().Result;
        }

        [Fact]
        public void Agreement_screen_saves_with_details_lists_reads_copies_and_deletes()
        {
            // ID 0 asks for a new agreement and a real ID updates that row. kind defaults to "New"
            // and end to a far-off date so that the agreement counts as current unless a test
            // passes another end date.
            object Save(int id, string no, string dis, string type, object details, string kind = "New", string end = "2099-01-01") => new
            {
                BaseAgreementInfo = new { ID = id, Agreement_NO = no, Factory_ID = "F" + N, Dis_NO = dis, Request_Type_Code = type, End_Date = end },
                BaseAgreementDetailInfo = details, Type = kind
            };
            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(0, "AG1" + N, "D" + N, "0002", new[] { new { PG0 = "LV", Step1 = 1.5 }, new { PG0 = "MV", Step1 = 2.0 } }))));
            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(0, "AG2" + N, "D" + N, "0001", new object[0]))));
            // Reuses AG1's number with another distributor and type and is refused. The agreement
            // number alone decides the clash.
            Assert.Equal("existence_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(0, "AG1" + N, "X", "0001", new object[0]))));

            // Filtering on this test's distributor and sorting by number ascending makes the order
            // AG1, AG2 fixed. AG3 is saved later under a different distributor.
            var rows = server.Post("BaseAgreement/Post_SearchBaseAgreementManagementList", Page(new { Dis_NO = "D" + N }, 10, "Agreement_NO", "asc"))["data"]["rows"];
            Assert.Equal(new[] { "AG1" + N, "AG2" + N }, rows.Select(r => (string)r["Agreement_NO"]));
            // Request type code 0002 is expected to come back named "PAB Agreement" in the list.
            Assert.Equal("PAB Agreement", (string)rows[0]["Request_Type_Name"]);
            int id = (int)rows[0]["ID"];
            var info = server.Get("BaseAgreement/Get_BaseAgreement_Info?ID=" + id)["data"]["success"];
            Assert.Equal("D" + N, (string)info["detail"]["Dis_NO"]);
            Assert.Equal(new[] { 1.5m, 2.0m }, info["detail_list"].Select(d => (decimal)d["Step1"]));

            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(id, "AG1" + N, "E" + N, "0002", new[] { new { PG0 = "PD", Step1 = 3.0 } }))));
            info = server.Get("BaseAgreement/Get_BaseAgreement_Info?ID=" + id)["data"]["success"];
            Assert.Equal("E" + N, (string)info["detail"]["Dis_NO"]);
            Assert.Equal("PD", (string)info["detail_list"].Single()["PG0"]);
            // The creation stamp survives the update.
            Assert.NotNull((string)info["detail"]["Create_On"]);
            // A Copy of an agreement number that already exists is refused just like a new one.
            Assert.Equal("existence_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(id, "AG1" + N, "E" + N, "0002", new object[0], "Copy"))));
            // Customer E+N is now AG1's distributor with type 0002, so that type is among the
            // special agreement types offered for it.
            Assert.Contains("0002", server.Get("BaseAgreement/GetCustomerSpecialAgreementType?CustomerNO=E" + N)["data"]["success"].Select(t => (string)t["Code"]));
            // a customer's own agreement that has ended gives no type
            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", Save(0, "AG3" + N, "G" + N, "0002", new object[0], end: "2000-01-01"))));
            // AG3 ended in the past, so customer G+N gets no 0002 type even though it owns an
            // agreement of that type.
            Assert.DoesNotContain("0002", server.Get("BaseAgreement/GetCustomerSpecialAgreementType?CustomerNO=G" + N)["data"]["success"].Select(t => (string)t["Code"]));

            // Delete takes comma-separated ids in the query and reports how many it removed.
            // Reading the id afterwards gives a data object with no values.
            Assert.Equal(1, (int)server.Post("BaseAgreement/Post_BaseAgreement_Del?Ids=" + id, new { })["data"]["success"]);
            Assert.False(server.Get("BaseAgreement/Get_BaseAgreement_Info?ID=" + id)["data"].HasValues);
        }

        [Fact]
        public void End_user_screen_saves_lists_reads_and_deletes()
        {
            // Two end users differ in number and in both names; each is accepted with the same
            // success text.
            Assert.Equal("修改成功", Msg(server.Post("BaseEndUser/Post_BaseEndUserSave", new { End_User_NO = "E1" + N, Company_Name_CN = "甲" + N, Company_Name_EN = "A" + N })));
            Assert.Equal("修改成功", Msg(server.Post("BaseEndUser/Post_BaseEndUserSave", new { End_User_NO = "E2" + N, Company_Name_CN = "乙" + N, Company_Name_EN = "B" + N })));
            // The number E3 is new, but the English company name repeats the first user's, and
            // that alone makes the save fail.
            Assert.Equal("贸易客户已存在", Msg(server.Post("BaseEndUser/Post_BaseEndUserSave", new { End_User_NO = "E3" + N, Company_Name_CN = "丙" + N, Company_Name_EN = "A" + N })));

            // Both users contain N in their number, so the total is 2. Page size 1 with a
            // descending sort returns only E2.
            var list = server.Post("BaseEndUser/Post_SearchBaseEndUserManagementList", Page(new { End_User_NO = N }, 1, "End_User_NO", "desc"))["data"];
            Assert.Equal(2, (int)list["page"]["totalnum"]);
            // Single also asserts that the page really holds one row despite the total of 2.
            int id = (int)list["data"].Single()["ID"];
            Assert.Equal("E2" + N, (string)list["data"][0]["End_User_NO"]);

            // Updating by id may change the end-user number itself, here from E2 to E9.
            Assert.Equal("修改成功", Msg(server.Post("BaseEndUser/Post_BaseEndUserSave", new { ID = id, End_User_NO = "E9" + N, Company_Name_CN = "乙" + N, Company_Name_EN = "B" + N })));
            Assert.Equal("E9" + N, (string)server.Get("BaseEndUser/Get_BaseEndUser_Info?ID=" + id)["data"]["data"].Single()["End_User_NO"]);
            // Unlike the agreement screen, the count here and the empty read afterwards both sit
            // under data.data.
            Assert.Equal(1, (int)server.Post("BaseEndUser/Post_BaseEndUser_Del?Ids=" + id, new { })["data"]["data"]);
            Assert.Empty(server.Get("BaseEndUser/Get_BaseEndUser_Info?ID=" + id)["data"]["data"]);
        }

        [Fact]
        public void Key_account_screen_numbers_new_accounts_and_finds_them_by_name_and_number()
        {
            object Save(int id, string no, string cn, string en, bool valid) =>
                new { BaseKeyAccountInfo = new { ID = id, KA_No = no, KA_NameCN = cn, KA_NameEN = en, Org1 = "0001", Org2 = "K" + N, Is_Valid = valid, OfferSales = "admin" } };
            Assert.Equal("MsgSaveSuccess", Msg(server.Post("BaseKeyAccount/Post_KeyAccountSave", Save(0, null, "客户一" + N, "KA One " + N, true))));
            Assert.Equal("MsgSaveSuccess", Msg(server.Post("BaseKeyAccount/Post_KeyAccountSave", Save(0, null, "客户二" + N, "KA Two " + N, true))));
            // A new account with an existing Chinese name is refused even though its English name
            // differs.
            Assert.Equal("Base_KeyAccountNameRepeat", Msg(server.Post("BaseKeyAccount/Post_KeyAccountSave", Save(0, null, "客户一" + N, "other", true))));

            // English names "KA One …" and "KA Two …" sort ascending in that order. So dt[0] is
            // the first account saved and dt[1] the second.
            var dt = server.Post("BaseKeyAccount/Post_SearchBaseKeyAccountList", Page(new { KA_NameEN = N, Org2 = "K" + N }, 10, "KA_NameEN", "asc"))["data"]["dt"];
            Assert.Equal(2, dt.Count());
            string no1 = (string)dt[0]["KA_No"], no2 = (string)dt[1]["KA_No"];
            // Numbers are "KA", the four-digit current year, and a three-digit counter. The
            // counter therefore starts at index 6, e.g. KA followed by the year and 014.
            Assert.Matches("^KA" + DateTime.Now.Year + @"\d{3}$", no1);
            // The second account's counter is exactly one above the first's. The sequence advanced
            // by one between the two saves, with no other account numbered in between.
            Assert.Equal(int.Parse(no1.Substring(6)) + 1, int.Parse(no2.Substring(6)));
            int id = (int)dt[0]["ID"];
            var info = server.Get("BaseKeyAccount/Get_BaseKeyAccount_Info?ID=" + id)["data"];
            Assert.Equal("admin", (string)info["dt2"].Single()["Login_ID"]);

            // Marks the first account invalid while keeping its number and names.
            Assert.Equal("MsgSaveSuccess", Msg(server.Post("BaseKeyAccount/Post_KeyAccountSave", Save(id, no1, "客户一" + N, "KA One " + N, false))));
            // The name search still finds both accounts, the invalid one included. recordNo 5
            // leaves room for more than two.
            Assert.Equal(2, server.Post("BaseKeyAccount/Post_BaseKeyAccountInfoByName", new { KAName = N, recordNo = 5, Org1 = "0001", Org2 = "K" + N })["data"]["dt"].Count());
            // The by-number lookup returns a flat array. The test expects the Chinese name at
            // position 2.
            Assert.Equal("客户一" + N, (string)server.Get("BaseKeyAccount/Get_BaseKeyAccountInfoByNumber?Number=" + no1)["data"]["dt"][2]);
            // An unknown number yields a data object with no values rather than an error.
            Assert.False(server.Get("BaseKeyAccount/Get_BaseKeyAccountInfoByNumber?Number=none" + N)["data"].HasValues);
            // This search returns only the second account: the first, now invalid, is left out.
            Assert.Equal(no2, (string)server.Post("BaseKeyAccount/Post_SearchKeyAccountList", new { Org1 = "0001", Org2 = "K" + N })["data"]["KeyAccountInfos"].Single()["KA_No"]);

            // Both ids in one call remove two rows, and the count comes back under ret.
            Assert.Equal(2, (int)server.Post("BaseKeyAccount/Post_BaseKeyAccount_Del?Ids=" + id + "," + dt[1]["ID"], new { })["data"]["ret"]);
            Assert.False(server.Get("BaseKeyAccount/Get_BaseKeyAccount_Info?ID=" + id)["data"].HasValues);
        }

        [Fact]
        public void LoA_screen_saves_lists_with_team_names_exports_and_deletes()
        {
            string org2 = "00010001" + N;   // the export takes the rows whose Org2 holds the role's
            // Two LoA rows for the same user in one organisation. SLC_ID may hold several
            // comma-separated codes, as in the first row.
            Assert.Equal("Success_Save", Msg(server.Post("BaseLoA/Post_BaseLoASave", new { User_Login_ID = "admin", SLC_ID = "0001,0002", OC_ID = "0002", LoA_Discount_Off = 0.3, Org1 = "0001", Org2 = org2 })));
            Assert.Equal("Success_Save", Msg(server.Post("BaseLoA/Post_BaseLoASave", new { User_Login_ID = "admin", SLC_ID = "0003", OC_ID = "0001", LoA_Discount_Off = 0.2, Org1 = "0001", Org2 = org2 })));

            // The name filter is a fragment of the user's display name and Category is 0002. Only
            // the first row holds 0002, so Single picks it.
            var list = server.Post("BaseLoA/Post_SearchBaseLoAManagementList", Page(new { Org1 = "0001", Org2 = org2, User_Name = "管理", Category = "0002" }))["data"];
            var row = list["data"].Single();
            // Each code in SLC_ID is turned into its name and the names are joined with commas in
            // the stored order.
            Assert.Equal("OEM,Project", (string)row["slcNames"]);
            Assert.Equal("Project", (string)row["ocNames"]);
            Assert.Empty(server.Post("BaseLoA/Post_SearchBaseLoAManagementList", Page(new { Org2 = org2 }))["data"]["data"]);   // no Org1: Org1 LIKE NULL, no row
            int id = (int)row["ID"];

            Assert.Equal("Success_Save", Msg(server.Post("BaseLoA/Post_BaseLoASave", new { ID = id, User_Login_ID = "admin", SLC_ID = "0001", LoA_Discount_Off = 0.5, Org1 = "0001", Org2 = org2 })));
            Assert.Equal(0.5m, (decimal)server.Get("BaseLoA/Get_BaseLoA_Info?ID=" + id)["data"]["data"].Single()["LoA_Discount_Off"]);
            // The export is a plain GET through the fixture's raw call. Rows turns the file into
            // comma-joined lines, header first, and the test looks for both of its rows among all
            // exported rows.
            var rows = ServerFixture.Rows(server.Raw(HttpMethod.Get, "BaseLoA/Get_BaseLoA_Download").Content.ReadAsByteArrayAsync().Result);
            Assert.StartsWith("User_Name_CN,LoA_Discount_Off", rows[0]);
            // The updated row must export with its new discount and its SLC name; the second row
            // keeps 0.2.
            Assert.Contains(rows, r => r.StartsWith("管理员,0.5") && r.Contains("OEM"));
            Assert.Contains(rows, r => r.StartsWith("管理员,0.2") && r.Contains("Channel Policy"));

            // Delete reports its count under status here, and the read afterwards has an empty
            // data list.
            Assert.Equal(1, (int)server.Post("BaseLoA/Post_BaseLoA_Del?Ids=" + id, new { })["data"]["status"]);
            Assert.Empty(server.Get("BaseLoA/Get_BaseLoA_Info?ID=" + id)["data"]["data"]);
        }

        [Fact]
        public void LoA_PG_screen_saves_uploads_lists_and_deletes()
        {
            // One row is saved by hand before the upload adds two more in the same organisation.
            Assert.Equal("保存成功", Msg(server.Post("BaseLoAPG/Post_BaseLoAPGSave", new { User_Login_ID = "admin", PG0 = "LV", LoA_Discount_Off = 0.1, Org1 = "0001", Org2 = "P" + N })));
            // The sheet's header names ten columns and each data row gives values by position. The
            // second row leaves everything optional empty, and Org1 and Org2 travel as form fields
            // next to the file.
            var up = server.Upload("BaseLoAPG/Post_BaseLoAPG_Upload", "loa.xlsx",
                ServerFixture.Xlsx("User,PG0,PG1,PG2,PG3,SLC,OC,Discount,Active,Inactive", "admin,UP0,U1,,,0001,,0.4,2024-01-01,2030-01-01", "admin,UP1,,,,,,0.5,,"), new { Org1 = "0001", Org2 = "P" + N });
            Assert.True(up.IsSuccessStatusCode);

            // The user filter "Admin" differs in case from the stored login "admin" and still
            // matches. Sorting by PG0 ascending gives the hand-saved LV first, then UP0 and UP1.
            var list = server.Post("BaseLoAPG/Post_SearchBaseLoAPGManagementList", Page(new { Org2 = "P" + N, User_Name = "Admin" }, 10, "PG0", "asc"))["data"]["PageResult"];
            Assert.Equal(new[] { "LV", "UP0", "UP1" }, list.Select(r => (string)r["PG0"]));
            Assert.Equal(0.4m, (decimal)list[1]["LoA_Discount_Off"]);
            Assert.Equal("0001", (string)list[1]["SLC_ID"]);
            // The uploaded inactive date comes back as a bare date string, the same form the sheet
            // gave.
            Assert.Equal("2030-01-01", (string)list[1]["Inactive_Time"]);
            int id = (int)list[0]["ID"];

            // Updating by id may rename PG0; the discount is left out of this save.
            Assert.Equal("保存成功", Msg(server.Post("BaseLoAPG/Post_BaseLoAPGSave", new { ID = id, User_Login_ID = "admin", PG0 = "LV2", Org1 = "0001", Org2 = "P" + N })));
            Assert.Equal("LV2", (string)server.Get("BaseLoAPG/Get_BaseLoAPG_Info?ID=" + id)["data"]["DataList"].Single()["PG0"]);
            // Delete counts under result, and the read afterwards has an empty DataList.
            Assert.Equal(1, (int)server.Post("BaseLoAPG/Post_BaseLoAPG_Del?Ids=" + id, new { })["data"]["result"]);
            Assert.Empty(server.Get("BaseLoAPG/Get_BaseLoAPG_Info?ID=" + id)["data"]["DataList"]);
        }

        [Fact]
        public void Master_PG_screen_saves_lists_offers_choices_and_deletes()
        {
            // Saves three master PGs in one organisation: two under LV+N (PG1 A and B) and one
            // under MV+N (PG1 C).
            foreach (var pg in new[] { "LV,A", "LV,B", "MV,C" })
                Assert.Equal("保存成功", Msg(server.Post("BaseLoAPG/Post_BasePGSave", new { PG0 = pg.Split(',')[0] + N, PG1 = pg.Split(',')[1], Org1 = "0001", Org2 = "M" + N, Status = "1" })));

            // The PG0 filter matches both LV+N rows, so the total is 2. Size 1 with PG1 descending
            // returns only B.
            var page = server.Post("BaseLoAPG/Post_SearchBaseMasterPGManagementList", Page(new { Org2 = "M" + N, PG0 = "LV" + N }, 1, "PG1", "desc"))["data"];
            Assert.Equal(2, (int)page["PageInfo"]["totalnum"]);
            var row = page["PageResult"].Single();
            Assert.Equal("B", (string)row["PG1"]);
            int id = (int)row["ID"];
            // Searching by Type PG0 returns distinct PG0 values, so LV+N appears once although two
            // rows hold it.
            Assert.Equal(new[] { "LV" + N, "MV" + N }, server.Post("BaseLoAPG/Post_SearchBaseMasterPG", new { Org2 = "M" + N, PG0 = N, Type = "PG0" })["data"]["DataList"].Select(t => (string)t));
            // Disable takes ids in the query, like delete, and reports one row changed.
            Assert.Equal(1, (int)server.Post("BaseLoAPG/Post_BaseMasterPG_Disable?Ids=" + id, new { })["data"]["result"]);

            Assert.Equal("保存成功", Msg(server.Post("BaseLoAPG/Post_BasePGSave", new { ID = id, PG0 = "LV" + N, PG1 = "B2", Org1 = "0001", Org2 = "M" + N, Status = "0" })));
            var info = server.Get("BaseLoAPG/Get_MasterPG_Info?ID=" + id)["data"]["DataList"].Single();
            Assert.Equal("B2", (string)info["PG1"]);
            Assert.Equal("0", (string)info["Status"]);
            // The row is deleted outright after being disabled, and its info read is then empty.
            Assert.Equal(1, (int)server.Post("BaseLoAPG/Post_MasterPG_Del?Ids=" + id, new { })["data"]["result"]);
            Assert.Empty(server.Get("BaseLoAPG/Get_MasterPG_Info?ID=" + id)["data"]["DataList"]);
        }

        [Fact]
        public void MLFB_screen_saves_cleaned_codes_lists_exports_and_deletes_from_price_history()
        {
            object Save(int id, int mdId, string mlfb, decimal price) => new
            {
                BaseMLFBInfo = new { ID = id, Mlfb_Sort_Option = mlfb, Description = "d " + mlfb, List_Price = price, List_Price_Currency = "CNY", Sales_Org = "1001" },
                BaseMLFBMDInfo = new { ID = mdId, PG0 = "G" + N, Is_Valid = true }
            };
            // A detail row deleted and made again on its own moves the two tables' IDs apart.
            Assert.Equal("Save_Success", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", Save(0, 0, "X" + N, 1))));
            // The detail delete takes its id as a JSON string literal in the body, hence the
            // quotes around the number.
            server.Post("BaseMLFB/Post_BaseMLFBMD_Del", "\"" + (int)server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=X" + N)["data"]["MLFBMDInfo"]["ID"] + "\"");
            // Saving X+N through the new-MLFB call makes a fresh detail row for it alone, so the
            // detail table's ids run ahead of the price table's.
            server.Post("BaseMLFB/Post_BaseNewMLFBSave", new { Mlfb_Sort_Option = "X" + N });
            string zCode = "6ES7" + N + "ZA01B02";
            // The endpoint reorders the Z options of a code: here ZB02A01 becomes ZA01B02.
            Assert.Equal(zCode, (string)server.Post("BaseMLFB/Post_SortZOption", new { mlfb = "6ES7" + N + "ZB02A01" })["data"]["mlfb"]);
            Assert.Equal("Save_Success", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", Save(0, 0, "6ES7-" + N + "Z/B02A01", 100))));
            Assert.Equal("Save_Success", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", Save(0, 0, "3RT" + N, 50))));
            // 3RT-+N differs from the already saved 3RT+N only by the dash and is refused with
            // MLFB_Error.
            Assert.Equal("MLFB_Error", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", Save(0, 0, "3RT-" + N, 60))));

            // Sorting by price ascending puts 3RT+N (50) before zCode (100). X+N is not listed, as
            // its recreated detail carries no G+N group.
            var rows = server.Post("BaseMLFB/Post_SearchBaseMLFBManagementList", Page(new { PG0 = "G" + N, Org1 = "0001" }, 10, "List_Price", "asc"))["data"]["data"];
            Assert.Equal(new[] { "3RT" + N, zCode }, rows.Select(r => (string)r["MLFB_Sort_Option"]));
            int id = (int)rows[0]["ID"];
            var info = server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=3RT" + N)["data"];
            Assert.Equal(id, (int)info["MLFBInfo"]["ID"]);
            int mdId = (int)info["MLFBMDInfo"]["ID"];
            // Because of the delete and re-create at the start, the detail id must differ from the
            // price record's id. An update that mixed the two up would be caught here.
            Assert.NotEqual(id, mdId);
            // The detail comes back with this Org2 although the save body sent no organisation.
            Assert.Equal("00010001", (string)info["MLFBMDInfo"]["Org2"]);
            Assert.Equal("Save_Success", Msg(server.Post("BaseMLFB/Post_BaseMLFBSave", Save(id, mdId, "3RT" + N, 70))));
            Assert.Equal(70m, (decimal)server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=3RT" + N)["data"]["MLFBInfo"]["List_Price"]);

            // The export endpoint returns a file, so PostFile reads raw bytes. Its rows are sorted
            // before comparison because the file's order is not checked.
            var sheet = ServerFixture.Rows(PostFile("BaseMLFB/Post_BaseMLFBOutput", Page(new { PG0 = "G" + N })));
            Assert.StartsWith("MLFB,Mlfb Sort,Mlfb Options,标准折扣", sheet[0]);
            Assert.Equal(new[] { "3RT" + N, zCode }, sheet.Skip(1).Select(r => r.Split(',')[0]).OrderBy(s => s));

            // The price history for 3RT+N holds exactly one row, with the updated price of 70.
            var history = server.Post("BaseMLFB/Post_SearchBaseMLFBPriceHistoryManagementList", Page(new { Mlfb_Sort_Option = "3RT" + N }))["data"]["data"];
            Assert.Equal(70m, (decimal)history.Single()["List_Price"]);
            Assert.Equal(1, (int)server.Post("BaseMLFB/Post_BaseMLFB_Del?Ids=" + id, new { })["data"]["data"]);
            info = server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=3RT" + N)["data"];
            // Deleting by the price record's id removes both parts; each comes back with no
            // values.
            Assert.False(info["MLFBInfo"].HasValues || info["MLFBMDInfo"].HasValues);
        }

        /// <summary>
        /// Shared header for the two upload tests below. Each data row gives exactly one value per
        /// column, in this order.
        /// </summary>
        const string MlfbHead = "Mlfb_Sort_Option,Description,List_Price,List_Price_Currency,GA_Price,GA_Currency,Sales_ORG,PG0,PG6,PG7,Measurement_Unit_Text,Measurement_Unit_Texts,Valid";

        [Fact]
        public void MLFB_master_data_is_uploaded_listed_read_and_deleted()
        {
            var up = Json(server.Upload("BaseMLFB/Post_BaseMLFB_Upload", "mlfb.xlsx",
                ServerFixture.Xlsx(MlfbHead, "U1-" + N + ",one,10,CNY,5,EUR,1001,LV,,,PC,ST,1", "U2-" + N + ",two,20,CNY,6,EUR,1001,MVC,1,0,PC,ST,0")));
            // An empty error message means every row was accepted.
            Assert.Equal("", (string)up["data"]["ErrorMsg"]);

            var md = server.Post("BaseMLFB/Post_SearchBaseMLFBMDManagementList", Page(new { Mlfb_Sort_Option = N }, 10, "MLFB_Sort_Option", "asc"))["data"]["HeadCount"];
            Assert.Equal(new[] { "U1" + N, "U2" + N }, md.Select(r => (string)r["MLFB_Sort_Option"]));
            Assert.Equal(new[] { "one", "two" }, md.Select(r => (string)r["Description"]));
            // The sheet's last column, 0 for U2, comes back as Is_Valid false.
            Assert.False((bool)md[1]["Is_Valid"]);
            var mlfb = server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=U2" + N)["data"]["MLFBInfo"];
            // The sheet's Measurement_Unit_Texts value is read back under Measurement_Unit_Text_B
            // on the price record.
            Assert.Equal("ST", (string)mlfb["Measurement_Unit_Text_B"]);
            Assert.Equal(20m, (decimal)mlfb["List_Price"]);

            int id = (int)md[0]["ID"];
            Assert.Equal("U1" + N, (string)server.Get("BaseMLFB/Get_BaseMLFBMD_Info?ID=" + id)["data"]["HeadCount"].Single()["MLFB_Sort_Option"]);
            Assert.Equal(1, (int)server.Post("BaseMLFB/Post_BaseMLFBMD_Del", "\"" + id + "\"")["data"]["Count"]);
            Assert.Empty(server.Get("BaseMLFB/Get_BaseMLFBMD_Info?ID=" + id)["data"]["HeadCount"]);
        }

        [Fact]
        public void MLFB_upload_with_a_missing_price_or_a_bad_MVC_flag_is_rejected_whole()
        {
            // B1 leaves List_Price empty, and B2 writes mvc in lower case with a PG6 of 2.
            var up = Json(server.Upload("BaseMLFB/Post_BaseMLFB_Upload", "mlfb.xlsx",
                ServerFixture.Xlsx(MlfbHead, "B1" + N + ",x,,CNY,5,EUR,1001,LV,,,PC,ST,1", "B2" + N + ",y,20,CNY,6,EUR,1001,mvc,2,0,PC,ST,1")));
            // Both faults are reported in one message: the row errors joined by a semicolon, with
            // data rows numbered from 1 and B1's code named in its part.
            Assert.Equal("Invliad Input Row:1,mlfb:B1" + N + ";Invalid PG6,PG7 for MVC products, please check and try again.Row:2", (string)up["data"]["ErrorMsg"]);
            // No row of the upload was stored, so even B1 is absent.
            Assert.Equal(0, (int)server.Post("BaseMLFB/Post_SearchBaseMLFBMDManagementList", Page(new { Mlfb_Sort_Option = "B1" + N }))["data"]["PageParam"]["totalnum"]);
        }

        [Fact]
        public void MLFB_vendor_contact_screen_checks_vendor_and_function_lists_and_deletes()
        {
            Assert.Equal("Show_SaveOK", Msg(server.Post("BaseMLFB/Post_BaseMLFBVendorContactSave", new { Vendor_NO = "V1" + N, Function = "0001", Vendor_Contact_Mail = "a@" + N })));
            Assert.Equal("Show_SaveOK", Msg(server.Post("BaseMLFB/Post_BaseMLFBVendorContactSave", new { Vendor_NO = "V2" + N, Function = "0002", Vendor_Contact_Mail = "b@" + N })));
            // A vendor number already on file is refused even with a different function.
            Assert.Equal("Show_VendorNumIsRepeat", Msg(server.Post("BaseMLFB/Post_BaseMLFBVendorContactSave", new { Vendor_NO = "V1" + N, Function = "0002", Vendor_Contact_Mail = "c@" + N })));
            // A function code that does not exist is refused before the vendor number is stored.
            Assert.Equal("Show_VendorContactFunctionNotExist", Msg(server.Post("BaseMLFB/Post_BaseMLFBVendorContactSave", new { Vendor_NO = "V3" + N, Function = "none", Vendor_Contact_Mail = "d@" + N })));

            var items = server.Post("BaseMLFB/Post_SearchBaseMLFBVendorContactManagementList", Page(new { Vendor_NO = N }))["data"]["items"];
            // Function codes come back with their names, in the order the two contacts were saved.
            Assert.Equal(new[] { "Product Manager", "Logistics" }, items.Select(i => (string)i["Function_Name"]));
            int id = (int)items[0]["ID"];
            // Updating the first contact's own row to function 0002 and a new mail is accepted;
            // the number check does not count the row being saved.
            Assert.Equal("Show_SaveOK", Msg(server.Post("BaseMLFB/Post_BaseMLFBVendorContactSave", new { ID = id, Vendor_NO = "V1" + N, Function = "0002", Vendor_Contact_Mail = "z@" + N })));
            Assert.Equal("z@" + N, (string)server.Get("BaseMLFB/Get_BaseMLFBVendorContact_Info?ID=" + id)["data"]["data"].Single()["Vendor_Contact_Mail"]);
            Assert.Equal(1, (int)server.Post("BaseMLFB/Post_BaseMLFBVendorContact_Del?Ids=" + id, new { })["data"]["data"]);
            Assert.Empty(server.Get("BaseMLFB/Get_BaseMLFBVendorContact_Info?ID=" + id)["data"]["data"]);
        }

        [Fact]
        public void New_MLFB_named_on_forms_is_listed_with_its_forms_until_registered()
        {
            string mlfb = "NEW" + N;
            // An offer, an order and a pre-order each name the same code, which is not yet
            // registered. Every form gets a new FORMID, so each save creates a new form.
            Assert.Equal("msg12", Msg(server.Post("Offer/Post_SaveOffer", new { offerInfo = new { FORMID = Guid.NewGuid() }, dtInfo = new[] { new { Mlfb = mlfb } } })));
            Assert.Equal("Success", Msg(server.Post("Order/Post_SaveOrder", new { orderInfo = new { FORMID = Guid.NewGuid() }, dtInfo = new[] { new { Mlfb = mlfb } } })));
            Assert.Equal("Save_Success", Msg(server.Post("PreOrder/Post_SavePre_Order", new { Pre_OrderInfo = new { FORMID = Guid.NewGuid(), Offer_No = "O" + N, Est_OI_Date = "2030-01-01", Est_Delivery_Date = "2030-02-01" }, dtInfo = new[] { new { MLFB = mlfb } } })));

            Assert.Equal("admin", (string)server.Post("BaseMLFB/Post_SearchNewMLFBManagementList", Page(new { Mlfb = mlfb }))["data"]["data"].Single()["Applicant"]);
            Assert.StartsWith("OFFER", (string)server.Post("BaseMLFB/Post_SearchNewMLFBOfferManagementList", Page(new { Mlfb = mlfb }))["data"]["dt"].Single()["Offer_NO"]);
            Assert.StartsWith("SPREM", (string)server.Post("BaseMLFB/Post_SearchNewMLFBOrderManagementList", Page(new { Mlfb = mlfb }))["data"]["data"].Single()["Order_NO"]);
            Assert.Equal("O" + N, (string)server.Post("BaseMLFB/Post_SearchNewMLFBPre_OrderManagementList", Page(new { Mlfb = mlfb }))["data"]["dt"].Single()["Offer_No"]);

            Assert.Equal("AddOK", Msg(server.Post("BaseMLFB/Post_BaseNewMLFBSave", new { Mlfb_Sort_Option = mlfb, Description = "registered", List_Price = 10, PG0 = "LV" })));
            Assert.Equal("AddOK", Msg(server.Post("BaseMLFB/Post_BaseNewMLFBSave", new { Mlfb_Sort_Option = mlfb, Description = "again", List_Price = 12, PG0 = "MV" })));
            // A code whose Z options come unsorted is the product of the sorted code.
            foreach (var z in new[] { "6EP" + N + "ZA01B02", "6EP" + N + "ZB02A01" })
                Assert.Equal("AddOK", Msg(server.Post("BaseMLFB/Post_BaseNewMLFBSave", new { Mlfb_Sort_Option = z, List_Price = 5 })));
            // Both orderings of the Z options led to a single detail row.
            Assert.Equal(1, (int)server.Post("BaseMLFB/Post_SearchBaseMLFBMDManagementList", Page(new { Mlfb_Sort_Option = "6EP" + N }))["data"]["PageParam"]["totalnum"]);
            // Once registered, the code leaves the new-MLFB list.
            Assert.Empty(server.Post("BaseMLFB/Post_SearchNewMLFBManagementList", Page(new { Mlfb = mlfb }))["data"]["data"]);
            var info = server.Get("BaseMLFB/Get_BaseMLFB_Info?Mlfb_Sort_Option=" + mlfb)["data"];
            Assert.Equal(12m, (decimal)info["MLFBInfo"]["List_Price"]);
            // The sales organisation was not sent, yet it is stored as 1001.
            Assert.Equal("1001", (string)info["MLFBInfo"]["Sales_Org"]);
            Assert.Equal("MV", (string)info["MLFBMDInfo"]["PG0"]);
            // For an organisation that has nothing compared, the material-change export still
            // holds its header row.
            Assert.Equal("物料编号,MLFB,字段名,SPR值,SAP值,比较时间", ServerFixture.Rows(PostFile("BaseMLFB/Post_BaseMLFBMaterialChange", new { Org1 = "0001", Org2 = "C" + N }))[0]);
        }

        [Fact]
        public void SGA_quota_screen_saves_uploads_refuses_repeats_lists_and_deletes()
        {
            Assert.Equal("Msg_Save_Success", Msg(server.Post("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecordSave", new { SGA_NO = "S1" + N, Buyer_NO = "B", MLFB = "M", Valid_Till = "2030-01-01", Description = "d" })));
            // SGA number, buyer and MLFB repeating an existing record are refused even though the
            // other fields are left out.
            Assert.Equal("Msg_QuotaRecord_Exist", Msg(server.Post("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecordSave", new { SGA_NO = "S1" + N, Buyer_NO = "B", MLFB = "M" })));
            string sheet = "SGA,Buyer,MLFB,Valid,Special,Description";
            // An upload of two new records reports Msg_New. The second row leaves the date and the
            // flag empty.
            Assert.Equal("Msg_New", Msg(Json(server.Upload("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecord_Upload", "sga.xlsx", ServerFixture.Xlsx(sheet, "S2" + N + ",B,M2,2031-01-01,Y,up2", "S3" + N + ",B,M3,,,up3")))));
            Assert.Equal("Msg_QuotaRecord_Exist", Msg(Json(server.Upload("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecord_Upload", "sga.xlsx", ServerFixture.Xlsx(sheet, "S4" + N + ",B,M,,,new", "S2" + N + ",B,M2,,,again")))));

            var rows = server.Post("BaseSGAQuotaRecord/Post_SearchBaseSGAQuotaRecordManagementList", Page(new { SGA_NO = N }, 10, "SGA_NO", "asc"))["data"]["data"];
            // The SGA filter matches S1, S2 and S3, sorted by number: the hand-saved "d" first,
            // then both uploaded rows.
            Assert.Equal(new[] { "d", "up2", "up3" }, rows.Select(r => (string)r["Description"]));
            Assert.Equal("2031-01-01", (string)rows[1]["Valid_Till"]);
            int id = (int)rows[0]["ID"];
            Assert.Equal("Msg_Save_Success", Msg(server.Post("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecordSave", new { ID = id, SGA_NO = "S1" + N, Buyer_NO = "B9", MLFB = "M" })));
            Assert.Equal("B9", (string)server.Get("BaseSGAQuotaRecord/Get_BaseSGAQuotaRecord_Info?ID=" + id)["data"]["data"].Single()["Buyer_NO"]);
            Assert.Equal(1, (int)server.Post("BaseSGAQuotaRecord/Post_BaseSGAQuotaRecord_Del?Ids=" + id, new { })["data"]["data"]);
            Assert.Empty(server.Get("BaseSGAQuotaRecord/Get_BaseSGAQuotaRecord_Info?ID=" + id)["data"]["data"]);
        }

        /// <summary>
        /// Builds a sold-to save with the given numbers of empty contact and sales entries, so
        /// tests can check how many of each are stored. Cusomer_NO is the field name the endpoint
        /// reads.
        /// </summary>
        object SoldTo(int id, string no, string cn, bool valid, int contacts, int sales) => new
        {
            BaseSoldToInfo = new { ID = id, Cusomer_NO = no, Company_Name_CN = cn, Company_Name_EN = "EN " + cn, Is_Valid = valid, Is_Distributor = true, Province = "BJ" },
            BaseSoldToContactInfo = new object[contacts].Select(_ => new { }), BaseSoldToSalesInfo = new object[sales].Select(_ => new { })
        };

        [Fact]
        public void Sold_to_screen_saves_with_contacts_and_sales_lists_reads_and_deletes_them_together()
        {
            // The first customer is valid with one contact and two sales entries; the second is
            // not valid and has none.
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(0, "1" + N, "售达一" + N, true, 1, 2))));
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(0, "2" + N, "售达二" + N, false, 0, 0))));
            // A customer number already stored is refused whatever the other fields hold.
            Assert.Equal("该客户号信息已存在", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(0, "1" + N, "x", true, 0, 0))));

            // The valid-only filter leaves just the first customer, so Single gives its id.
            var list = server.Post("BaseSoldTo/Post_SearchBaseSoldToManagementList", Page(new { Customer_NO = N, Is_Valid = "true" }))["data"]["list"];
            int id = (int)list.Single()["ID"];
            // The info endpoint puts its payload under a key named Login_ID, which holds the
            // customer, its contacts and its sales lists.
            var info = server.Get("BaseSoldTo/Get_BaseSoldTo_Info?ID=" + id)["data"]["Login_ID"];
            Assert.Equal("BJ", (string)info["baseSoldToInfo"]["Province"]);
            Assert.Single(info["baseSoldToContactInfoList"]);
            Assert.Equal(2, info["baseSoldToSalesInfoList"].Count());

            // The update sends no contacts and one sales entry. The stored lists are replaced, so
            // the contact list comes back empty and the sales list holds one entry.
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(id, "1" + N, "售达改" + N, true, 0, 1))));
            info = server.Get("BaseSoldTo/Get_BaseSoldTo_Info?ID=" + id)["data"]["Login_ID"];
            Assert.Equal("售达改" + N, (string)info["baseSoldToInfo"]["Company_Name_CN"]);
            Assert.Empty(info["baseSoldToContactInfoList"]);
            Assert.Single(server.Get("BaseSoldTo/Get_BaseSoldToSales_Info?CustomerNO=1" + N)["data"]["Login_ID"]["BasesoldToSalesInfoList"]);

            // Deleting the customer also removes its sales entries, so the sales lookup by number
            // then returns no values.
            Assert.Equal(1, (int)server.Post("BaseSoldTo/Post_BaseSoldTo_Del?Ids=" + id, new { })["data"]["id"]);
            Assert.False(server.Get("BaseSoldTo/Get_BaseSoldToSales_Info?CustomerNO=1" + N)["data"].HasValues);
        }

        [Fact]
        public void Regional_BA_screen_pads_customer_numbers_on_save_and_upload_lists_and_deletes()
        {
            // Two five-character customer numbers cut from N at offsets 0 and 1. As N is hex, both
            // hold only digits and A-F.
            string c1 = N.Substring(0, 5), c2 = N.Substring(1, 5);
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToBASave", new { BaseSoldToRegionalBAInfo = new { Cusomer_NO = c1, BA_Login_ID = "ba" + N, Description = "saved" } })));
            // The upload repeats c1, which is already saved, and adds c2. An empty exinfo means
            // both rows went through.
            var up = Json(server.Upload("BaseSoldTo/Post_UplaodBaseSoldToBA", "ba.xlsx", ServerFixture.Xlsx("Cusomer_NO,BA_Login_ID,Description", c1 + ",ba" + N + ",uploaded", c2 + ",ba" + N + ",second")));
            Assert.Equal("", (string)up["data"]["exinfo"]);

            var list = server.Post("BaseSoldTo/Post_SearchBaseSoldToRegionalBAList", Page(new { Login_ID = "ba" + N }))["data"]["list"];
            // Both numbers are stored left-padded with five zeros, e.g. a five-character c1
            // becomes ten characters. Only two rows exist, so the uploaded c1 row replaced the
            // saved one and did not add a second row.
            Assert.Equal(new[] { "00000" + c1, "00000" + c2 }, list.Select(r => (string)r["Cusomer_NO"]));
            // The c1 row now carries the uploaded description rather than the saved one.
            Assert.Equal("uploaded", (string)list[0]["Description"]);
            int id = (int)list[1]["ID"];
            // Updating by id sends the number in its padded form and moves the row to another BA
            // login.
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToBASave", new { BaseSoldToRegionalBAInfo = new { ID = id, Cusomer_NO = "00000" + c2, BA_Login_ID = "bb" + N } })));
            Assert.Equal("bb" + N, (string)server.Get("BaseSoldTo/Get_BaseSoldToRegionalBA_Info?ID=" + id)["data"]["Login_ID"]["model"]["BA_Login_ID"]);
            Assert.Equal(1, (int)server.Post("BaseSoldTo/Post_BaseSoldToRegionalBA_Del?Ids=" + id, new { })["data"]["id"]);
            Assert.False(server.Get("BaseSoldTo/Get_BaseSoldToRegionalBA_Info?ID=" + id)["data"].HasValues);
        }

        /// <summary>
        /// Builds one ship-to mapping for a customer in the given organisation; tel lets a test
        /// tell rows apart after an update.
        /// </summary>
        object ShipTo(int id, string customer, string code, string org2, string tel) => new
        {
            ID = id, Cusomer_NO = customer, Ship_To_Address_Code = code, Org1 = "0001", Org2 = org2, Ship_To_Name_CN = "收", Ship_To_Name_EN = "S",
            Ship_To_Address_CN = "地址", Ship_To_Address_EN = "Addr", Ship_To_Contact_Person = "P", Ship_To_Tel = tel
        };

        [Fact]
        public void Ship_to_mapping_screen_saves_mirrors_across_orgs_uploads_lists_and_deletes()
        {
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(0, "S" + N, "收货方" + N, true, 0, 0))));
            // Type 1 looks the number up as a sold-to customer and returns its Chinese name.
            Assert.Equal("收货方" + N, (string)server.Get("BaseSoldToShipToMapping/Get_BaseSoldToInfo?NO=S" + N + "&Type=1")["data"]["name_CN"]);
            // Saved with Is_Extend 0, this mapping stays in organisation 00010002 only.
            Assert.Equal("Save_Success", Msg(server.Post("BaseSoldToShipToMapping/Post_BaseSoldToShipToMappingSave?Is_Extend=0", ShipTo(0, "S" + N, "A1" + N, "00010002", "1"))));
            Assert.Equal("Save_Success", Msg(server.Post("BaseSoldToShipToMapping/Post_BaseSoldToShipToMappingSave?Is_Extend=1", ShipTo(0, "S" + N, "A2" + N, "00010001", "2"))));
            // Two uploaded mappings in 00010001. The last column marks the first row valid and the
            // second not, which come back as flag true and false.
            var up = Json(server.Upload("BaseSoldToShipToMapping/Post_BaseSoldToShipToMapping_Upload", "ship.xlsx",
                ServerFixture.Xlsx("客户,盘厂,名CN,名EN,代码,地址CN,地址EN,联系人,电话,有效", "S" + N + ",,收,S,U1" + N + ",地,Ad,P,3,是", "S" + N + ",,收,S,U2" + N + ",地,Ad,P,4,否"), new { Org1 = "0001", Org2 = "00010001" }));
            Assert.True((bool)up["mate"]["success"]);

            var rows = server.Post("BaseSoldToShipToMapping/Post_SearchBaseSoldToShipToMappingManagementList", Page(new { Cusomer_NO = "S" + N }, 10, "ID", "asc"))["data"]["data"];
            // Sorting by ID gives the save order. Each row is reduced to code without N,
            // organisation and flag, and the saved rows have no flag.
            Assert.Equal(new[] { "A1,00010002,", "A2,00010001,", "A2,00010003,", "U1,00010001,true", "U2,00010001,false" },
                rows.Select(r => ((string)r["Ship_To_Address_Code"]).Replace(N, "") + "," + r["Org2"] + "," + r["flag"]));
            Assert.Equal("收货方" + N, (string)rows[0]["Company_Name_CN"]);
            int id = (int)rows[1]["ID"];
            // Updating the 00010001 copy of A2 with tel 9 also changes its mirror: the lookup by
            // code returns two rows, both with 9.
            Assert.Equal("Save_Success", Msg(server.Post("BaseSoldToShipToMapping/Post_BaseSoldToShipToMappingSave?Is_Extend=1", ShipTo(id, "S" + N, "A2" + N, "00010001", "9"))));
            Assert.Equal(new[] { "9", "9" }, server.Get("BaseSoldToShipToMapping/Get_SearchHanaShipToInfoByCode?shiptocode=A2" + N)["data"]["data"].Select(r => (string)r["ShipToTel"]));
            Assert.Equal("9", (string)server.Get("BaseSoldToShipToMapping/Get_BaseSoldToShipToMapping_Info?ID=" + id)["data"]["data"].Single()["Ship_To_Tel"]);

            // All five ids in one call delete five rows, the mirror included.
            Assert.Equal(5, (int)server.Post("BaseSoldToShipToMapping/Post_BaseSoldToShipToMapping_Del?Ids=" + string.Join(",", rows.Select(r => r["ID"])), new { })["data"]["data"]);
            Assert.Empty(server.Get("BaseSoldToShipToMapping/Get_BaseSoldToShipToMapping_Info?ID=" + id)["data"]["data"]);
        }

        [Fact]
        public void Ship_to_upload_refuses_rows_without_customer_or_fields_and_codes_already_mapped()
        {
            const string head = "客户,盘厂,名CN,名EN,代码,地址CN,地址EN,联系人,电话,有效";
            // Sends the header plus the given rows to organisation R+N and returns the reply
            // message. Rows give customer, an empty second column, names, code, addresses,
            // contact, tel and the valid mark.
            string Upload(params string[] rows) => Msg(Json(server.Upload("BaseSoldToShipToMapping/Post_BaseSoldToShipToMapping_Upload", "ship.xlsx", ServerFixture.Xlsx(new[] { head }.Concat(rows).ToArray()), new { Org1 = "0001", Org2 = "R" + N })));
            Assert.Equal("操作成功", Msg(server.Post("BaseSoldTo/Post_BaseSoldToSave", SoldTo(0, "R" + N, "收" + N, true, 0, 0))));
            // A customer number not on file gets ODA_SCODE4.
            Assert.Equal("ODA_SCODE4", Upload("X" + N + ",,收,S,V1" + N + ",地,Ad,P,1,是"));
            // Two rows for the existing customer with codes V1 and V2 are answered with this
            // failure text.
            Assert.Equal("失败", Upload("R" + N + ",,收,S,V1" + N + ",地,Ad,P,1,是", "R" + N + ",,收,S,V2" + N + ",地,Ad,P,1,否"));
            // A row with no customer gets ODA_SCODE2, a different message from an unknown
            // customer.
            Assert.Equal("ODA_SCODE2", Upload(",,收,S,V3" + N + ",地,Ad,P,1,是"));
            // A row with the Chinese address empty gets Save_Fail.
            Assert.Equal("Save_Fail", Upload("R" + N + ",,收,S,V3" + N + ",,Ad,P,1,是"));
            Assert.Equal("ODA_SCODE5", Upload("R" + N + ",,收,S,V1" + N + ",地,Ad,P,1,是"));
            Assert.Equal("Upload_No2", Upload("R" + N + ",,收,S,V2" + N + ",地,Ad,P,1,是"));
        }

        [Fact]
        public void Transfer_hands_offers_to_another_user_and_reports_unknown_forms_and_kinds()
        {
            // Creates the user who will receive the offers; the empty role and area lists are
            // enough to save.
            Assert.Equal("successMessage012", Msg(server.Post("User/Post_UserSave", new { UserInfo = new { ID = 0, Login_ID = "tr" + N, User_Type = "1", Is_Valid = true }, UserRalate = new object[0], UserVbezs = new object[0] })));
            int to = (int)server.Get("User/Get_User_Info?Login_Id=tr" + N)["data"]["list"]["ID"];
            var forms = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // Two offers that both name TR+N, so the new-MLFB offer list can find them after the
            // transfer.
            foreach (var f in forms)
                Assert.Equal("msg12", Msg(server.Post("Offer/Post_SaveOffer", new { offerInfo = new { FORMID = f }, dtInfo = new[] { new { Mlfb = "TR" + N } } })));

            // Transfer type 2 with the two FORMIDs joined by a comma and the new user's numeric id
            // moves both offers at once.
            Assert.Equal("Transfer_Successful", Msg(server.Post("TransferManagement/Post_TransferManagementUp", new { transferType = "2", formID = string.Join(",", forms), applicantID = to.ToString() })));
            var offers = server.Post("BaseMLFB/Post_SearchNewMLFBOfferManagementList", Page(new { Mlfb = "TR" + N }))["data"]["dt"];
            // After the transfer, both offers show the new user as applicant and as creator.
            Assert.Equal(new[] { "tr" + N, "tr" + N }, offers.Select(o => (string)o["Applicant"]));
            Assert.All(offers, o => Assert.Equal(to, (int)o["Created_By"]));
            // Type 3 with an offer's form id fails with Transfer_Failed. A type outside the known
            // set, such as 9, fails with a different key.
            Assert.Equal("Transfer_Failed", Msg(server.Post("TransferManagement/Post_TransferManagementUp", new { transferType = "3", formID = forms[0].ToString(), applicantID = "1" })));
            Assert.Equal("DataTransfer_Failed", Msg(server.Post("TransferManagement/Post_TransferManagementUp", new { transferType = "9", formID = forms[0].ToString(), applicantID = "1" })));
        }

        [Fact]
        public void Sync_of_PAB_distributors_pairs_the_PAB_agreements_and_refuses_unknown_kinds()
        {
            // A new PAB agreement (type 0002) pairs factory FS+N with distributor DS+N, which the
            // sync reads.
            Assert.Equal("save_Msg", Msg(server.Post("BaseAgreement/Post_BaseAgreementSave", new { BaseAgreementInfo = new { Agreement_NO = "SY" + N, Factory_ID = "FS" + N, Dis_NO = "DS" + N, Request_Type_Code = "0002" }, BaseAgreementDetailInfo = new object[0], Type = "New" })));
            Assert.Equal("Synchronization_Successful", Msg(server.Get("SyncData/Get_Synchronize?syncType=PAB_DIS")));
            // After the sync, the PAB number FS+N lists exactly one distributor, the agreement's.
            var pair = server.Post("PabOrder/Post_Pab_Distributor_List", Page(new { PAB_NO = "FS" + N }))["data"]["table"].Single();
            Assert.Equal("DS" + N, (string)pair["Dis_NO"]);
            // The sync type is matched without regard to case, and running it again leaves a
            // single pair rather than a duplicate.
            Assert.Equal("Synchronization_Successful", Msg(server.Get("SyncData/Get_Synchronize?syncType=pab_dis")));
            Assert.Single(server.Post("PabOrder/Post_Pab_Distributor_List", Page(new { PAB_NO = "FS" + N }))["data"]["table"]);
            // An unknown sync type is reported by message rather than by an error status.
            Assert.Equal("Synchronization_Type_Error", Msg(server.Get("SyncData/Get_Synchronize?syncType=none")));
        }
    }
}
