/*
 * Handles three POST endpoints of the partial PabOrderController for final confirmation,
 * cancellation and line saving of a Pab order, each taking a dynamic JSON body whose orderInfo or
 * dtInfo members are deserialized into model objects. Final confirmation saves the header, its
 * lines and a product change log through one PabOrderService.SaveData call, then closes sibling
 * orders sharing the same ReqID and asks a stored procedure to send mail. Cancellation and line
 * saving run inside a ReadCommitted TransactionScope with a one-minute timeout and commit only
 * when at least one row was updated. Every endpoint reports its outcome through the shared message
 * field and returns APIResult.ResponseJson with true as its first argument.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Transactions;
using System.Web.Mvc;
using EMSPR.Common;
using EMSPR.IBLL;

using SPR.WebAPI.Models;
using Newtonsoft.Json;
using EMSPR.Model;
using EMSPR.Model.Enum;
using DataTable = System.Data.DataTable;
using System.Data.SqlClient;
using System.Data;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {


        /// <summary>
        /// Marks the order as replied, resets every line's shipping and receiving counters, and
        /// saves header, lines and change log together under the order's FORMID; only an "ok"
        /// result from SaveData triggers the follow-up SQL and mail.
        /// </summary>
        [HttpPost]
        public string Post_PabFinalConfirm(dynamic obj)
        {
            Proc_Pab_Order orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());

            List<Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            V_User_Info user = currentUserInfo.GetUserInfo();
            // AddNew is the only operation ever passed to SaveData here, even though the header
            // arrives from an existing order.
            SaveDataOperation type = SaveDataOperation.AddNew;
            if (orderInfo != null)
            {
                orderInfo.Modified_Date = System.DateTime.Now;
                orderInfo.Modified_By = user.ID;

                ////标识为最终确认状态
                orderInfo.Status = (int)Enum_Status.PabReply;
                orderInfo.Staus3_Date = System.DateTime.Now;
                // Each line restarts with nothing shipped or received, so every remaining quantity
                // equals Feedback_Qty; for example, Feedback_Qty 10 gives Can_Ship_Qty 10,
                // HasNo_Receive_Qty 10 and zero for the Has_ counters. Copying FORMID ties each
                // line to this header.
                dtInfo.ForEach(u =>
                {
                   u.Ship_Status = (int)Enum_Ship_Status.no_ship;
                    u.Siemens_Has_Qty = 0;
                    u.Siemens_Can_Qty = u.Feedback_Qty;
                    u.Has_Ship_Qty = 0;
                    u.Can_Ship_Qty = u.Feedback_Qty;
                    u.Has_Receive_Qty = 0;
                    u.HasNo_Receive_Qty = u.Feedback_Qty;
                    u.FORMID = orderInfo.FORMID;
                });

                ////等价子料号，交换时需要备案
                Dictionary<string, object> orderTables = new Dictionary<string, object>();
                // The dictionary keys are table names, and SaveData receives all three entries in
                // the one call.
                orderTables.Add("Proc_Pab_Order", orderInfo);
                orderTables.Add("Proc_Pab_Order_DT", dtInfo);

                // The log is built after the ForEach, so Post_MlfbUpdateLog sees lines that
                // already carry the reset quantities and the header's FORMID.
                List<Proc_Pab_Product_Change_Log> Changelog = Post_MlfbUpdateLog(orderInfo.FORMID, dtInfo);
                orderTables.Add("Proc_Pab_Product_Change_Log", Changelog);
                //提交订单行表和订单Sbom头表信息
                string val = PabOrderService.SaveData(type, orderTables, orderInfo.FORMID.ToString());

                //如果保存成功,则往备品备件经销商订单表中
                if (val == "ok")
                {
                    //如果订单为最终确认，则必须最终确认。其他状态为最终确认的为取消
                    //更改的是盘厂订单的状态 将盘厂订单状态改为 取消
                    //1.当前单的状态改为取消，明确当前取消的原因,改变当前条目为最终确认。
                    //2.当前条目改为最终确认。
                    pc.ExecuteNonQuery("UPDATE dbo.Proc_Pab_Order SET Status=8 ,Staus8_Date=GETDATE(),Comments_Closed=N'盘厂已与其他分销商确认' WHERE ReqID='" + Convert.ToString(orderInfo.ReqID).Replace("'", "''") + "' AND Req_NO!='" + Convert.ToString(orderInfo.Req_NO).Replace("'", "''") + "' ");
                    // The preceding UPDATE sets Status to 8 and records a closing comment on every
                    // order with this ReqID except the one whose Req_NO matches; success is
                    // reported once it runs, whatever happens with the mail.
                    message = Enum_Message.message_type_95;
                    // A mail failure is only logged and never changes the success message.
                    try
                    {
                        ///发送邮件通知
                        pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs='" + orderInfo.FORMID.ToString() + "',@Status=N'5'");
                    }
                    catch (Exception E)
                    {
                        LogHelper.WriteLog("Post_PabFinalConfirm 邮件发送失败,错误信息:" + E.Message.ToString());
                    }
                   
                }
                else                
                {
                    message = Enum_Message.message_type_96;
                }
            }
            else
            {
                message = Enum_Message.message_type_18;
            }
            // status and datenew come from outside this method and are returned unchanged.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Refuses the change when CheckStatus reports the "Staus4" status for this FORMID;
        /// otherwise it sets the cancel status and Staus4_Date and updates the header inside a
        /// transaction.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 取消盘厂订单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string Post_DisConfirmPreOrder(dynamic obj)
        {
            //修改订单
            int result = 0;
            Proc_Pab_Order orderInfo = null;
            V_User_Info user = currentUserInfo.GetUserInfo();
            TransactionOptions option = new TransactionOptions();
            option.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            option.Timeout = new TimeSpan(0, 1, 0);
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                try
                {
                    orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());
                    if (orderInfo != null)
                    {
                        // Already in that status: nothing is written and the scope ends without
                        // Complete.
                        if (CheckStatus(orderInfo.FORMID, "Staus4"))
                        {
                            message = Enum_Message.pab_Orderfinalconfirmation;
                        }
                        else
                        {
                            orderInfo.Modified_Date = System.DateTime.Now;
                            orderInfo.Modified_By = user.ID;
                            orderInfo.Status = (int)Enum_Status.PabCancelConfirm;
                            orderInfo.Staus4_Date = System.DateTime.Now;
                            result += PabOrderService.Update(orderInfo);
                            
                            // A zero row count leaves the scope uncompleted, so disposing it rolls
                            // back.
                            if (result > 0)
                            {
                                scope.Complete();
                                message = Enum_Message.message_type_95;
                            }
                            else
                            {
                                message = Enum_Message.message_type_96;
                            }

                        }
                    }
                    else
                    {
                        message = Enum_Message.message_type_18;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions, including a failed deserialization, are logged with time, source
                    // and stack trace and reported as message_type_0; Complete was never reached,
                    // so the transaction is rolled back.
                    LogHelper.WriteLog("Post_DisConfirmPreOrder:" + System.DateTime.Now.ToString() + "错误" + e.ToString() +
                        "错误源：" + e.Source + "堆栈信息：" + e.StackTrace);
                    message = Enum_Message.message_type_0;
                }
                finally
                {
                    scope.Dispose();
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        

        /// <summary>
        /// 厂新SBOM订单保存功能
        /// </summary>
        /// <param name="obj"></param>
        [HttpPost]
        public string Post_PabSaveOrder(dynamic obj)
        {
            //修改订单
            int result = 0;
            // Every line update shares this ambient transaction, so the lines commit or roll back
            // as a group.
            TransactionOptions option = new TransactionOptions();
            option.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            option.Timeout = new TimeSpan(0, 1, 0);
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, option))
            {
                try
                {
                    List<Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());
                    if (dtInfo != null)
                    {
                        // Row counts are summed across lines; with three lines of which two
                        // update, result is 2 and all updates commit, while only a total of zero
                        // rolls back.
                        dtInfo.ForEach(u =>
                        {
                            result += PabOrderDtService.Update(u);
                        });

                        if (result > 0)
                        {
                            scope.Complete();
                            message = Enum_Message.message_type_1;
                            LogHelper.WriteLog("Post_PabSaveOrder:success");
                        }
                        else
                        {
                            message = Enum_Message.message_type_0;
                            LogHelper.WriteLog("Post_PabSaveOrder:fail");
                        }
                    }
                    else
                    {
                        // Reached when dtInfo is JSON null; nothing is updated and the scope ends
                        // uncompleted.
                        message = Enum_Message.message_type_18;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("Post_PabSaveOrder:" + System.DateTime.Now.ToString() + "保存错误" + e.ToString() +
                        "错误源：" + e.Source + "堆栈信息：" + e.StackTrace);
                    message = Enum_Message.message_type_0;

                }
                finally
                {
                    scope.Dispose();
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
