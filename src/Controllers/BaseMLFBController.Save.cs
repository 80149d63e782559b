/*
 * Saves a motor record and its companion detail record as one pair, and reads such a pair back by
 * its sort option. The save endpoint deserializes both records, normalizes the sort option, and
 * copies it onto the detail record so the two stay keyed alike. It rejects the save if another
 * record of either kind already has that option. It then inserts or updates both inside one
 * transaction. The read endpoint looks both records up by that shared key.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Transactions;


namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController : BaseApiController
    {


        #region 保存Simotics Motors(1LE1、1RP4、1LE5-UI1)信息
        [HttpPost]
        public string Post_BaseMLFBSave(dynamic obj)
        {
            Auth_User user = currentUserInfo.GetAuthUser();
            int result = 0;
            if (obj != null)
            {
                // Expects the payload to carry both BaseMLFBInfo and BaseMLFBMDInfo members as
                // JSON.
                Base_MLFB MLFB = JsonConvert.DeserializeObject<Base_MLFB>(obj.BaseMLFBInfo.ToString());
                Base_MLFB_MD MLFBMD = JsonConvert.DeserializeObject<Base_MLFB_MD>(obj.BaseMLFBMDInfo.ToString());

                // Strips backslashes, slashes, quotes, hyphens, plus and equals signs before any
                // check. For example, "1LE1-003/AB" becomes "1LE1003AB", and that normalized form
                // is what gets compared and stored.
                MLFB.Mlfb_Sort_Option = MLFB.Mlfb_Sort_Option.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("+", "").Replace("=", "");
                if (MLFB.Mlfb_Sort_Option.Contains("Z"))
                {
                    // Only options containing "Z" pass through SortZOption.
                    MLFB.Mlfb_Sort_Option = new API.WebApiClass().SortZOption(MLFB.Mlfb_Sort_Option);
                }
                // Keeps the detail record on the same key as the main record, which the read
                // endpoint depends on.
                MLFBMD.MLFB_Sort_Option = MLFB.Mlfb_Sort_Option;

                List<Auth_Role> roleOrg = currentUserInfo.GetAuthRoleOrg();
                // Takes the organisation from the first role entry, so the user needs at least
                // one.
                string org1 = roleOrg[0].Org1;
                string org2 = roleOrg[0].Org2;
                MLFBMD.Org1 = org1;
                MLFBMD.Org2 = org2;

                // Excluding the record's own ID lets an edit keep its option unchanged. A new
                // record has ID 0, so any match blocks it.
                Base_MLFB MLFBInfo = BaseMLFBService.FindEntityByNoTracking(u => u.Mlfb_Sort_Option == MLFB.Mlfb_Sort_Option && u.ID != MLFB.ID);
                if (MLFBInfo != null)
                {
                    message = Enum_Message.MLFB_Error;
                    datenew = new { data = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // Both duplicate checks return before the transaction is opened, so nothing is
                // written on a conflict.
                Base_MLFB_MD MLFBMD_Info = BaseMLFBMDService.FindEntityByNoTracking(u => u.MLFB_Sort_Option == MLFBMD.MLFB_Sort_Option && u.ID != MLFBMD.ID);
                if (MLFBMD_Info != null)
                {
                    message = Enum_Message.MLFB_Error;
                    datenew = new { data = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                TransactionOptions opts = new TransactionOptions();
                opts.IsolationLevel = IsolationLevel.ReadCommitted;
                opts.Timeout = new TimeSpan(0, 0, 60);

                // Both writes join this scope. Unless Complete is reached, disposing the scope
                // rolls them back.
                using (TransactionScope sacs = new TransactionScope(TransactionScopeOption.Required, opts))
                {
                    try
                    {
                        if (MLFB.ID == 0)
                        {
                            MLFB.Create_On = DateTime.Now;
                            MLFB.Create_By = user.ID;
                            MLFB.Update_On = DateTime.Now;
                            MLFB.Update_By = user.ID;

                            MLFBMD.Create_On = DateTime.Now;
                            MLFBMD.Create_By = user.ID;
                            MLFBMD.Update_On = DateTime.Now;
                            MLFBMD.Update_By = user.ID;

                            result = BaseMLFBService.Insert(MLFB);
                            // Sums the rows reported by both writes, so the total is positive if
                            // either one wrote.
                            result = result + BaseMLFBMDService.Insert(MLFBMD);
                        }
                        else
                        {
                            // An unset DateTime equals DateTime.MinValue, which means no creation
                            // time came from the client.
                            if (MLFB.Create_On == new DateTime())
                            {
                                MLFB.Create_On = DateTime.Now;
                            }
                            MLFB.Update_On = DateTime.Now;
                            MLFB.Update_By = user.ID;

                            if (MLFBMD.Create_On == new DateTime())
                            {
                                MLFBMD.Create_On = DateTime.Now;
                            }
                            MLFBMD.Update_On = DateTime.Now;
                            MLFBMD.Update_By = user.ID;

                            result = BaseMLFBService.Update(MLFB);
                            result = result + BaseMLFBMDService.Update(MLFBMD);
                        }
                        // A zero total skips Complete, which rolls back and reports a save error.
                        if (result > 0)
                        {
                            sacs.Complete();
                            message = Enum_Message.Save_Success;
                        }
                        else
                        {
                            message = Enum_Message.Save_Error;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown exception also skips Complete, so both writes roll back before
                        // the generic error is returned.
                        LogHelper.WriteLog("MLFBSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.Error;
                    }
                }
            }
            else
            {
                message = Enum_Message.Save_NoDate;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 筛选Simotics Motors(1LE1、1RP4、1LE5-UI1)信息
        [HttpGet]
        public string Get_BaseMLFB_Info(string Mlfb_Sort_Option)
        {
            // Matches the option exactly as given, with none of the save-time normalization.
            // Either record may come back null.
            Base_MLFB MLFB = BaseMLFBService.IQueryable(u => u.Mlfb_Sort_Option == Mlfb_Sort_Option).FirstOrDefault();
            Base_MLFB_MD MLFBMD = BaseMLFBMDService.IQueryable(u => u.MLFB_Sort_Option == Mlfb_Sort_Option).FirstOrDefault();
            datenew = new { MLFBInfo = MLFB, MLFBMDInfo = MLFBMD };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion


    }
}
