using Xunit;

namespace SPR.WebAPI.Tests
{
    [Collection("Server")]
    public class LoginJobTests
    {
        readonly ServerFixture server;
        public LoginJobTests(ServerFixture server) { this.server = server; }

        // The fixture signed in with the verify code and the first administrator from db/.
        [Fact]
        public void Sign_in_gives_a_ticket_and_a_wrong_password_or_code_gets_its_message()
        {
            Assert.False(string.IsNullOrEmpty(server.Ticket));
            var code = server.Get("Login/Get_VerifyCode")["data"];
            var wrongPassword = server.Post("Login/Post_Authenticate", new { userName = "admin", password = "x", verifyCode = (string)code["CheckCode"], backendKey = (string)code["CheckKey"] });
            Assert.Equal("用户或密码有误", (string)wrongPassword["mate"]["message"]);
            var wrongCode = server.Post("Login/Post_Authenticate", new { userName = "admin", password = "admin", verifyCode = "-", backendKey = (string)code["CheckKey"] });
            Assert.Equal("验证码错误", (string)wrongCode["mate"]["message"]);
        }
    }
}
