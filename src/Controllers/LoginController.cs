/*
 * Issues short-lived verification codes and logs users in, either with a user name, password and
 * code or with an E2E single sign-on ticket. Get_VerifyCode caches a four-character code under a
 * new GUID key. The client sends that key back as backendKey along with the typed code. Both login
 * paths find a valid user, gather the role IDs from the user's relations, and read the matching
 * role rows. They then return an encrypted one-hour forms ticket with the user's details. Every
 * response passes true as the first flag, so the outcome is told by the message field, which the
 * methods overwrite together with datenew.
 */
namespace SPR.WebAPI.Controllers
{
    using EMSPR.Common;
    using EMSPR.IBLL;
    using EMSPR.Model;
    using EMSPR.Model.Enum;
    using Newtonsoft.Json;
    using SPR.WebAPI.Logic;
    using SPR.WebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Http;
    using System.Web.Security;

    ///<summary>
    /// 登录接口
    ///</summary> 
    public class LoginController : ApiController
    {
        #region Attributes
        private MenuClass menuClass = new MenuClass();
        /// <summary>
        /// These are the default response parts: success status and message, plus an empty object
        /// that is sent as data when no branch replaces it.
        /// </summary>
        private Enum_HttpStatus status = Enum_HttpStatus.操作成功;
        private Enum_Message message = Enum_Message.success;
        private Object datenew = new Object();
        #endregion
        #region Property

        /// <summary>
        /// 用户
        /// </summary>
        public IAuth_UserService UserService { get; set; }

        /// <summary>
        /// Used after a successful login to load the V_User_Info row with the same Login_ID.
        /// </summary>
        public IV_User_InfoService V_UserService { get; set; }

        public IAuth_MenuService MenuService { get; set; }

        public IAuth_AuthorizationService AuthorizationService { get; set; }

        /// <summary>
        /// Queried for the role rows whose Role_ID is among the user's roles; these rows supply
        /// Org1, Org2 and the returned userRole list.
        /// </summary>
        public IV_Auth_RoleService VAuthRoleService { get; set; }
        #endregion


        #region GetMethod
        /// <summary>
        /// 获取验证码方法
        /// </summary>
        [HttpGet]
        public string Get_VerifyCode()
        {
            EMSPR.Common.ValidateCode VaCode = new EMSPR.Common.ValidateCode();
            var CheckCode = VaCode.CreateValidateCode(4); //生成验证码
            Guid guid = Guid.NewGuid();
            string guidstr = guid.ToString();
            // The expiry is set three minutes ahead; after it passes, the key no longer finds a
            // code and Post_Authenticate rejects the login.
            CacheHelper.AddCache(guidstr, CheckCode, DateTime.Now.AddMinutes(3));
            // The client must keep CheckKey and send it back as backendKey, since the cache entry
            // can only be found by this key.
            datenew = new { CheckCode = CheckCode, CheckKey = guidstr };
            string resultJson = APIResult.ResponseJson(true, message, status, datenew);

            return resultJson;
        }
        #endregion


