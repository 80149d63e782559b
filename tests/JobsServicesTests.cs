using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SPR.WebAPI.Tests
{
    // The endpoints that ask outside services, each through its stand-in (stubs/Services), which
    // answers only what the test gave it.
    [Collection("Server")]
    public class JobsServicesTests
    {
        readonly ServerFixture server;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own eight-character
        /// tag.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        public JobsServicesTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// Web.config is reread on each call, and the first add element with a matching key wins;
        /// First throws when the key is missing, which fails the test.
        /// </summary>
        static string Setting(string key) =>
            XDocument.Load(Path.Combine(ServerFixture.Root, "Web.config")).Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;

        void Give(string url, object entries) =>
            Assert.True(server.Client.PutAsync(url, new StringContent(JsonConvert.SerializeObject(entries))).Result.IsSuccessStatusCode);

        [Fact]
        public void Sign_in_with_a_ticket_the_sign_in_service_knows()
        {
            // Only ticket "T"+tag is given, mapped to admin, so the "U"+tag ticket below must
            // fail.
            Give(Setting("E2ESSO"), new JObject { ["T" + tag] = "admin" });
            var ok = server.Post("Login/Post_SSOLogin", new { ticketid = "T" + tag });
            Assert.Equal("admin", (string)ok["data"]["userinfo"]["Login_ID"]);
            Assert.False(string.IsNullOrEmpty((string)ok["data"]["ticket"]));
            Assert.Equal("fail", (string)server.Post("Login/Post_SSOLogin", new { ticketid = "U" + tag })["mate"]["message"]);
        }

        [Fact]
        public void Sales_order_inquiry_answers_what_the_order_service_holds()
        {
            Give(Setting("ETEServiceUrl") + "api/v4/order/SOInquiry", new JObject { ["SPR" + tag] = new JObject { ["F_SO_NO"] = "SO" + tag } });
            Assert.Equal("SO" + tag, (string)server.Get("Order/Get_OrderSOInfo?CustomerNO=C1&OrderNO=SPR" + tag)["data"]["F_SO_NO"]);
            Assert.Equal("无信息", (string)server.Get("Order/Get_OrderSOInfo?CustomerNO=C1&OrderNO=X" + tag)["mate"]["message"]);
        }

        [Fact]
        public void Reply_to_the_order_service_gives_its_answer()
        {
            Give(Setting("ETEServiceUrl") + "api/v4/order/SPRSecondarySubmission", new JObject { ["SPR" + tag] = new JObject { ["F_Result"] = "S" } });
            Assert.Equal("S", (string)server.Get("Order/Get_SPRReplyToETE?Status=OK&OrderNO=SPR" + tag)["data"]["F_Result"]);
            Assert.Equal("无信息", (string)server.Get("Order/Get_SPRReplyToETE?Status=OK&OrderNO=X" + tag)["mate"]["message"]);
        }

        [Fact]
        public void List_price_service_gives_a_products_first_row()
        {
            // Two rows are given, and only the first row's Description may come back.
            Give(Setting("LPServiceUrl") + "Selection/Get_MLFB_LP_Des", new JObject { ["M" + tag] = new JArray(new JObject { ["Description"] = "d1" }, new JObject { ["Description"] = "d2" }) });
            Assert.Equal("d1", (string)server.Get("PabOrder/Get_MLFB_LP_Des_Src?OrderNumber=M" + tag)["Description"]);
            // For an unknown product the body is the bare text null, so it is read raw rather than
            // as an object.
            Assert.Equal("null", server.Raw(HttpMethod.Get, "PabOrder/Get_MLFB_LP_Des_Src?OrderNumber=X" + tag).Content.ReadAsStringAsync().Result);
        }

        // An order's product unknown to the product master: the list-price service makes it a
        // product to review; the tech-data service names its drawings.
        [Fact]
        public void Product_review_takes_its_drawings_from_the_tech_data_service()
        {
            string mlfb = "3AH" + tag, form = Guid.NewGuid().ToString();
            Give(Setting("LPServiceUrl") + "Selection/Get_MLFB_LP_Des", new JObject { [mlfb] = new JArray(JObject.FromObject(new { PG0 = "MVC", PG1 = "1", PG2 = "2", PG3 = "3", PG4 = "4", PG5 = "5", PG6 = "做技术确认", PG7 = "7" })) });
            // The file names given here reappear below: the first without its extension as
            // Diagram_No1_Name, the second at the end of Diagram_No2_Path.
            Give(Setting("MVCBTechDataUrl"), new JObject { [mlfb] = new JObject { ["Main_Tech"] = new JObject { ["尺寸图"] = "D" + tag + ".pdf", ["二次原理图"] = "S" + tag + ".dwg" } } });
            server.Post("Order/Post_SaveOrder", new { orderInfo = new { FORMID = form, Round = 1 }, dtInfo = new[] { new { Mlfb = mlfb, Initial_Qty = 2, Sort_No = 1 } } });
            // The body is a JSON string, so it is parsed before it is compared.
            Assert.Equal("SUCCESS", (string)JToken.Parse(server.Raw(HttpMethod.Get, "OrderVCB/InitVCBOrder?orderFormId=" + form).Content.ReadAsStringAsync().Result));
            var order = server.Get("Order/Get_GetOrderDetils?formid=" + form)["data"]["data"];
            // The saved order's number and first detail row id are only known after the save, and
            // they feed the review query; the number serves as both Project_Id and Order_NO.
            string no = (string)order["order"][0]["Order_NO"], dt = (string)order["orderdetil"][0]["Id"];
            var review = server.Get($"OrderVCB/Get_VCBProductInfo?Project_Id={no}&Order_NO={no}&Product_Id={mlfb}&Order_DT_Id={dt}")["data"]["content_list"][0];
            Assert.Equal("D" + tag, (string)review["Diagram_No1_Name"]);
            Assert.EndsWith("/S" + tag + ".dwg", (string)review["Diagram_No2_Path"]);
        }
    }
}
