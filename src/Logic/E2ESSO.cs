/*
 * Checks a single-sign-on ticket against an HTTP service whose base address comes from the E2ESSO
 * app setting. The constructor stores the ticket. VerifyTicket and GetUser each send a GET that
 * carries an action name and that ticket as query parameters, then wait for the result and log
 * start and end through LogHelper. Each turns a failed status or any exception into false or an
 * empty string.
 */
using EMSPR.Common;
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Security;

namespace SPR.WebAPI.Logic
{
    public class E2ESSO
    {
        private string ticketid = string.Empty;
        /// <summary>
        /// Read once, when the type is first used. If the setting is absent, the null concatenates
        /// as empty and every URL starts with "?action=".
        /// </summary>
        private static readonly string E2E_SSO_URL = ConfigurationManager.AppSettings["E2ESSO"];
        private static readonly string Verify_Ticket = "UpdateTicket";
        private static readonly string Get_User = "GetUser";

        public E2ESSO(string ticketId)
        {
            this.ticketid = ticketId;
        }

        public bool VerifyTicket()
        {          
            string url = E2E_SSO_URL + "?action=" + Verify_Ticket + "&ticketid=" + ticketid;

            // The logged address leaves out the ticketid parameter.
            LogHelper.WriteLog(DateTime.Now.ToString() + ": Starting getting data from " + E2E_SSO_URL + "?action=" + Verify_Ticket);
            try
            {
                // Each call uses its own client. The .Result waits below block the calling thread
                // until the service answers, and failures surface as exceptions handled by the
                // catch block.
                HttpClient http = new HttpClient();
                //设置接受的类型
                http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                //以Json形式获取返回值
                HttpResponseMessage response = (http.GetAsync(url)).Result;
                if (response.IsSuccessStatusCode)
                {//若访问资源成功
                    string result = response.Content.ReadAsStringAsync().Result;
                    LogHelper.WriteLog(DateTime.Now.ToString() + ": End getting data.");
                    // bool.Parse accepts only "true" or "false" in any letter case; any other body
                    // throws FormatException, which the catch turns into false.
                    return bool.Parse(result);
                }
                else
                {
                    LogHelper.WriteLog(DateTime.Now.ToString() + ": End getting data.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message);
                LogHelper.WriteLog(DateTime.Now.ToString() + ": End getting data.");
                return false;
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <returns>返回JSON数据字符串</returns>
        public string GetUser()
        {
            // Same request shape as VerifyTicket but with action GetUser; the body is returned
            // unparsed, so callers must treat an empty string as failure.
            string url = E2E_SSO_URL + "?action=" + Get_User + "&ticketid=" + ticketid;
            LogHelper.WriteLog(DateTime.Now.ToString() + ": Starting getting data from " + E2E_SSO_URL + "?action=" + Get_User);
            try
            {
                HttpClient http = new HttpClient();
                //设置接受的类型
                http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                //以Json形式获取返回值
                HttpResponseMessage response = (http.GetAsync(url)).Result;
                if (response.IsSuccessStatusCode)
                {//若访问资源成功
                    string result = response.Content.ReadAsStringAsync().Result;
                    LogHelper.WriteLog(DateTime.Now.ToString() + ": End getting data.");
                    return result;
                }
                else
                {
                    LogHelper.WriteLog(DateTime.Now.ToString() + ": Getting data Fail.");
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {

                // Logs the full exception text, its source and its stack trace before the shorter
                // message lines.
                LogHelper.WriteLog("E2ESSO:" + DateTime.Now.ToString() + "调用错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);

                LogHelper.WriteLog(ex.Message);
                LogHelper.WriteLog(DateTime.Now.ToString() + ": End getting data.");
                return string.Empty;
            }
        }
    }
}
