/*
 * Web API authorization filter that copies the CurrentRoleID and CurrentLoginID request headers
 * into session, then demands a forms-authentication ticket in the Authorization header.
 * ValidateTicket decrypts the ticket, splits its user data at the first "&" and installs a
 * principal named by the login on HttpContext.Current.User. MayActAs reads that principal and the
 * session values to decide whether the header login and role may be used. It runs only after
 * ValidateTicket succeeds, because it depends on the principal set there. Requests with no ticket
 * pass only for actions marked AllowAnonymous.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Security;

namespace SPR.WebAPI.Models
{
    public class RequestAuthorizeAttribute : AuthorizeAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
           AuthenticationHeaderValue authValue = actionContext.Request.Headers.Authorization;
           
           // GetValues throws when a header is absent, so a missing CurrentRoleID header skips
           // both assignments and only CurrentLoginID is cleared.
           try
           {
               IEnumerable<string> a = actionContext.Request.Headers.GetValues("CurrentRoleID");
               // If a header is repeated, only its first value is kept.
               HttpContext.Current.Session["CurrentRoleID"] = a.FirstOrDefault();

               IEnumerable<string> b = actionContext.Request.Headers.GetValues("CurrentLoginID");
               HttpContext.Current.Session["CurrentLoginID"] = b.FirstOrDefault();

           }
           catch (Exception)
           {
               HttpContext.Current.Session["CurrentLoginID"] = "";
           }

           if (authValue != null && authValue.Parameter != null)
           {
               string encryptTicket = authValue.Parameter;
               // The && short-circuits, so MayActAs never runs against a principal that was not
               // set from this ticket.
               if (ValidateTicket(encryptTicket) && MayActAs())
               {
                   base.IsAuthorized(actionContext);
               }
               else
               {
                   // The base HandleUnauthorizedRequest sets a 401 response, which stops the
                   // action.
                   HandleUnauthorizedRequest(actionContext);
               }
           }
           else if(actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().OfType<AllowAnonymousAttribute>().Any(a => a != null))
           {
              //否则，又具有允许匿名访问的属性则允许访问
               base.OnAuthorization(actionContext);
           }
           else
           {
               HandleUnauthorizedRequest(actionContext);
           }

        }

        /// <summary>
        /// 验证Ticket
        /// </summary>
        /// <param name="encryptTicket">包含在Header里的Ticket</param>
        /// <returns></returns>
        private bool ValidateTicket(string encryptTicket)
        {
            try
            {

                // Any failure while decrypting or parsing the ticket ends in the catch and returns
                // false.
                FormsAuthenticationTicket authTicket = FormsAuthentication.Decrypt(encryptTicket);
                string userInfo = authTicket.UserData;
                // Example: UserData "alice&xyz" gives index 5, login "alice" and remainder "xyz".
                // With no "&" the index is -1, Substring throws, and validation fails.
                int index = userInfo.IndexOf("&");
                string loginID = userInfo.Substring(0, index);

                string userPasw = userInfo.Substring(index + 1);

                // The text after "&" is kept as the identity's Password, and the principal is
                // given no roles.
                BasicAuthenticationIdentity basicAuthenticationIdentity = new BasicAuthenticationIdentity(loginID, userPasw);
                var genericPrincipal = new GenericPrincipal(basicAuthenticationIdentity, null);
                if (HttpContext.Current != null)
                {
                    //下面一段也别删，可能会在Controller里判断权限。
                    HttpContext.Current.User = genericPrincipal;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ValidateTicket:" + "方法错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The headers may name another login than the ticket's only for an administrator, and
        /// a role (other than 0, all roles) only one that the acting login holds.
        /// </summary>
        private bool MayActAs()
        {
            DbSession db = new DbSession();
            // This is the login from the ticket, set by ValidateTicket.
            string ticketLogin = HttpContext.Current.User.Identity.Name;
            string login = Convert.ToString(HttpContext.Current.Session["CurrentLoginID"]);
            int roleId;
            // An unparsable header value leaves roleId at 0, so "abc" is treated like "all roles".
            int.TryParse(Convert.ToString(HttpContext.Current.Session["CurrentRoleID"]), out roleId);
            // An empty login or the ticket's own login (ignoring case) needs no administrator
            // check.
            if (string.IsNullOrEmpty(login) || string.Equals(login, ticketLogin, StringComparison.OrdinalIgnoreCase))
            {
                login = ticketLogin;
            }
            else
            {
                List<int> ticketRoles = RolesOf(db, ticketLogin);
                // Acting as someone else requires one of the ticket login's roles to have the mark
                // "admin", in any letter case.
                if (!db.Auth_RoleDAL.IQueryable(u => ticketRoles.Contains(u.Role_ID) && u.Role_Mark.ToLower() == "admin").Any()) return false;
            }
            // Example: header role 5 passes when the acting login holds roles 3 and 5, but role 9
            // fails.
            return roleId == 0 || RolesOf(db, login).Contains(roleId);
        }

        private static List<int> RolesOf(DbSession db, string login)
        {
            Auth_User user = db.Auth_UserDAL.FindEntityByNoTracking(u => u.Login_ID == login);
            // An unknown login yields an empty list, so any non-zero role check on it fails.
            return user == null ? new List<int>() : user.Auth_User_Relation.Select(u => u.Role_ID).ToList();
        }

        /// <summary>
        /// The identity's authentication type is always "Basic" and its name is the ticket login.
        /// </summary>
        public class BasicAuthenticationIdentity : GenericIdentity
        {
            public BasicAuthenticationIdentity(string name, string password)
                : base(name, "Basic")
            {
                this.Password = password;
            }

            public string Password { get; set; }
        }
    }
}
