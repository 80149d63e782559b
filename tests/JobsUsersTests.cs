/*
 * End-to-end xUnit tests that drive the Web API over HTTP through the shared ServerFixture, one
 * screen per test: sign-in, users, roles, menus, the sales pickers, delegation and the sample
 * values endpoints. Each test creates its own users, roles and records, named with the
 * per-instance suffix u, and then finds them again by searching on that suffix. SaveUser and
 * SaveRole post to the save endpoints, while Info, UserId, RoleOf and RoleId read ids back for
 * later calls. Replies are JSON whose "mate" part carries the message and whose "data" part
 * carries the payload.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // Sign-in, users, roles, menus, delegation and the sample values, each screen through
    // its endpoints in order; a CSR's calls carry the admin's ticket with the CSR's login and role.
    [Collection("Server")]
    public class JobsUsersTests
    {
        /// <summary>
        /// Supplies the HttpClient, the admin's ticket, and the Get, Post, Raw and Sql helpers that
        /// every test goes through.
        /// </summary>
        readonly ServerFixture server;
        /// <summary>
        /// The first 8 hex digits of a GUID in "N" format, which has no hyphens. xUnit builds a new
        /// instance for each test, so each test gets its own suffix.
        /// </summary>
        readonly string u = Guid.NewGuid().ToString("N").Substring(0, 8);
        public JobsUsersTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// Success and error codes such as "successMessage012" are compared against this message
        /// field.
        /// </summary>
        static string Msg(JToken r) => (string)r["mate"]["message"];
        /// <summary>
        /// Always asks for page 1. With size 1, "totalnum" still counts every match while the data
        /// holds a single row, which lets the tests check the count and the paging together.
        /// </summary>
        static object Page(object item, int size = 10) => new { PageParam = new { pageNum = 1, pageSize = size }, ItemParam = item };

        /// <summary>A call as login/role (menus come back as a bare JSON array).</summary>
        JToken Call(string url, object body = null, string login = "admin", int role = 1)
        {
            // A null body makes the call a GET, and any other body makes it a POST.
            var req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (body != null) req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // The ticket is always the admin's, and the two headers below choose the login and
            // role the server acts for.
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", server.Ticket);
            req.Headers.Add("CurrentRoleID", role.ToString());
            req.Headers.Add("CurrentLoginID", login);
            // Blocks on .Result, so each call finishes before the next assertion runs.
            var t = JToken.Parse(server.Client.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
            // When the reply is a JSON string that itself holds JSON, it is parsed a second time,
            // so callers always get the array or object.
            return t.Type == JTokenType.String ? JToken.Parse((string)t) : t;
        }

        /// <summary>
        /// Every other field comes from the login and the English name. For example, login "a"+u
        /// gives GID "Ga"+u, Tel "Ta"+u and User_Name_CN "名Alpha". An ID of 0 creates the user, and
        /// an existing ID updates it. A null vbez sends an empty UserVbezs list.
        /// </summary>
        JObject SaveUser(int id, string login, string en, bool valid = true, string office = "0001001", string vbez = null, params int[] roles) =>
            server.Post("User/Post_UserSave", new
            {
                UserInfo = new { ID = id, Login_ID = login, Password = "p", User_Type = "1", Is_Valid = valid, User_Name_CN = "名" + en, User_Name_EN = en, Email = login + "@x", GID = "G" + login, Tel = "T" + login, Main_Office_ID = office, Sales_Type = "0001" },
                UserRalate = roles.Select(r => new { Role_ID = r }),
                UserVbezs = vbez == null ? new object[0] : new[] { new { Login_ID = login, VBEZ_Info = vbez } }
            });

        /// <summary>
        /// Org1 is fixed at "0001". Menus go in as Resource_IDs and members as User_IDs, and
        /// Role_ID 0 creates the role while an existing one updates it.
        /// </summary>
        JObject SaveRole(int id, string name, string mark, string org2, int[] menus, params int[] users) =>
            server.Post("User/Post_RoleSave", new
            {
                RoleInfo = new { Role_ID = id, Role_Name = name, Role_Mark = mark, Org1 = "0001", Org2 = org2, Is_Valid = true },
                RoleMenus = menus.Select(m => new { Resource_ID = m }),
                RoleUsers = users.Select(x => new { User_ID = x })
            });

        /// <summary>
        /// The data has three parts: "list" with the user's fields, "rolelist" with its roles and
        /// "bululist" with its VBEZ codes.
        /// </summary>
        JToken Info(string login) => server.Get("User/Get_User_Info?Login_Id=" + login)["data"];
        int UserId(string login) => (int)Info(login)["list"]["ID"];
        /// <summary>
        /// Takes the first role only, which is enough for users the tests give a single role.
        /// </summary>
        int RoleOf(string login) => (int)Info(login)["rolelist"][0]["Role_ID"];
        /// <summary>
        /// Single throws unless exactly one role matches. The name search matches on part of the
        /// name, so a name with the unique suffix yields one row.
        /// </summary>
        int RoleId(string name) => (int)server.Post("User/Post_GetRoles", Page(new { Role_Name = name, Org1 = "", Org2 = "" }))["data"]["list"].Single()["Role_ID"];
        JToken Search(object item, int size = 10) => server.Post("User/Post_SearchUserManagementList", Page(item, size))["data"];

        [Fact]
        public void Sign_in_gives_a_ticket_and_a_wrong_password_or_code_gets_its_message()
        {
            // The fixture has already signed in as admin, and its ticket is what Call sends.
            Assert.False(string.IsNullOrEmpty(server.Ticket));
            // The code is posted back together with its CheckKey, and that pair is reused for
            // several sign-ins below.
            var code = server.Get("Login/Get_VerifyCode")["data"];
            // The login is found whatever its case, as SQL Server's default collation compares.
            var ok = server.Post("Login/Post_Authenticate", new { userName = "ADMIN", password = "admin", verifyCode = (string)code["CheckCode"], backendKey = (string)code["CheckKey"] })["data"];
            Assert.Equal("admin", (string)ok["userinfo"]["Login_ID"]);
            Assert.Equal("00010001", (string)ok["org2"]);
            // Same code pair, wrong password.
            var wrongPassword = server.Post("Login/Post_Authenticate", new { userName = "admin", password = "x", verifyCode = (string)code["CheckCode"], backendKey = (string)code["CheckKey"] });
            Assert.Equal("用户或密码有误", Msg(wrongPassword));
            // Right password, wrong code.
            var wrongCode = server.Post("Login/Post_Authenticate", new { userName = "admin", password = "admin", verifyCode = "-", backendKey = (string)code["CheckKey"] });
            Assert.Equal("验证码错误", Msg(wrongCode));

            // Another login's ticket acts as that login, in its own roles only.
            SaveRole(0, "SR" + u, "csr", "00010001", new[] { 1 });
            SaveUser(0, "s" + u, "Sign", roles: RoleId("SR" + u));
            // The new login signs in with the password "p" that SaveUser sets.
            string own = (string)server.Post("Login/Post_Authenticate", new { userName = "s" + u, password = "p", verifyCode = (string)code["CheckCode"], backendKey = (string)code["CheckKey"] })["data"]["ticket"];
            // Sends the new login's own ticket, with whatever login and role headers are given.
            HttpStatusCode As(string login, int role)
            {
                var req = new HttpRequestMessage(HttpMethod.Get, "User/Get_UserMenuInfo");
                req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", own);
                req.Headers.Add("CurrentRoleID", role.ToString());
                req.Headers.Add("CurrentLoginID", login);
                return server.Client.SendAsync(req).Result.StatusCode;
            }
            Assert.Equal(HttpStatusCode.OK, As("s" + u, RoleId("SR" + u)));
            // The login's ticket does not pass when the headers claim to be admin.
            Assert.Equal(HttpStatusCode.Unauthorized, As("admin", 1));
            // The login's ticket with its own login but role 1, which it does not hold, is also
            // refused.
            Assert.Equal(HttpStatusCode.Unauthorized, As("s" + u, 1));
        }

        [Fact]
        public void User_screen_saves_searches_reads_updates_and_deletes()
        {
            SaveRole(0, "UR" + u, "csr", "00010001", new[] { 1 });
            int role = RoleId("UR" + u);
            Assert.Equal("successMessage012", Msg(SaveUser(0, "a" + u, "Alpha", vbez: "VA" + u, roles: role)));
            Assert.Equal("successMessage012", Msg(SaveUser(0, "b" + u, "Beta", vbez: "VB" + u, roles: role)));
            // The suffix matches both logins. With page size 1, the total is 2 but only one row
            // comes back.
            var page = Search(new { Login_Id = u, User_Name_CN = "", Company_Name = "", Is_Valid = "" }, 1);
            Assert.Equal(2, (int)page["page"]["totalnum"]);
            Assert.Single(page["data"]);
            var a = Info("a" + u);
            // The office name is looked up from Main_Office_ID, so "0001001" gives "Beijing".
            Assert.Equal(new[] { "Alpha", "0001001", "Beijing", "Ga" + u }, new[] { "User_Name_EN", "Main_Office_ID", "Main_Office_Name", "GID" }.Select(k => (string)a["list"][k]));
            Assert.Equal("UR" + u, (string)a["rolelist"].Single()["Role_Name"]);
            Assert.Equal("VA" + u, (string)a["bululist"].Single()["VBEZ_Info"]);

            // Passing the existing ID updates the user: name Alpha2, not valid, office "0002001",
            // and the VBEZ code VC replacing VA.
            Assert.Equal("successMessage012", Msg(SaveUser((int)a["list"]["ID"], "a" + u, "Alpha2", false, "0002001", "VC" + u, role)));
            a = Info("a" + u);
            Assert.Equal(new[] { "Alpha2", "Shanghai", "False" }, new[] { "User_Name_EN", "Main_Office_Name", "Is_Valid" }.Select(k => (string)a["list"][k]));
            Assert.Equal("VC" + u, (string)a["bululist"].Single()["VBEZ_Info"]);
            // The Is_Valid filter drops a, which was just made invalid.
            Assert.Equal("b" + u, (string)Search(new { Login_Id = u, Is_Valid = true })["data"].Single()["Login_ID"]);
            // "名" matches both Chinese names, so the login narrows the result to b.
            Assert.Equal("b" + u, (string)Search(new { Login_Id = "b" + u, User_Name_CN = "名", Is_Valid = "" })["data"].Single()["Login_ID"]);

            // Deletes by a comma-separated list of logins, and "i" counts the users removed.
            Assert.Equal(2, (int)server.Post("User/Post_User_Del?userIDs=a" + u + ",b" + u, "")["data"]["i"]);
            Assert.Equal(0, (int)Search(new { Login_Id = u, Is_Valid = "" })["page"]["totalnum"]);
            // An empty login and a deleted login get the same message.
            Assert.Equal("账户不存在", Msg(server.Get("User/Get_User_Info?Login_Id=")));
            Assert.Equal("账户不存在", Msg(server.Get("User/Get_User_Info?Login_Id=a" + u)));
        }

        [Fact]
        public void User_save_checks_bu_codes_customers_and_ids_and_adds_roles_to_a_known_login()
        {
            SaveRole(0, "R1" + u, "csr", "00010001", new[] { 1 });
            SaveRole(0, "R2" + u, "csr", "00010001", new[] { 1 });
            int r1 = RoleId("R1" + u), r2 = RoleId("R2" + u);
            SaveUser(0, "a" + u, "Alpha", vbez: "V" + u, roles: r1);
            // A VBEZ code already held by another login is refused. The reply echoes the taken
            // code, and user b is not saved.
            var taken = SaveUser(0, "b" + u, "Beta", vbez: "V" + u, roles: r1);
            Assert.Equal("errorMessage072", Msg(taken));
            Assert.Equal("V" + u, (string)taken["data"]["vbezList"]);
            Assert.Equal(0, (int)Search(new { Login_Id = "b" + u, Is_Valid = "" })["page"]["totalnum"]);
            // ID 0 with a known login adds the new role instead of creating a second user or
            // replacing its roles, as the next line checks.
            Assert.Equal("successMessage012", Msg(SaveUser(0, "a" + u, "Alpha", roles: r2)));
            Assert.Equal(new[] { r1, r2 }, Info("a" + u)["rolelist"].Select(r => (int)r["Role_ID"]).OrderBy(r => r));
            // An ID that matches no user is refused with errorMessage008.
            Assert.Equal("errorMessage008", Msg(SaveUser(999999, "c" + u, "Gamma")));

            // An external user (User_Type "2") tied to a customer number, with the PAB number and
            // office given.
            object External(string login, string office, string pab) => new
            {
                UserInfo = new { ID = 0, Login_ID = login, User_Type = "2", Is_Valid = true, ExternalType = "1", Customer_NO = "C" + u, Sub_Customer_Name = "S", Main_Office_ID = office, PAB_NO = pab },
                UserRalate = new object[0], UserVbezs = new object[0]
            };
            // An empty PAB_NO is refused.
            Assert.Equal("errorMessage103", Msg(server.Post("User/Post_UserSave", External("e" + u, "0001001", ""))));
            Assert.Equal("successMessage012", Msg(server.Post("User/Post_UserSave", External("e" + u, "0001001", "P1"))));
            // A second login with the same customer number and PAB_NO but another office gets
            // errorMessage109.
            Assert.Equal("errorMessage109", Msg(server.Post("User/Post_UserSave", External("f" + u, "0002001", "P1"))));
        }

        [Fact]
        public void User_export_gives_an_xlsx_of_users_and_their_roles()
        {
            SaveRole(0, "XR" + u, "csr", "00010001", new[] { 1 });
            SaveUser(0, "x" + u, "Export", vbez: "VX" + u, roles: RoleId("XR" + u));
            // Raw hands back the whole response, so both the file name and the bytes can be read.
            var response = server.Raw(HttpMethod.Post, "User/Post_UserInfoExcelOutput");
            Assert.EndsWith(".xlsx", response.Content.Headers.ContentDisposition.FileName);
            var book = new XSSFWorkbook(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result));
            var basic = book.GetSheet("BasicInfo");
            // Only the header text is compared, with case ignored.
            Assert.Equal("LOGIN_ID", basic.GetRow(0).GetCell(0).ToString().ToUpper());
            // LastRowNum is the zero-based index of the last row, so Range(1, LastRowNum) walks
            // every row after the header.
            var row = Enumerable.Range(1, basic.LastRowNum).Select(basic.GetRow).Single(r => r.GetCell(0).ToString() == "x" + u);
            // The columns hold the VBEZ code, the Chinese name, the office name and two fixed
            // values.
            Assert.Equal(new[] { "VX" + u, "名Export", "Beijing", "SPR", "LP BU" }, new[] { 3, 5, 6, 8, 9 }.Select(c => row.GetCell(c).ToString()));
            var roles = book.GetSheet("RoleInfo");
            // The RoleInfo sheet has one row per login and role name pair.
            Assert.Contains(Enumerable.Range(1, roles.LastRowNum).Select(roles.GetRow), r => r.GetCell(0).ToString() == "x" + u && r.GetCell(1).ToString() == "XR" + u);
        }

        [Fact]
        public void Role_screen_saves_searches_reads_updates_and_deletes()
        {
            SaveUser(0, "m" + u, "Member");
            int member = UserId("m" + u);
            // A blank name gets its own message.
            Assert.Equal("角色名称不能为空", Msg(SaveRole(0, " ", "csr", "00010001", new int[0])));
            var unnamed = SaveRole(0, null, "csr", "00010001", new int[0]);
            // A null name fails with status 417 instead of the blank-name message.
            Assert.Equal("操作失败:417", Msg(unnamed) + ":" + unnamed["mate"]["status"]);
            // A login with no role saves a dictionary entry in the default orgs.
            Assert.Equal("Info_Dict_Save_Success", Msg(Call("Dictionary/Post_BaseDictionarySave", new { Type = "T" + u, Code = "A", Name = "A" }, "m" + u, 0)));
            SaveRole(0, "RA" + u, "csr", "00010001", new[] { 1, 2 });
            SaveRole(0, "RB" + u, "csr", "00010001", new[] { 4 });
            // A role name that already exists is refused.
            Assert.Equal("角色名称已存在", Msg(SaveRole(0, "RA" + u, "csr", "00010001", new int[0])));
            // The name matches both roles by the suffix. Page size 1 shows a total of 2 with a
            // single row.
            var page = server.Post("User/Post_GetRoles", Page(new { Role_Name = u, Org1 = "0001", Org2 = "0001" }, 1))["data"];
            Assert.Equal(2, (int)page["pageInfo"]["totalnum"]);
            Assert.Single(page["list"]);
            int a = RoleId("RA" + u), b = RoleId("RB" + u);
            Assert.Contains(server.Post("User/Post_GetBuRoleList", "")["data"]["list"], r => (int)r["Role_ID"] == b && (string)r["Role_Mark"] == "csr");
            var info = server.Get("User/Get_Role_Info?Role_ID=" + a)["data"];
            // Resources 1 and 2 come back as their menu keys, in that order.
            Assert.Equal(new[] { "MENU_001", "MENU_002" }, info["roleList"].Select(m => (string)m["Menu_Key"]));
            Assert.Empty(info["userList"]);

            // Updates role a in place: a new name, menus replaced by resource 3, and member m
            // added.
            SaveRole(a, "RA2" + u, "csr", "00010001", new[] { 3 }, member);
            info = server.Get("User/Get_Role_Info?Role_ID=" + a)["data"];
            Assert.Equal("RA2" + u, (string)info["roleInfo"]["Role_Name"]);
            Assert.Equal("MENU_002012", (string)info["roleList"].Single()["Menu_Key"]);
            Assert.Equal("m" + u, (string)info["userList"].Single()["Login_ID"]);

            // "result" counts the roles deleted.
            Assert.Equal(2, (int)server.Post("User/Post_Roles_Delete?roleIDs=" + a + "," + b, "")["data"]["result"]);
            Assert.Equal(JTokenType.Null, server.Get("User/Get_Role_Info?Role_ID=" + a)["data"]["roleInfo"].Type);
            // Deleting a role also removes it from its members.
            Assert.Empty(Info("m" + u)["rolelist"]);
            // Role_ID 0 is refused with "参数有误".
            Assert.Equal("参数有误", Msg(server.Get("User/Get_Role_Info?Role_ID=0")));
        }

        [Fact]
        public void Menus_come_as_a_tree_all_or_by_validity_and_for_the_admin_all_valid()
        {
            var all = Call("User/Get_AllMemus?Is_Valid=1");
            // MENU_002012 hangs under MENU_002 as its only child.
            Assert.Equal("MENU_002012", (string)all.Single(m => (string)m["Menu_Key"] == "MENU_002")["ChildNodes"].Single()["Menu_Key"]);
            // A child menu does not also appear at the top level.
            Assert.Null(all.FirstOrDefault(m => (string)m["Menu_Key"] == "MENU_002012"));
            // With Is_Valid=0, nothing is listed.
            Assert.Empty(Call("User/Get_AllMemus?Is_Valid=0"));
            // The admin's own menu tree is exactly the full tree of valid menus.
            Assert.Equal(all.ToString(), Call("User/Get_UserMenuInfo").ToString());
        }

        [Fact]
        public void A_csr_gets_the_menus_of_its_role_and_the_key_account_pages_only_as_key_account_sales()
        {
            string org2 = "M" + u;
            SaveUser(0, "c" + u, "Csr");
            // The role's Org2 is unique to this test, so only this role's rules decide the CSR's
            // menus.
            SaveRole(0, "MR" + u, "csr", org2, new[] { 2, 3, 4, 5 }, UserId("c" + u));
            int role = RoleOf("c" + u);
            JToken Menus() => Call("User/Get_UserMenuInfo", login: "c" + u, role: role);
            // Of the four resources, only MENU_002 and MENU_003 show at the top level.
            Assert.Equal(new[] { "MENU_002", "MENU_003" }, Menus().Select(m => (string)m["Menu_Key"]));
            // Until the login is named as key account sales, no child pages appear.
            Assert.All(Menus(), m => Assert.Empty(m["ChildNodes"]));
            // Names the CSR as offer sales and, inside a comma list, as order sales on a key
            // account in the role's org.
            server.Post("BaseKeyAccount/Post_KeyAccountSave", new { BaseKeyAccountInfo = new { ID = 0, KA_NameCN = "客户" + u, KA_NameEN = "KA " + u, Org1 = "0001", Org2 = org2, Is_Valid = true, OfferSales = "c" + u, OrderSales = "x,c" + u } });
            // Each top menu now has exactly one child page.
            Assert.Equal(new[] { "MENU_002012", "MENU_003011" }, Menus().Select(m => (string)m["ChildNodes"].Single()["Menu_Key"]));
        }

        [Fact]
        public void A_csr_sees_the_users_roles_and_valid_users_of_its_own_org_and_the_new_list_leaves_out_sales()
        {
            string org2 = "C" + u;
            // Users c, s and n with no roles yet, and o, which never gets a role.
            foreach (string l in new[] { "c", "s", "n" }) SaveUser(0, l + u, l.ToUpper() + "name");
            SaveUser(0, "o" + u, "Other");
            SaveRole(0, "CR" + u, "csr", org2, new[] { 1 }, UserId("c" + u));
            SaveRole(0, "SR" + u, "sales", org2, new[] { 1 }, UserId("s" + u));
            int csr = RoleOf("c" + u), sales = RoleOf("s" + u);
            // Every call in this test is made as the CSR, in its CSR role.
            JToken As(string url, object body = null) => Call(url, body, "c" + u, csr);

            var users = As("User/Post_SearchUserManagementList", Page(new { Login_Id = u, User_Name_CN = "", Company_Name = "", Is_Valid = "" }))["data"]["data"];
            // The CSR sees only the users holding roles in its own org.
            Assert.Equal(new[] { "c" + u, "s" + u }, users.Select(x => (string)x["Login_ID"]).OrderBy(x => x));
            var admins = Search(new { Login_Id = u, Is_Valid = "" })["data"];
            // The admin's search on the same suffix lists n and o, the two users with no role.
            Assert.Equal(new[] { "n" + u, "o" + u }, admins.Select(x => (string)x["Login_ID"]).OrderBy(x => x));
            // Only the roles of the CSR's org come back.
            Assert.Equal(new[] { csr, sales }, As("User/Post_GetRoles", Page(new { Role_Name = "", Org1 = "", Org2 = "" }))["data"]["list"].Select(r => (int)r["Role_ID"]));
            Assert.Equal(new[] { csr, sales }, As("User/Post_GetBuRoleList", "")["data"]["list"].Select(r => (int)r["Role_ID"]));
            Assert.Equal(new[] { "CR" + u, "SR" + u }, As("User/Get_CurrentUserRoleList?type=1")["data"]["data"].Select(r => (string)r["name_cn"]));
            // An empty type still returns rows, and they carry the role's Org2.
            Assert.Equal(org2, (string)As("User/Get_CurrentUserRoleList?type=")["data"]["data"][0]["Org2"]);

            // Role_ID 0 and the CSR's own role give the same list of both users.
            Assert.Equal(new[] { "c" + u, "s" + u }, As("User/Get_ValidUsers?Role_ID=0")["data"]["data"]["data"].Select(x => (string)x["Login_ID"]));
            Assert.Equal(new[] { "c" + u, "s" + u }, As("User/Get_ValidUsers?Role_ID=" + csr)["data"]["data"]["data"].Select(x => (string)x["Login_ID"]));
            // The new list drops the sales user and keeps the CSR.
            Assert.Equal("c" + u, (string)As("User/Get_ValidUsersNew?Role_ID=0")["data"]["data"]["data"].Single()["Login_ID"]);
            var adminList = server.Get("User/Get_ValidUsersNew?Role_ID=0")["data"]["data"]["data"].Select(x => (string)x["Login_ID"]).ToList();
            Assert.Contains("o" + u, adminList);
            // For the admin, the new list keeps the user with no role and leaves out the sales
            // user.
            Assert.DoesNotContain("s" + u, adminList);
        }

        [Fact]
        public void Sales_pickers_list_sales_users_by_org_name_and_count_and_the_sales_scope_of_an_external_login()
        {
            string org2 = "S" + u, office = "O" + u;
            SaveUser(0, "s1" + u, "Zed", office: office);
            SaveUser(0, "s2" + u, "Amy", office: office);
            // s3 is invalid and keeps SaveUser's default office.
            SaveUser(0, "s3" + u, "Max", valid: false);
            SaveRole(0, "SR" + u, "Sales", org2, new[] { 1 }, UserId("s1" + u), UserId("s2" + u), UserId("s3" + u));
            JToken Sales(string name, string no) => server.Post("User/Post_SalesListData", new { Sales_Name_CN = name, recordNo = no, Org1 = "0001", Org2 = org2 })["data"]["list"];
            // Sorted Amy, Max, Zed, and invalid s3 is included.
            Assert.Equal(new[] { "s2", "s3", "s1" }.Select(x => x + u), Sales("", "").Select(x => (string)x["Login_ID"]));
            // With no recordNo, the name does not narrow the list.
            Assert.Equal(new[] { "s2", "s3", "s1" }.Select(x => x + u), Sales("名Zed", "").Select(x => (string)x["Login_ID"]));
            // With a recordNo, the name filter applies.
            Assert.Equal("s1" + u, (string)Sales("名Zed", "5").Single()["Login_ID"]);
            // This list leaves out invalid users.
            var valid = server.Get("User/Get_SalesListData")["data"]["list"].Select(x => (string)x["Login_ID"]).ToList();
            Assert.Contains("s1" + u, valid);
            Assert.DoesNotContain("s3" + u, valid);
            JToken Users(string mark, string no) => server.Post("User/Post_UserListData", new { User_Name_CN = "名", Role_Mark = mark, Org1 = "0001", Org2 = org2, recordNo = no })["data"]["list"];
            // recordNo caps the row count. "5" gives the two valid sales users, "1" gives one, and
            // an empty value gives none.
            Assert.Equal(2, Users("sales", "5").Count());
            Assert.Single(Users("sales", "1"));
            Assert.Empty(Users("sales", ""));
            Assert.Empty(Users("none", "5"));
            // The mark matches whatever its case, and invalid users are left out.
            var byMark = server.Get("User/Get_UserListByRoleMark?roleMark=SALES")["data"]["data"].Select(x => (string)x["Login_ID"]).ToList();
            Assert.Contains("s2" + u, byMark);
            Assert.DoesNotContain("s3" + u, byMark);

            server.Post("BaseAgreement/Post_BaseAgreementSave", new { BaseAgreementInfo = new { ID = 0, Agreement_NO = "AG" + u }, BaseAgreementDetailInfo = new object[0], Type = "" });
            // An external login in the same office as s1 and s2.
            server.Post("User/Post_UserSave", new { UserInfo = new { ID = 0, Login_ID = "e" + u, User_Type = "2", Is_Valid = true, Main_Office_ID = office, PAB_NO = "P" + u }, UserRalate = new object[0], UserVbezs = new object[0] });
            JToken Scope(string agreement) => server.Get("User/Get_ExternalSalesList?Main_Office_ID=" + office + "&Ext_Login_ID=e" + u + "&Agreement_No=" + agreement)["data"]["data"];
            // The scope is the sales users of the external login's office, so s3, in another
            // office, is left out.
            Assert.Equal(new[] { "s1" + u, "s2" + u }, Scope("AG" + u).Select(x => (string)x["Login_ID"]).OrderBy(x => x));
            Assert.Equal("Ts1" + u, (string)Scope("AG" + u).Single(x => (string)x["Login_ID"] == "s1" + u)["Tel"]);
            // An agreement number that was never saved gives an empty scope.
            Assert.Empty(Scope("none" + u));
        }

        [Fact]
        public void Delegation_screen_saves_searches_reads_updates_deletes_and_queues_the_notice()
        {
            // The mail template that delegation saves fill in and queue as a notice.
            server.Post("BaseMail/Post_BaseMailSave", new { Mail_Category = "0004", Mail_Sub_Category = "00040001", Is_Enable = true, Mail_Subject = "Delegation", Mail_Content = "[Delegation_By] [Active_Time]-[Inactive_Time]" });
            // The delegate is always d+u, and only the approver, functions and start date vary.
            object Row(int id, string approver, string function, string start) => new { ID = id, Approver = approver, Delegate_Person = "d" + u, Function = function, Org1 = "0001", Org2 = "00010001", Valid_Start = start, Valid_End = "2030-12-31" };
            Assert.Equal("Auth_DelegationManagement_Save_OperationSuccessful", Msg(server.Post("Delegation/Post_AuthDelegationSave", Row(0, "p1" + u, "0001", "2030-01-01"))));
            Assert.Equal("Auth_DelegationManagement_Save_OperationSuccessful", Msg(server.Post("Delegation/Post_AuthDelegationSave", Row(0, "p2" + u, "0001,0002", "2030-06-01"))));
            // A null body is refused with the failure message.
            Assert.Equal("Auth_DelegationManagement_None_OperationFailure", Msg(server.Post("Delegation/Post_AuthDelegationSave", "null")));
            var where = Uri.EscapeDataString("where RemindUserCode='p1" + u + "'");
            var mail = server.Get("Dictionary/Get_GeneralDBData?cells=TableName,mail_body&tablename=COM_EmailNotice&where=" + where)["data"]["data"].Single();
            Assert.Equal("Auth_Delegation", (string)mail["TableName"]);
            // The template's first placeholder comes out as the delegate's login, followed by the
            // space from the template.
            Assert.StartsWith("d" + u + " ", (string)mail["Mail_Body"]);

            // The approver matches on part of the login, so the suffix finds both rows.
            object Find(string start) => Page(new { Approver = u, Delegate_Person = "d" + u, Function = "", Valid_Start = start, Valid_End = "", Org1 = "0001", Org2 = "" }, 1);
            var page = server.Post("Delegation/Post_SearchAuthDelegationManagementList", Find(""))["data"];
            Assert.Equal(2, (int)page["PageParam"]["totalnum"]);
            // The single row on page 1 is p1's, as the delete of two distinct ids below shows.
            int id1 = (int)page["DelegationList"].Single()["id"];
            // A start date of 2030-03-01 leaves only p2's row, which starts 2030-06-01.
            var second = server.Post("Delegation/Post_SearchAuthDelegationManagementList", Find("2030-03-01"))["data"]["DelegationList"].Single();
            // The comma-separated function codes come back as their names, joined in the same
            // order.
            Assert.Equal("Product Manager,Logistics", (string)second["functionName"]);

            // Saving with the existing id updates the row's approver, function and start date.
            Assert.Equal("Auth_DelegationManagement_Save_OperationSuccessful", Msg(server.Post("Delegation/Post_AuthDelegationSave", Row(id1, "p3" + u, "0002", "2030-02-01"))));
            var info = server.Get("Delegation/Get_AuthDelegation_Info?ID=" + id1)["data"]["query"].Single();
            Assert.Equal(new[] { "p3" + u, "0002" }, new[] { (string)info["Approver"], (string)info["Function"] });
            Assert.Equal(DateTime.Today, ((DateTime)info["Create_On"]).Date);
            // "Row" counts the rows deleted.
            Assert.Equal(2, (int)server.Post("Delegation/Post_AuthDelegation_Del?Ids=" + id1 + "," + second["id"], "")["data"]["Row"]);
            Assert.Empty(server.Get("Delegation/Get_AuthDelegation_Info?ID=" + id1)["data"]["query"]);

            // An open offer task of the engine (on an incident of no form, so that no draft joins it)
            // counts for its assignee until a current delegation of offers (0002) hands it to the delegate.
            ServerFixture.Sql("UltimusDB", "insert into Tasks (TASKID, PROCESSNAME, INCIDENT, STEPLABEL, ASSIGNEDTOUSER, STATUS, STARTTIME) values (@p0, 'offer', -1, 'SM', @p1, 1, GETDATE())", Guid.NewGuid().ToString(), "ULTIMUS/p4" + u);
            int Tasks(string login) => (int)server.Get("Dictionary/Get_TaskNumberfore2e?loginId=" + login)["data"]["data"];
            Assert.Equal(new[] { 1, 0 }, new[] { Tasks("p4" + u), Tasks("d" + u) });
            // A delegation of 0002 that started yesterday, so it is current.
            server.Post("Delegation/Post_AuthDelegationSave", Row(0, "p4" + u, "0002", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")));
            Assert.Equal(new[] { 0, 1 }, new[] { Tasks("p4" + u), Tasks("d" + u) });
        }

        [Fact]
        public void Values_answer_get_post_put_and_delete()
        {
            // These calls go straight through the client, without the login and role headers that
            // Call adds.
            Assert.Equal("[\"value1\",\"value2\"]", server.Client.GetStringAsync("Values/Get").Result);
            Assert.Equal("\"value\"", server.Client.GetStringAsync("Values/Get/5").Result);
            StringContent Body() => new StringContent("\"x\"", Encoding.UTF8, "application/json");
            // Post, Put and Delete each answer 204 with no body.
            Assert.Equal(HttpStatusCode.NoContent, server.Client.PostAsync("Values/Post", Body()).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, server.Client.PutAsync("Values/Put/5", Body()).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, server.Client.DeleteAsync("Values/Delete/5").Result.StatusCode);
        }
    }
}
