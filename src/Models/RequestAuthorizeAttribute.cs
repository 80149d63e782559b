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
        /// <summary>
        /// Copies the role and login headers into the session first, then checks the ticket.
        /// Session is available only because WebApiApplication forces
        /// SessionStateBehavior.Required.
        /// </summary>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
           AuthenticationHeaderValue authValue = actionContext.Request.Headers.Authorization;
           
           try
           {
               // GetValues throws when the header is absent. If CurrentRoleID is missing,
               // CurrentLoginID is never read.
               IEnumerable<string> a = actionContext.Request.Headers.GetValues("CurrentRoleID");
               HttpContext.Current.Session["CurrentRoleID"] = a.FirstOrDefault();

               IEnumerable<string> b = actionContext.Request.Headers.GetValues("CurrentLoginID");
               HttpContext.Current.Session["CurrentLoginID"] = b.FirstOrDefault();

           }
           catch (Exception)
           {
               // The login override is cleared, but CurrentRoleID keeps any earlier session value
               // when its header was the missing one.
               HttpContext.Current.Session["CurrentLoginID"] = "";
           }

           if (authValue != null && authValue.Parameter != null)
           {
               string encryptTicket = authValue.Parameter;
               if (ValidateTicket(encryptTicket))
               {
                   base.IsAuthorized(actionContext);
               }
               else
               {
                   // An invalid ticket ends the request as unauthorized, even on AllowAnonymous
                   // actions.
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
               // No ticket and no AllowAnonymous on the action itself; a controller-level
               // AllowAnonymous is not checked here.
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

                // Any decrypt or parse failure throws and is caught below as false.
                FormsAuthenticationTicket authTicket = FormsAuthentication.Decrypt(encryptTicket);
                string userInfo = authTicket.UserData;
                // UserData must be "login&password", split at the first '&'. Example: "u01&p&x"
                // gives login "u01" and password "p&x". A missing '&' makes Substring throw.
                int index = userInfo.IndexOf("&");
                string loginID = userInfo.Substring(0, index);

                string userPasw = userInfo.Substring(index + 1);

                BasicAuthenticationIdentity basicAuthenticationIdentity = new BasicAuthenticationIdentity(loginID, userPasw);
                // Null roles, so IsInRole always returns false for this principal.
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
        /// Identity with authentication type "Basic" that also carries the password taken from the
        /// ticket.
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