        #region PostMethod
        /// <summary>
        /// E2E单点登录方法
        /// </summary>
        [HttpPost]
        public string Post_SSOLogin(dynamic obj)
        {
            string ticketId = obj.ticketid;
            E2ESSO sso = new E2ESSO(ticketId);
            string userinfo = sso.GetUser();
            bool verify = sso.VerifyTicket();
            // Fails if the ticket yields no user name or does not verify; status stays unchanged
            // and only the message marks the failure.
            if (string.IsNullOrEmpty(userinfo) || !verify)
                return APIResult.ResponseJson(true, Enum_Message.fail, status, datenew);//"SSO认证失败"

            // This path checks no password, only that a valid user has the login ID named by the
            // SSO ticket.
            var pers = UserService.FindEntityByNoTracking(u => u.Login_ID == userinfo && u.Is_Valid == true);
            if (pers != null)
            {
                ICollection<Auth_User_Relation> a = pers.Auth_User_Relation;
                // For example, relations with Role_ID 3 and 7 give [3, 7].
                List<int> roleID = a.Select(u => u.Role_ID).ToList();  
                var userrole = VAuthRoleService.IQueryable(u => roleID.Contains(u.Role_ID));
                // Each Join runs the role query on its own; two role rows with Org1 "A" and "B"
                // give "A,B", and duplicate values are kept.
                string org1 = string.Join(",", userrole.Select(u => u.Org1).ToArray());
                string org2 = string.Join(",", userrole.Select(u => u.Org2).ToArray());
                V_User_Info infomation = V_UserService.FindEntityByNoTracking(u => u.Login_ID == pers.Login_ID);

                // The ticket is persistent, valid from now for one hour, named by Login_ID. Its
                // user data is the login ID, "&", then the JSON of the role ID list.
                string encryptedTicket = FormsAuthentication.Encrypt(new FormsAuthenticationTicket(0, pers.Login_ID, DateTime.Now, DateTime.Now.AddHours(1), true, pers.Login_ID + "&" + EMSPR.Common.Json.Json.ToJson(roleID), FormsAuthentication.FormsCookiePath));
                datenew = new { ticket = encryptedTicket, org1 = org1, org2 = org2, userinfo = infomation, userRole = userrole.ToList() };

                return APIResult.ResponseJson(true, message, status, datenew);
            }
            else
            {
                message = Enum_Message.用户不存在;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
        }

        /// <summary>
        /// 登录方法
        /// </summary>
        public string Post_Authenticate(dynamic obj)
        {
            string loginname = obj.userName;//用户名
            string pwd = obj.password;//密码
            string inputcode = obj.verifyCode;//验证码
            string checkkey = obj.backendKey;//key值
            // A missing or expired key gives an empty string, which sends the request to the
            // code-error branch; the typed code must match exactly, case included.
            string dbcodedata = CacheHelper.GetCache(checkkey) == null ? "" : CacheHelper.GetCache(checkkey).ToString();
            if (!string.IsNullOrEmpty(dbcodedata) && inputcode == dbcodedata)
            {
                //匹配成功
                var pers = UserService.FindEntityByNoTracking(u => u.Login_ID == loginname && u.Password == pwd && u.Is_Valid == true);
                // The user is null unless login ID and password both match a row that also has
                // Is_Valid true.
                if (pers != null)
                {
                    ICollection<Auth_User_Relation> a = pers.Auth_User_Relation;
                    List<int> roleID = a.Select(u => u.Role_ID).ToList();
                    var userrole = VAuthRoleService.IQueryable(u => roleID.Contains(u.Role_ID));
                    string org1 = string.Join(",", userrole.Select(u => u.Org1).ToArray());
                    string org2 = string.Join(",", userrole.Select(u => u.Org2).ToArray());
                    V_User_Info infomation = V_UserService.FindEntityByNoTracking(u => u.Login_ID == pers.Login_ID);

                    string encryptedTicket = FormsAuthentication.Encrypt(new FormsAuthenticationTicket(0, pers.Login_ID, DateTime.Now, DateTime.Now.AddHours(1), true, pers.Login_ID + "&" + EMSPR.Common.Json.Json.ToJson(roleID), FormsAuthentication.FormsCookiePath));
                    datenew = new { ticket = encryptedTicket, org1 = org1, org2 = org2, userinfo = infomation, userRole = userrole.ToList() };
                }
                else
                {
                    message = Enum_Message.用户或密码有误;
                }
            }
            else
            {
                message = Enum_Message.验证码错误;
            }
            // All three outcomes share this one response, carrying whatever message and datenew
            // the branches left.
            string resultJson = APIResult.ResponseJson(true, message, status, datenew);

            return resultJson;
        }
        #endregion

    }
}
