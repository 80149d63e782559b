/*
 * Two HTTP POST actions move a PAB order and its detail lines back into the workflow, either as a
 * sent-back order (status 9) or as a resubmitted split order (status 1). Each action deserializes
 * the header and lines from the posted JSON and stamps the header with the current user and time.
 * It resets every line's shipping status and gathers header, lines and change-log rows into one
 * dictionary. It saves the dictionary through PabOrderService.SaveData and, only on an "ok"
 * result, runs the mail stored procedure with a status code. The outcome goes into the shared
 * message field, which is returned with status and datenew through APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Transactions;



using System.Web.Mvc;

using SPR.WebAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Spire.Xls;

using EMSPR.Model;
using EMSPR.IBLL;
using EMSPR.Common;
using EMSPR.Model.Enum;
using EMSPR.DALFactory;


namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {

        #region 退回修改
        /// <summary>
        /// Sends an order back for changes; a second call for an order already at status 9 is
        /// rejected by the CheckStatus guard.
        /// </summary>
        [HttpPost]
        public string Post_DisGoBack(dynamic obj)
        {
            //接收参数
            Proc_Pab_Order orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());

            // The posted object must carry both orderInfo and dtInfo members, because each is read
            // through the dynamic obj.
            List<Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            V_User_Info user = currentUserInfo.GetUserInfo();
            SaveDataOperation location = SaveDataOperation.Update;

            if (orderInfo != null)
            {
                //已保存的单据才可以提交，不允许重复提交
                if (CheckStatus(orderInfo.FORMID, WorkFlowStatus.Staus9.ToString()) == true)
                {
                    // The order is already at status 9, so nothing is saved and no mail is sent.
                    message = Enum_Message.message_0108;
                }
                else
                {
                    //更改提交人、修改人、修改时间
                    orderInfo.Modified_Date = DateTime.Now;
                    orderInfo.Modified_By = user.ID;
                    orderInfo.Status = 9;
                    orderInfo.Staus9_Date = DateTime.Now; //保存时间

                    //更改子表
                    dtInfo.ForEach(u =>
                    {
                        // Every line gets the header's FORMID, so lines posted without an order id
                        // are still saved under this order.
                        u.Ship_Status = 0;
                        u.FORMID = orderInfo.FORMID;
                    });


                    // The keys name the tables, and SaveData receives all three entries in one
                    // call.
                    Dictionary<string, object> dicAll = new Dictionary<string, object>();
                    dicAll.Add("Proc_Pab_Order", orderInfo);
                    dicAll.Add("Proc_Pab_Order_DT", dtInfo);

                    //存到日志表里
                    List<Proc_Pab_Product_Change_Log> addLogList = Post_MlfbUpdateLog(orderInfo.FORMID, dtInfo);
                    // The change-log rows are built from the incoming lines before the save.
                    dicAll.Add("Proc_Pab_Product_Change_Log", addLogList);

                    string result = PabOrderService.SaveData(location, dicAll, orderInfo.FORMID.ToString());
                    message = result == "ok" ? Enum_Message.message_0101 : Enum_Message.message_0102;

                    // Mail runs only after a successful save, and a mail failure is logged without
                    // changing the message already chosen.
                    if (result == "ok")
                    {
                        //发送邮件
                        try
                        {
                            // Single quotes in FORMID are doubled so the id stays inside its
                            // quoted literal, and status code 3 is passed to the mail procedure.
                            string sql = "exec SP_PabOrder_SendMail @FORMIDs='" + orderInfo.FORMID.ToString().Replace("'", "''") + "',@Status=N'3'";
                            pc.ExecuteNonQuery(sql);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteLog("Post_DisGoBack 邮件发送失败,错误信息:" + e.Message.ToString());
                        }
                    }
                }

            }
            else
            {
                message = Enum_Message.message_0018;
            }

            // The first argument is always true, so callers have to read the message to tell
            // success from failure.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 拆分单退回修改重新提交
        /// <summary>
        /// Unlike Post_DisGoBack, this action has no status check, so it saves and mails again on
        /// every call.
        /// </summary>
        [HttpPost]
        public string Post_PabSubmitAgain(dynamic obj)
        {
            //接收参数
            Proc_Pab_Order orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());

            List<Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            V_User_Info user = currentUserInfo.GetUserInfo();
            SaveDataOperation location = SaveDataOperation.Update;

            if (orderInfo != null)
            {
                //更改提交人、修改人、修改时间
                orderInfo.Modified_Date = DateTime.Now;
                orderInfo.Modified_By = user.ID;
                // Status 1 also sets Staus1_Date; Staus2_Date is cleared only after the save
                // succeeds.
                orderInfo.Status = 1;//重新提交
                orderInfo.Staus1_Date = DateTime.Now; //保存时间

                //更改子表
                dtInfo.ForEach(u =>
                {
                    u.Ship_Status = 0;
                    u.FORMID = orderInfo.FORMID;
                });


                Dictionary<string, object> dicAll = new Dictionary<string, object>();
                dicAll.Add("Proc_Pab_Order", orderInfo);
                dicAll.Add("Proc_Pab_Order_DT", dtInfo);

                //存到日志表里
                List<Proc_Pab_Product_Change_Log> addLogList = Post_MlfbUpdateLog(orderInfo.FORMID, dtInfo);
                dicAll.Add("Proc_Pab_Product_Change_Log", addLogList);

                string result = PabOrderService.SaveData(location, dicAll, orderInfo.FORMID.ToString());
                message = result == "ok" ? Enum_Message.message_0031 : Enum_Message.message_0032;

                if (result == "ok")
                {
                    //清除提交时间
                    string sqltime = "update Proc_Pab_Order set Staus2_Date=NULL where formid='" + orderInfo.FORMID.ToString().Replace("'", "''") + "'";
                    // This update runs outside the try block, so an exception here escapes the
                    // action and the mail is never sent.
                    pc.ExecuteNonQuery(sqltime);
                    //发送邮件
                    try
                    {
                        // Status code 4 is passed to the mail procedure for this resubmit path.
                        string sql = "exec SP_PabOrder_SendMail @FORMIDs='" + orderInfo.FORMID.ToString().Replace("'", "''") + "',@Status=N'4'";
                        pc.ExecuteNonQuery(sql);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteLog("Post_PabSubmitAgain 邮件发送失败,错误信息:" + e.Message.ToString());
                    }
                }
            }
            else
            {
                message = Enum_Message.message_0018;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
