/*
 * Drives the master-data endpoints over HTTP through the ServerFixture shared by the Server
 * collection, checking both the reply messages and the rows left behind. Each test gets its own
 * eight-character suffix u, written into every code, name or ID it creates, so searches by it see
 * only that test's rows in the shared database. Replies are JSON with the message under
 * mate.message and the payload under data, whose key differs by endpoint (List, rows, mainData,
 * dt, page and others). The screen tests follow one path: save two rows, save a repeat and expect
 * the repeat message, search, update one by ID, read it back, and delete both, expecting a count
 * of 2.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Master data I: the maintenance screens (search, save new and changed, read one, delete) of the
    // dictionary, cities and offices, branches, divisions, product groups, parameters, views and mails,
    // and the lookups beside them.
    [Collection("Server")]
    public class JobsMasterDataTests
    {
        /// <summary>
        /// One server and database serve every test class of the Server collection. xUnit hands the
        /// fixture in, and this class neither starts nor stops it.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// A new instance per test gives a new suffix: the first 8 of the 32 hex digits of a Guid
        /// in N format, such as "3f2a9c1b". Codes like "A" + u are therefore unlikely to clash
        /// across tests or runs.
        /// </summary>
        readonly string u = Guid.NewGuid().ToString("N").Substring(0, 8);
        public JobsMasterDataTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// Reads the message of the reply envelope. A reply without a mate object makes this throw
        /// rather than give null.
        /// </summary>
        static string Msg(JObject r) => (string)r["mate"]["message"];
        /// <summary>
        /// Wraps search criteria in the shape the list endpoints take: always page 1, with ten rows
        /// unless size is given.
        /// </summary>
        static object Page(object item, int size = 10) => new { PageParam = new { pageNum = 1, pageSize = size }, ItemParam = item };
        /// <summary>
        /// Delete endpoints take the IDs comma-separated in the query string and an empty body, so
        /// IDs 5 and 7 give url?Ids=5,7.
        /// </summary>
        JObject Del(string url, params JToken[] ids) => server.Post(url + "?Ids=" + string.Join(",", ids.Select(i => (string)i)), "");

        // Rows that other systems sync into the database (no screen writes them).
        static void Sync(string sql) => ServerFixture.Sql("SPR", sql);

        [Fact]
        public void Dictionary_screen_saves_searches_reads_and_deletes()
        {
            // Each dictionary row of this test has a type of its own, so the type alone filters
            // them.
            string type = "T" + u;
            Assert.Equal("Info_Dict_Save_Success", Msg(server.Post("Dictionary/Post_BaseDictionarySave", new { Type = type, Code = "A1", Name = "Alpha", Sort = 2 })));
            Assert.Equal("Info_Dict_Save_Success", Msg(server.Post("Dictionary/Post_BaseDictionarySave", new { Type = type, Code = "B1", Name = "Beta", Sort = 1 })));
            // Same type and Code A1 as the first save: a repeat of type and code is refused even
            // with another name.
            Assert.Equal("Error_Dict_Name_Exist", Msg(server.Post("Dictionary/Post_BaseDictionarySave", new { Type = type, Code = "A1", Name = "Other" })));
            // Sorted by Sort ascending, Beta (Sort 1) comes before Alpha (Sort 2), and the total
            // counts both.
            var list = server.Post("Dictionary/Post_SearchBaseDictionaryManagementList", new { PageParam = new { pageNum = 1, pageSize = 10, sortItem = "Sort", sortType = "asc" }, ItemParam = new { Type = type } })["data"];
            Assert.Equal(new[] { "Beta", "Alpha" }, list["list"].Select(r => (string)r["Name"]));
            Assert.Equal(2, (int)list["pageParam"]["totalnum"]);
            // list[1] is Alpha, given the order checked above.
            JToken alpha = list["list"][1];
            // Passing the ID turns the save into an update of that row.
            Assert.Equal("Info_Dict_Save_Success", Msg(server.Post("Dictionary/Post_BaseDictionarySave", new { ID = (int)alpha["ID"], Type = type, Code = "A1", Name = "Alpha2", Sort = 2 })));
            var info = server.Get("Dictionary/Get_BaseDictionary_Info?ID=" + alpha["ID"])["data"]["data"][0];
            Assert.Equal("Alpha2", (string)info["Name"]);
            // Org1 and Create_On were never sent; the server fills Org1 with 0001 and sets the
            // creation time.
            Assert.Equal("0001", (string)info["Org1"]);
            Assert.True(((DateTime)info["Create_On"]).Year > 2000);
            Assert.Contains(type, server.Get("Dictionary/Get_DictionaryType")["data"]["data"].Select(t => (string)t));
            // Code=A finds A1 but not B1, so the code filter matches part of the code.
            Assert.Equal("Alpha2", (string)server.Get("Dictionary/Get_DictionaryByType?Type=" + type + "&Code=A")["data"].Single()["Name"]);
            // Names come back in Sort order, with Alpha's new name.
            Assert.Equal(new[] { "Beta", "Alpha2" }, server.Get("Dictionary/Get_DictionaryNameByType?Type=" + type)["data"].Select(t => (string)t));
            // Both IDs go in one call, and data.del gives how many rows were removed.
            Assert.Equal(2, (int)Del("Dictionary/Post_BaseDictionary_Del", list["list"][0]["ID"], alpha["ID"])["data"]["del"]);
            // A read of a deleted ID gives an empty data array, not an error.
            Assert.Empty(server.Get("Dictionary/Get_BaseDictionary_Info?ID=" + alpha["ID"])["data"]["data"]);
        }

        [Fact]
        public void Dictionary_lookups_read_orgs_companies_offices_and_any_table()
        {
            // Org 0001 is shown as SPR in the Org1 list.
            Assert.Equal("SPR", (string)server.Get("Dictionary/Get_Org1ListData")["data"]["data"].Single(o => (string)o["Code"] == "0001")["Display"]);
            // Get_Org2ListData and Get_Org2 take an Org1 code, and each Org2 code returned begins
            // with it.
            Assert.Contains("00010001", server.Get("Dictionary/Get_Org2ListData?Code=0001")["data"]["data"].Select(o => (string)o["Code"]));
            Assert.All(server.Get("Dictionary/Get_Org2?Code=0001")["data"], o => Assert.StartsWith("0001", (string)o["Code"]));
            // A sold-to customer saved with empty contact and sales lists then shows in the
            // company list.
            server.Post("BaseSoldTo/Post_BaseSoldToSave", new { BaseSoldToInfo = new { Cusomer_NO = "C" + u }, BaseSoldToContactInfo = new object[0], BaseSoldToSalesInfo = new object[0] });
            Assert.Contains("C" + u, server.Get("Dictionary/Get_Company")["data"]["data"].Select(c => (string)c["Cusomer_NO"]));
            // The main office M+u is a MAIN_OFFICE dictionary entry, and region R+u is tied to it
            // through the main office region screen.
            server.Post("Dictionary/Post_BaseDictionarySave", new { Type = "MAIN_OFFICE", Code = "M" + u, Name = "Office " + u });
            server.Post("BaseCity/Post_BaseMRSave", new { Region_ID = "R" + u, Main_Office_ID = "M" + u, Org1 = "0001", Org2 = "00010001" });
            // X finds no office, so only the office of R+u comes back.
            Assert.Equal("Office " + u, (string)server.Get("Dictionary/Get_MainOfficeByRegion?RegionCode=X,R" + u)["data"]["data"].Single()["Name"]);
            // The where argument carries its own where keyword. It is URL-escaped because it holds
            // quotes, spaces and an equals sign.
            var rows = server.Get("Dictionary/Get_GeneralDBData?cells=Code,Name&tablename=Base_Dictionary&where=" + Uri.EscapeDataString("where Type='MAIN_OFFICE' and Code='M" + u + "'"))["data"]["data"];
            Assert.Equal("Office " + u, (string)rows.Single()["Name"]);
        }

        [Fact]
        public void Dictionary_by_type_needs_a_type_and_marks_the_special_agreement_off_for_sales_types_000x()
        {
            // An empty Type is refused with Error_Parameter by both lookups.
            Assert.Equal("Error_Parameter", Msg(server.Get("Dictionary/Get_DictionaryByType?Type=")));
            Assert.Equal("Error_Parameter", Msg(server.Get("Dictionary/Get_DictionaryNameByType?Type=")));
            var special = server.Get("Dictionary/Get_DictionaryByType?Type=SPECIAL_AGGR_NO")["data"];
            // Under SPECIAL_AGGR_NO, code 0001 comes back with Is_Valid false and code 0002 with
            // true.
            Assert.False((bool)special.Single(d => (string)d["Code"] == "0001")["Is_Valid"]);
            Assert.True((bool)special.Single(d => (string)d["Code"] == "0002")["Is_Valid"]);
        }

        [Fact]
        public void Synced_lists_filter_sort_page_and_name_their_codes()
        {
            // Base_City and Base_Province take their values by column position. Of the three DI
            // rows, 1 and 2 are in region R+u and 3 is in Other; only row 1 has a city and the
            // login admin.
            Sync($@"insert into Base_City values ('C{u}','P{u}','Wuhan'); insert into Base_Province values ('P{u}','Hubei');
insert into Base_Branch(Level_4_Code, Level_4_CN, Level_4_EN) values ('L{u}', '北区', 'North');
insert into Base_DI_Basic_Info(ID, Di_Name_Cn, Tip_Di_Number, Region_Code, Registration_City_Code, Duty_Saler_ID, Status) values (1, 'DA', 'T{u}1', 'R{u}', 'C{u}', 'admin', '1'), (2, 'DB', 'T{u}2', 'R{u}', '', 'x', '0'), (3, 'DC', 'T{u}3', 'Other', '', 'x', '0');
insert into Base_PAB_Basic_Info(ID, PAB_NO, PAB_Name_CN, Office_Code, City_Code, Duty_Sales_ID, Status) values (1, 'P{u}1', 'PA', 'M1', 'C{u}', 'admin', '1'), (2, 'P{u}2', 'PB', 'M2', '', 'admin', '1');
insert into Base_OEM_List(NO, OEM_NO, OEM_Name_CN, Level_4_Code, OEM_Province, OEM_City, Sales_Login_ID, Status) values ('2', 'O{u}', 'OA', 'L{u}', 'P{u}', 'C{u}', 'admin,nobody', 1), ('1', 'O{u}', 'OB', '', '', '', 'nobody', 1);
insert into Base_Region_Code(Customer_NO, License_NO) values ('K{u}', 'L1'), ('K{u}', 'L2');
insert into Base_Branch_Code(Customer_NO, FYear_Code, Start_Date, End_Date) values ('K{u}', 'FY24', '2024-01-01', '2024-12-31'), ('K{u}', 'FY25', '2025-01-01', '2025-12-31')");
            // Region R+u matches DI rows 1 and 2, so the total is 2. With page size 1 and
            // Tip_Di_Number descending, the one row shown is T+u+2.
            var di = server.Post("BaseAuto/Post_BaseDIBasicInfoList", new { PageParam = new { pageNum = 1, pageSize = 1, sortItem = "Tip_Di_Number", sortType = "desc" }, ItemParam = new { Region = "R" + u } })["data"];
            Assert.Equal(2, (int)di["total"]["totalnum"]);
            Assert.Equal("T" + u + "2", (string)di["rows"].Single()["Tip_Di_Number"]);
            // Code T+u fits all three rows, and city C+u leaves only row 1. Its city code and
            // login admin are turned into the names Wuhan and 管理员.
            di = server.Post("BaseAuto/Post_BaseDIBasicInfoList", Page(new { Code = "T" + u, city = "C" + u }))["data"]["rows"].Single();
            Assert.Equal("Wuhan", (string)di["CityName"]);
            Assert.Equal("管理员", (string)di["Duty_Saler_Name"]);
            // Office M1 leaves PAB row 1, whose city code gives Wuhan.
            var pab = server.Post("BaseAuto/Post_BasePABBasicInfoList", Page(new { PAB_NO = "P" + u, Office = "M1" }))["data"]["rows"].Single();
            Assert.Equal("Wuhan", (string)pab["CityName"]);
            var oem = server.Post("BaseAuto/Post_BaseOEMList", Page(new { OEM_NO = "O" + u }))["data"]["rows"];
            // OB, whose NO is '1', comes before OA, whose NO is '2', though OA was inserted first.
            Assert.Equal(new[] { "OB", "OA" }, oem.Select(r => (string)r["OEM_Name_CN"]));
            // Row OA has its codes turned into names: the logins admin,nobody give 管理员, and P+u,
            // C+u and L+u give Hubei, Wuhan and 北区.
            Assert.Equal(new[] { "管理员", "Hubei", "Wuhan", "北区" }, new[] { "UserName", "ProviniceName", "CityName", "BranchNameCN" }.Select(k => (string)oem[1][k]));
            // Both region codes of customer K+u come back.
            Assert.Equal(2, server.Post("BaseAuto/Post_BaseRegionCodeList", Page(new { Customer_NO = "K" + u }))["data"]["rows"].Count());
            // Start_Date_Sart 2025-01-01 keeps FY25, which starts that day, and drops FY24, which
            // starts a year before.
            var branchCodes = server.Post("BaseAuto/Post_BaseBranchCodeList", Page(new { Customer_NO = "K" + u, Start_Date_Sart = "2025-01-01" }))["data"]["rows"];
            Assert.Equal("FY25", (string)branchCodes.Single()["FYear_Code"]);
            // These two lookups give a bare JSON string with no envelope, so the raw body is
            // compared with its quotes. The logins nobody,admin yield the name of admin alone.
            Assert.Equal("\"管理员\"", server.Raw(System.Net.Http.HttpMethod.Get, "BaseAuto/GetUserName?login_id=nobody,admin").Content.ReadAsStringAsync().Result);
            // Reads the dictionary name of code 0004 under MAIL_CATEGORY as a bare JSON string.
            Assert.Equal("\"Delegation\"", server.Raw(System.Net.Http.HttpMethod.Get, "BaseAuto/GetDictionaryName?Type=MAIL_CATEGORY&code=0004").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void City_OM_screen_saves_searches_reads_and_deletes()
        {
            // mes_dataOperate_true is this screen's success message.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCityOMSave", new { City_Code = "A" + u, Org1 = "0001", Org2 = "00010001", OM = "admin" })));
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCityOMSave", new { City_Code = "B" + u, Org1 = "0001", Org2 = "00010001", OM = "admin" })));
            // Saving city B+u a second time gives sys_DataRepeat_Error, and the search below still
            // finds only two rows.
            Assert.Equal("sys_DataRepeat_Error", Msg(server.Post("BaseCity/Post_BaseCityOMSave", new { City_Code = "B" + u, Org1 = "0001", Org2 = "00010001", OM = "admin" })));
            // City_Code u matches both A+u and B+u by part of the code, and the OM login admin is
            // named 管理员.
            var list = server.Post("BaseCity/Post_SearchBaseCityOMManagementList", Page(new { City_Code = u, OM = "admin" }))["data"]["List"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["City_Code"]));
            Assert.Equal("管理员", (string)list[0]["OM_Name"]);
            // The update by ID renames B+u to C+u.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCityOMSave", new { ID = (int)list[1]["ID"], City_Code = "C" + u, Org1 = "0001", Org2 = "00010001", OM = "admin" })));
            var row = server.Get("BaseCity/Get_BaseCityOM_Info?ID=" + list[1]["ID"])["data"]["Record"].Single();
            Assert.Equal("C" + u, (string)row["City_Code"]);
            Assert.True(((DateTime)row["Create_On"]).Year > 2000);
            // data.Record holds the count of deleted rows here.
            Assert.Equal(2, (int)Del("BaseCity/Post_BaseCityOM_Del", list[0]["ID"], list[1]["ID"])["data"]["Record"]);
        }

        [Fact]
        public void City_main_office_screen_saves_searches_reads_and_deletes()
        {
            server.Post("Dictionary/Post_BaseDictionarySave", new { Type = "MAIN_OFFICE", Code = "M" + u, Name = "Office " + u });
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCMSave", new { City_Code = "A" + u, Main_Office_ID = "M" + u, Org1 = "0001", Org2 = "00010001" })));
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCMSave", new { City_Code = "B" + u, Main_Office_ID = "M" + u, Org1 = "0001", Org2 = "00010001" })));
            // The repeat is found even with Org1 left out of the body.
            Assert.Equal("sys_DataRepeat_Error", Msg(server.Post("BaseCity/Post_BaseCMSave", new { City_Code = "B" + u, Main_Office_ID = "M" + u, Org2 = "00010001" })));
            var list = server.Post("BaseCity/Post_SearchBaseCMManagementList", Page(new { Main_Office_ID = "M" + u, Org1 = "0001" }))["data"]["List"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["City_Code"]));
            // Main_Office_Name comes from the MAIN_OFFICE entry saved above.
            Assert.Equal("Office " + u, (string)list[0]["Main_Office_Name"]);
            // The update moves A+u to office N+u, which has no dictionary entry; the read shows
            // the stored ID.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseCMSave", new { ID = (int)list[0]["ID"], City_Code = "A" + u, Main_Office_ID = "N" + u, Org1 = "0001", Org2 = "00010001" })));
            Assert.Equal("N" + u, (string)server.Get("BaseCity/Get_BaseCM_Info?ID=" + list[0]["ID"])["data"]["Record"].Single()["Main_Office_ID"]);
            Assert.Equal(2, (int)Del("BaseCity/Post_BaseCM_Del", list[0]["ID"], list[1]["ID"])["data"]["Record"]);
        }

        [Fact]
        public void Main_office_region_screen_saves_searches_reads_and_deletes()
        {
            // Two offices under one region are both accepted; only the same region and office pair
            // is a repeat.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSave", new { Region_ID = "R" + u, Main_Office_ID = "A" + u, Org1 = "0001", Org2 = "00010001", RGM = "admin" })));
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSave", new { Region_ID = "R" + u, Main_Office_ID = "B" + u, Org1 = "0001", Org2 = "00010001" })));
            Assert.Equal("sys_DataRepeat_Error", Msg(server.Post("BaseCity/Post_BaseMRSave", new { Region_ID = "R" + u, Main_Office_ID = "B" + u, Org2 = "00010001" })));
            var list = server.Post("BaseCity/Post_SearchBaseMRManagementList", Page(new { Region_ID = "R" + u, Org1 = "0001" }))["data"]["List"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["Main_Office_ID"]));
            // RGM is stored and read back as the login, not as a name.
            Assert.Equal("admin", (string)list[0]["RGM"]);
            // The update by ID adds RBD to office B+u.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSave", new { ID = (int)list[1]["ID"], Region_ID = "R" + u, Main_Office_ID = "B" + u, Org1 = "0001", Org2 = "00010001", RBD = "admin" })));
            Assert.Equal("admin", (string)server.Get("BaseCity/Get_BaseMR_Info?ID=" + list[1]["ID"])["data"]["Record"].Single()["RBD"]);
            Assert.Equal(2, (int)Del("BaseCity/Post_BaseMR_Del", list[0]["ID"], list[1]["ID"])["data"]["Record"]);
        }

        [Fact]
        public void Main_office_region_DG_screen_saves_searches_reads_lists_by_region_and_deletes()
        {
            // Here the regions differ: R+u for A+u and S+u for B+u.
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSaveDG", new { Region_ID = "R" + u, Main_Office_ID = "A" + u, Office_Approver = "admin" })));
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSaveDG", new { Region_ID = "S" + u, Main_Office_ID = "B" + u })));
            Assert.Equal("sys_DataRepeat_Error", Msg(server.Post("BaseCity/Post_BaseMRSaveDG", new { Region_ID = "S" + u, Main_Office_ID = "B" + u })));
            // Main_Office_ID u matches A+u and B+u by part.
            var list = server.Post("BaseCity/Post_SearchBaseMRManagementListDG", Page(new { Main_Office_ID = u }))["data"]["List"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["Main_Office_ID"]));
            Assert.Equal("admin", (string)list[0]["Office_Approver"]);
            // Get_MainOfficeByRegionID takes several comma-separated regions: R+u and S+u give
            // both rows, and S+u alone gives B+u.
            Assert.Equal(2, server.Get("BaseCity/Get_MainOfficeByRegionID?Region_ID=R" + u + ",S" + u)["data"]["Record"].Count());
            Assert.Equal("B" + u, (string)server.Get("BaseCity/Get_MainOfficeByRegionID?Region_ID=S" + u)["data"]["Record"].Single()["Main_Office_ID"]);
            Assert.Equal("mes_dataOperate_true", Msg(server.Post("BaseCity/Post_BaseMRSaveDG", new { ID = (int)list[1]["ID"], Region_ID = "S" + u, Main_Office_ID = "B" + u, RBD = "admin" })));
            // The DG read shows the RBD set by the update.
            Assert.Equal("admin", (string)server.Get("BaseCity/Get_BaseMR_InfoDG?ID=" + list[1]["ID"])["data"]["Record"].Single()["RBD"]);
            Assert.Equal(2, (int)Del("BaseCity/Post_BaseMR_DelDG", list[0]["ID"], list[1]["ID"])["data"]["Record"]);
        }

        [Fact]
        public void Branch_screen_saves_searches_reads_and_deletes()
        {
            // Builds a branch body. An ID of 0 makes a new row; another ID updates that row.
            object Branch(string code, string label, int id = 0) => new { ID = id, Org1 = "0001", Org2 = "00010001", Level_1 = "L" + u, Level_4_Code = code, Level_4_CN = code, Level_4_EN = code, Project_Special_Label = label };
            Assert.Equal("base_SAVE_SUCCESS", Msg(server.Post("BaseBranch/Post_BaseBranchSave", Branch("A" + u, "Key"))));
            Assert.Equal("base_SAVE_SUCCESS", Msg(server.Post("BaseBranch/Post_BaseBranchSave", Branch("B" + u, null))));
            // A second identical B+u branch gives Data_ALREADY_EXIST.
            Assert.Equal("Data_ALREADY_EXIST", Msg(server.Post("BaseBranch/Post_BaseBranchSave", Branch("B" + u, null))));
            var list = server.Post("BaseBranch/Post_SearchBaseBranchManagementList", Page(new { Level_1 = "l" + u }))["data"]["rows"];   // case ignored
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["Level_4_CN"]));
            Assert.Equal("A" + u, (string)list[0]["Level_4_Code"]);
            // a branch without a label is left out of a search by label, as SQL leaves out NULL
            Assert.Equal("A" + u, (string)server.Post("BaseBranch/Post_SearchBaseBranchManagementList", Page(new { Level_1 = "L" + u, Project_Special_Label = "Key" }))["data"]["rows"].Single()["Level_4_CN"]);
            // Updating B+u by its own ID is not a repeat of itself, and it gives the row the label
            // Key.
            Assert.Equal("base_SAVE_SUCCESS", Msg(server.Post("BaseBranch/Post_BaseBranchSave", Branch("B" + u, "Key", (int)list[1]["ID"]))));
            // This read puts the row under data.date.
            var row = server.Get("BaseBranch/Get_BaseBranch_Info?ID=" + list[1]["ID"])["data"]["date"].Single();
            Assert.Equal("Key", (string)row["Project_Special_Label"]);
            // data.result gives the count deleted.
            Assert.Equal(2, (int)Del("BaseBranch/Post_BaseBranch_Del", list[0]["ID"], list[1]["ID"])["data"]["result"]);
        }

        [Fact]
        public void Branch_upload_inserts_the_rows_of_the_xlsx_under_org_QQ()
        {
            // Builds the workbook in memory with NPOI: a header row, then two branches under Level
            // 1 U+u, only the first with a label.
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            string[][] cells = {
                new[] { "BU-Level 1", "BU-Level 2", "BU-Level 3", "L4_Code(Brirenia Added)", "BU-Level 4 CN", "BU-Level 4 EN", "Project Special label" },
                new[] { "U" + u, "L2", "L3", "X1", "东区", "East", "Key" },
                new[] { "U" + u, "L2", "L3", "X2", "西区", "West", "" } };
            for (int r = 0; r < cells.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < cells[r].Length; c++) row.CreateCell(c).SetCellValue(cells[r][c]);
            }
            var xlsx = new MemoryStream();
            // Write serialises the workbook into the stream, and ToArray takes all its bytes
            // whatever the stream position.
            book.Write(xlsx);
            // The file goes up as branches.xlsx. Only the status is checked here; the rows are
            // checked through the search.
            Assert.True(server.Upload("BaseBranch/Post_BaseBranch_Upload", "branches.xlsx", xlsx.ToArray()).IsSuccessStatusCode);
            // The uploaded rows are found with Org1 and Org2 QQ, not the org the other tests use.
            var rows = server.Post("BaseBranch/Post_SearchBaseBranchManagementList", Page(new { Level_1 = "U" + u, Org1 = "QQ", Org2 = "QQ" }))["data"]["rows"];
            // East and West come back in that order, as in the sheet.
            Assert.Equal(new[] { "East", "West" }, rows.Select(r => (string)r["Level_4_EN"]));
            Assert.Equal("Key", (string)rows[0]["Project_Special_Label"]);
            // The second column of the sheet lands in Level_2.
            Assert.Equal("L2", (string)rows[0]["Level_2"]);
        }

        [Fact]
        public void Division_screen_saves_searches_reads_and_deletes()
        {
            // Message_12 is this screen's save success, and two PG0 values share PG3 G1 without
            // conflict.
            Assert.Equal("Message_12", Msg(server.Post("Division/Post_BaseDivisionSave", new { PG0 = "A" + u, PG3 = "G1", Org1 = "0001", Org2 = "00010001" })));
            Assert.Equal("Message_12", Msg(server.Post("Division/Post_BaseDivisionSave", new { PG0 = "B" + u, PG3 = "G1", Org1 = "0001", Org2 = "00010001" })));
            // PG0 A+u again, now with G2, is refused with Message_37, so a repeat PG0 is refused
            // even with another PG3.
            Assert.Equal("Message_37", Msg(server.Post("Division/Post_BaseDivisionSave", new { PG0 = "A" + u, PG3 = "G2", Org1 = "0001", Org2 = "00010001" })));
            // PG0 u matches both rows by part, and Org1 0001 keeps them.
            var list = server.Post("Division/Post_SearchBaseDivisionManagementList", Page(new { PG0 = u, Org1 = "0001" }))["data"]["rows"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["PG0"]));
            // an unchanged row is no repeat of itself; a changed PG3 saves
            var same = new { ID = (int)list[0]["ID"], PG0 = "A" + u, PG3 = "G1", Org1 = "0001", Org2 = "00010001" };
            Assert.Equal("Message_12", Msg(server.Post("Division/Post_BaseDivisionSave", same)));
            // Projection initializers copy ID, PG0, Org1 and Org2 from same; only PG3 changes.
            Assert.Equal("Message_12", Msg(server.Post("Division/Post_BaseDivisionSave", new { same.ID, same.PG0, PG3 = "G2", same.Org1, same.Org2 })));
            Assert.Equal("G2", (string)server.Get("Division/Get_BaseDivision_Info?ID=" + list[0]["ID"])["data"]["DivisionInfo"].Single()["PG3"]);
            // data.nResult gives the count deleted.
            Assert.Equal(2, (int)Del("Division/Post_BaseDivision_Del", list[0]["ID"], list[1]["ID"])["data"]["nResult"]);
        }

        [Fact]
        public void Product_group_screen_saves_searches_reads_and_deletes()
        {
            // This screen posts to Post_BaseDivisionSave under ProductGroup, and
            // Message_Save_Right is its success.
            Assert.Equal("Message_Save_Right", Msg(server.Post("ProductGroup/Post_BaseDivisionSave", new { PG3 = "A" + u })));
            Assert.Equal("Message_Save_Right", Msg(server.Post("ProductGroup/Post_BaseDivisionSave", new { PG3 = "B" + u })));
            // A second A+u is refused with Message_ExistPG3.
            Assert.Equal("Message_ExistPG3", Msg(server.Post("ProductGroup/Post_BaseDivisionSave", new { PG3 = "A" + u })));
            var list = server.Post("ProductGroup/Post_SearchBaseProductGroupManagementList", Page(new { PG3 = u }))["data"]["mainData"];
            Assert.Equal(new[] { "A" + u, "B" + u }, list.Select(r => (string)r["PG3"]));
            // The lower-case a+u finds A+u alone, so the filter ignores case and leaves B+u out.
            Assert.Equal("A" + u, (string)server.Post("ProductGroup/Post_SearchBaseProductGroupManagementList", Page(new { PG3 = "a" + u }))["data"]["mainData"].Single()["PG3"]);
            // Saving B+u unchanged by its own ID succeeds, so the repeat check leaves out the row
            // itself.
            Assert.Equal("Message_Save_Right", Msg(server.Post("ProductGroup/Post_BaseDivisionSave", new { ID = (int)list[1]["ID"], PG3 = "B" + u })));
            // The rename to C+u by ID is read back below.
            Assert.Equal("Message_Save_Right", Msg(server.Post("ProductGroup/Post_BaseDivisionSave", new { ID = (int)list[1]["ID"], PG3 = "C" + u })));
            Assert.Equal("C" + u, (string)server.Get("ProductGroup/Get_BaseProductGroup_Info?ID=" + list[1]["ID"])["data"]["value"].Single()["PG3"]);
            Assert.Equal(2, (int)Del("ProductGroup/Post_BaseProductGroup_Del", list[0]["ID"], list[1]["ID"])["data"]["value"]);
        }

        [Fact]
        public void System_parameter_screen_saves_searches_reads_and_deletes()
        {
            string cat = "W" + u;
            // 保存成功 is the success message here.
            Assert.Equal("保存成功", Msg(server.Post("BaseSysParameter/Post_BaseSysParameterSave", new { Org1 = "0001", Org2 = "00010001", WF_Category = cat, Para_Name = "P" + u, Para_Value = "1" })));
            // The second category is cat with a trailing space, under Org2 00010003.
            Assert.Equal("保存成功", Msg(server.Post("BaseSysParameter/Post_BaseSysParameterSave", new { Org1 = "0001", Org2 = "00010003", WF_Category = cat + " ", Para_Name = "Q" + u, Para_Value = "2" })));
            // Org2, category and name as in the first save give the repeat message 已经存在记录.
            Assert.Equal("已经存在记录", Msg(server.Post("BaseSysParameter/Post_BaseSysParameterSave", new { Org1 = "0001", Org2 = "00010001", WF_Category = cat, Para_Name = "P" + u, Para_Value = "1" })));
            // categories that differ only by trailing spaces are one entry of the drop-down
            Assert.Single(server.Get("BaseSysParameter/Get_SysParameterDropDown")["data"], c => (string)c["WF_Category"] == cat);
            // ... and the filter by the entry finds both, as = ignores trailing spaces
            Assert.Equal(2, server.Post("BaseSysParameter/Post_SearchBaseSysParameterManagementList", Page(new { WF_Category = cat }))["data"]["dt"].Count());
            // Adding Org2 00010001 narrows the two rows to P+u.
            var search = server.Post("BaseSysParameter/Post_SearchBaseSysParameterManagementList", Page(new { Org2 = "00010001", WF_Category = cat }))["data"];
            var row = search["dt"].Single();
            Assert.Equal("P" + u, (string)row["Para_Name"]);
            Assert.Equal("保存成功", Msg(server.Post("BaseSysParameter/Post_BaseSysParameterSave", new { ID = (int)row["ID"], Org1 = "0001", Org2 = "00010001", WF_Category = cat, Para_Name = "P" + u, Para_Value = "9" })));
            // The read takes a parameter name as well as an ID.
            Assert.Equal("9", (string)server.Get("BaseSysParameter/Get_BaseSysParameter_Info?paraName=P" + u)["data"]["infoList"].Single()["Para_Value"]);
            var other = server.Get("BaseSysParameter/Get_BaseSysParameter_Info?paraName=Q" + u)["data"]["infoList"].Single();
            Assert.Equal("Q" + u, (string)server.Get("BaseSysParameter/Get_BaseSysParameter_Info?ID=" + other["ID"])["data"]["infoList"].Single()["Para_Name"]);
            // With neither ID nor paraName the read gives 保存数据为null.
            Assert.Equal("保存数据为null", Msg(server.Get("BaseSysParameter/Get_BaseSysParameter_Info")));
            // data.row gives the count deleted.
            Assert.Equal(2, (int)Del("BaseSysParameter/Post_BaseSysParameter_Del", row["ID"], other["ID"])["data"]["row"]);
        }

        [Fact]
        public void View_management_screen_saves_searches_reads_and_deletes()
        {
            // InsertSuccess is the success message of this screen.
            Assert.Equal("InsertSuccess", Msg(server.Post("BaseViewManagement/Post_BaseViewManagementSave", new { User_ID = "A" + u, Org1 = "0001", Org2 = "00010001", Region = "R1" })));
            Assert.Equal("InsertSuccess", Msg(server.Post("BaseViewManagement/Post_BaseViewManagementSave", new { User_ID = "B" + u, Org1 = "0001", Org2 = "00010001" })));
            // A second save of user B+u is refused with UpdateFail.
            Assert.Equal("UpdateFail", Msg(server.Post("BaseViewManagement/Post_BaseViewManagementSave", new { User_ID = "B" + u, Org1 = "0001", Org2 = "00010001" })));
            var a = server.Post("BaseViewManagement/Post_SearchBaseViewManagementList", Page(new { User_ID = "A" + u, Org1 = "0001", Org2 = "00010001" }))["data"]["page"].Single();
            var b = server.Post("BaseViewManagement/Post_SearchBaseViewManagementList", Page(new { User_ID = "B" + u, Org1 = "0001", Org2 = "00010001" }))["data"]["page"].Single();
            // An update by ID also reports InsertSuccess.
            Assert.Equal("InsertSuccess", Msg(server.Post("BaseViewManagement/Post_BaseViewManagementSave", new { ID = (int)a["ID"], User_ID = "A" + u, Org1 = "0001", Org2 = "00010001", Region = "R2" })));
            // The row read back carries Region R2 and still has its creation time.
            var row = server.Get("BaseViewManagement/Get_BaseViewManagement_Info?ID=" + a["ID"])["data"]["Base_View_Management"].Single();
            Assert.Equal("R2", (string)row["Region"]);
            Assert.True(((DateTime)row["Create_On"]).Year > 2000);
            // data.obj gives the count deleted.
            Assert.Equal(2, (int)Del("BaseViewManagement/Post_BaseViewManagement_Del", a["ID"], b["ID"])["data"]["obj"]);
        }

        [Fact]
        public void Mail_screen_saves_searches_reads_and_deletes()
        {
            // Tip12 is success here, and the first mail has a subject and is enabled.
            Assert.Equal("Tip12", Msg(server.Post("BaseMail/Post_BaseMailSave", new { Mail_Category = "M" + u, Mail_Sub_Category = "1", Mail_Subject = "Hello", Is_Enable = true, Org1 = "0001", Org2 = "00010001" })));
            Assert.Equal("Tip12", Msg(server.Post("BaseMail/Post_BaseMailSave", new { Mail_Category = "M" + u, Mail_Sub_Category = "2", Org1 = "0001", Org2 = "00010001" })));
            // Category M+u with sub-category 2 again, and no orgs, is refused with Tip37.
            Assert.Equal("Tip37", Msg(server.Post("BaseMail/Post_BaseMailSave", new { Mail_Category = "M" + u, Mail_Sub_Category = "2" })));
            var list = server.Post("BaseMail/Post_SearchBaseMailManagementList", Page(new { Mail_Category = "M" + u, Org2 = "00010001" }))["data"]["List"];
            // Sub-category 1 comes before 2.
            Assert.Equal(new[] { "1", "2" }, list.Select(r => (string)r["Mail_Sub_Category"]));
            Assert.Equal("Hello", (string)list[0]["Mail_Subject"]);
            // The update by ID changes the subject to Hi.
            Assert.Equal("Tip12", Msg(server.Post("BaseMail/Post_BaseMailSave", new { ID = (int)list[0]["ID"], Mail_Category = "M" + u, Mail_Sub_Category = "1", Mail_Subject = "Hi", Is_Enable = true, Org1 = "0001", Org2 = "00010001" })));
            var row = server.Get("BaseMail/Get_BaseMail_Info?ID=" + list[0]["ID"])["data"]["Info"].Single();
            Assert.Equal("Hi", (string)row["Mail_Subject"]);
            Assert.True(((DateTime)row["Create_On"]).Year > 2000);
            // data.ig gives the count deleted.
            Assert.Equal(2, (int)Del("BaseMail/Post_BaseMail_Del", list[0]["ID"], list[1]["ID"])["data"]["ig"]);
        }

        [Fact]
        public void Saves_without_a_body_get_their_message()
        {
            // Messages pair with the URLs below by position: the dictionary save gives
            // Info_VCBProcess_NoAuth, the four city saves give mes_Data_Empty, and so on to Tip18
            // for the mail save.
            var expected = new[] { "Info_VCBProcess_NoAuth", "mes_Data_Empty", "mes_Data_Empty", "mes_Data_Empty", "mes_Data_Empty", "Branch_Parameter_NULL", "Message_18", "Message_Edit_Error1", "保存数据为null", "ParameterException", "Tip18" };
            var urls = new[] { "Dictionary/Post_BaseDictionarySave", "BaseCity/Post_BaseCityOMSave", "BaseCity/Post_BaseCMSave", "BaseCity/Post_BaseMRSave", "BaseCity/Post_BaseMRSaveDG", "BaseBranch/Post_BaseBranchSave",
                "Division/Post_BaseDivisionSave", "ProductGroup/Post_BaseDivisionSave", "BaseSysParameter/Post_BaseSysParameterSave", "BaseViewManagement/Post_BaseViewManagementSave", "BaseMail/Post_BaseMailSave" };
            // The body is the JSON literal null, so no save gets an object. A change in any one
            // message fails the single Equal over all eleven.
            Assert.Equal(expected, urls.Select(url => Msg(server.Post(url, "null"))));
        }
    }
}
