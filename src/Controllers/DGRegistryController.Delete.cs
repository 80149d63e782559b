/*
 * Deletes the project registry rows whose FORMID matches the given form id inside a transaction
 * scope, commits only when the delete result is not negative, and returns that result as a JSON
 * string together with the shared message and status fields.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
         
      

        /// <summary>
        /// 删除项目数据
        /// </summary>
        [HttpGet]
        public string Get_DGProject_Delete(string Formid)
        {
            // Read-committed isolation with a 60-second timeout, after which the transaction is
            // aborted.
            TransactionOptions transactionOption = new TransactionOptions();
            transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transactionOption.Timeout = new TimeSpan(0, 0, 60);
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOption))
            {
                try
                {
                    // A null or non-GUID Formid throws here and lands in the catch, so the
                    // transaction is never completed.
                    Guid gid = new Guid(Formid);
                    var i = ProcDgProjectRegistryService.Delete(u=>u.FORMID == gid);                     
                    // Without Complete, disposing the scope rolls the transaction back, so a
                    // negative result is reported as an error and not committed.
                    if (i < 0)
                    {
                        message = Enum_Message.Error;
                    }
                    else
                    {
                        scope.Complete();
                    }
                    datenew = new { i };
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("Get_DGProject_Delete:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = Enum_Message.Exception;
                }
                finally
                {
                    if (scope != null)
                    {
                        scope.Dispose();
                    }
                }
            }
            // On an exception, datenew is not assigned in this method.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
