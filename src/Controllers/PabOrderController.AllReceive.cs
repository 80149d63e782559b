/*
 * Handles order actions for a partial controller: bulk receipt of shipped lines, rating an order,
 * pinning and unpinning orders for two parties, and building a change log between stored and
 * submitted order lines. Receipt walks each open ship-receive record for the order's Req_NO, marks
 * it received, adds its Ship_Qty to the matching detail line through raw SQL, and may then move
 * the header from status 5 to 6. Most actions report through the shared message, status and
 * datenew members via APIResult.ResponseJson. The log builder instead returns its entries and does
 * not save them itself.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using System.Web.Mvc;
namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        #region 成员接口
        #endregion


        /// <summary>
        /// 盘厂全部物料确认
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_PabAllReceive(object obj)
        {
            // Sums the rows affected by every record and detail-line update, so any nonzero total
            // reports success even if only part of the work took effect.
            int count = 0;
             Proc_Pab_Order pabOrder = null;
            try
            {
               
                // The body must carry an orderInfo member holding order JSON, which
                // Convert.ToString turns into text for Json.NET. A missing member or malformed
                // JSON throws and ends in the catch as a generic failure.
                pabOrder = JsonConvert.DeserializeObject<Proc_Pab_Order>(Convert.ToString(((dynamic)obj).orderInfo));
                if (pabOrder != null)
                {
                    // Takes only records not yet received, and treats a null Is_Receive as not
                    // received. A repeated call therefore skips confirmed records and does not add
                    // their quantities a second time.
                    List<Proc_Pab_Ship_Receive> shipReceiveList = ProcPabShipReceiveService.FindList(u => u.Req_NO == pabOrder.Req_NO && (u.Is_Receive == false || u.Is_Receive == null)).ToList();
                    shipReceiveList.ForEach(u =>
                    {

                        u.Is_Receive = true;
                        u.Receive_Date = DateTime.Now;
                        count += ProcPabShipReceiveService.Update(u);

                        // Reads the detail line without tracking, so each pass sees values written
                        // by earlier raw SQL. Two receive records that point at one detail line
                        // then accumulate instead of the second overwriting the first.
                        var order = PabOrderDtService.IQueryable(m => m.Id == u.PabOrder_DT_Id).AsNoTracking().FirstOrDefault();
                        if (order != null)
                        {
                            // A null quantity turns into an empty string, so it counts as 0. For
                            // example, Has_Receive_Qty null and Ship_Qty 5 give a total of 5,
                            // while 3 and 5 give 8.
                            int? ship_Qty_Has = string.IsNullOrEmpty(order.Has_Receive_Qty.ToString()) ? 0 : order.Has_Receive_Qty;
                            int? receive_Qty = string.IsNullOrEmpty(u.Ship_Qty.ToString()) ? 0 : u.Ship_Qty;

                            int? shipReceiveQty_had = ship_Qty_Has + receive_Qty;
                            int? feedback_Qty = order.Feedback_Qty;
                            // Remaining is Feedback_Qty minus the new total, for example 10 minus
                            // 8 gives 2. A null Feedback_Qty makes the result null.
                            int? have_not_ship_Qty = feedback_Qty - shipReceiveQty_had;


                            int? shipStatus = order.Ship_Status;
                            // Ship_Status becomes 2 only when nothing is left to ship and the
                            // received total equals the shipped total, for example Can_Ship_Qty 0
                            // with Has_Ship_Qty 8 and a total of 8. Otherwise the stored status is
                            // kept.
                            if (order.Can_Ship_Qty == 0 && order.Has_Ship_Qty == shipReceiveQty_had)
                            {
                                shipStatus = 2;
                            }

                            // Casting to object lets null values be written as the literal NULL.
                            // The affected-row count is added to count.
                            count += pc.ExecuteNonQuery("update Proc_Pab_Order_DT set Has_Receive_Qty=" + ((object)shipReceiveQty_had ?? "NULL") + ",Ship_Status=" + ((object)shipStatus ?? "NULL") + ",HasNo_Receive_Qty=" + ((object)have_not_ship_Qty ?? "NULL") + " where Id=" + u.PabOrder_DT_Id + "");
                        }



                    });
                    // Reloads the header by FORMID after the loop, so the status check uses stored
                    // state rather than the posted JSON.
                    Proc_Pab_Order ord = PabOrderService.FindEntityByNoTracking(u => u.FORMID == pabOrder.FORMID);
                    if (ord != null && ord.Status == 5)
                    {
                        // c is true only when no open receive record remains for the Req_NO. Only
                        // then does the header move from 5 to 6. The result of this Update is not
                        // added to count.
                        bool? c = ProcPabShipReceiveService.FindEntityByNoTracking(u => u.Req_NO == pabOrder.Req_NO && (u.Is_Receive == false || u.Is_Receive == null)) == null;
                        if (c == true)
                        {
                            ord.Status = 6;
                            ord.Staus6_Date = DateTime.Now;
                            PabOrderService.Update(ord);
                        }
                    }
                    if (count > 0)
                    {
                        message = Enum_Message.收货成功;
                    }
                    else
                    {
                        message = Enum_Message.收货失败;
                    }
                }
                else
                {
                    message = Enum_Message.数据为空;
                    // An empty order returns here before any lookup or update.
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with its source and stack. The response then carries the
                // generic failure message.
                LogHelper.WriteLog("Post_PabAllReceive:" + DateTime.Now.ToString() + "盘厂收货错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                message = Enum_Message.操作失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 盘厂评价
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_PabSorce(object obj)
        {
            int count = 0;
            Proc_Pab_Order pabOrder = null;
            // Runs the rating under ReadCommitted isolation with a one-minute timeout.
            TransactionOptions transactionOptions = new TransactionOptions();
            transactionOptions.IsolationLevel = IsolationLevel.ReadCommitted;
            transactionOptions.Timeout = new TimeSpan(0, 1, 0);
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                try
                {
                    // The posted order itself is stamped with status 7 and its date and passed to
                    // Update, rather than a reloaded row.
                    pabOrder = JsonConvert.DeserializeObject<Proc_Pab_Order>(Convert.ToString(((dynamic)obj).orderInfo));
                    if (pabOrder != null)
                    {
                        pabOrder.Staus7_Date = DateTime.Now;
                        pabOrder.Status = 7;
                        count += PabOrderService.Update(pabOrder);
                        if (count > 0)
                        {
                            // Completes the scope only when Update reports rows. Otherwise the
                            // scope is disposed without completing and its work rolls back.
                            ts.Complete();
                            message = Enum_Message.操作成功;
                        }
                        else
                        {
                            message = Enum_Message.操作失败;
                        }
                    }
                    else
                    {
                        message = Enum_Message.数据为空;
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("Post_PabSorce:" + DateTime.Now.ToString() + "评价错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = Enum_Message.操作失败;
                }
                finally
                {
                    ts.Dispose();
                }
            }
            // The mail runs only after a successful rating and outside the scope. A mail failure
            // is logged and swallowed, so it does not undo or fail the rating.
            if (message == Enum_Message.操作成功)
            {
                //邮件发送
                try
                {
                    // Passes the order's FORMID and status '8' to the mail procedure. pabOrder is
                    // non-null here because success requires it.
                    pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs='" + pabOrder.FORMID.ToString() + "',@Status=N'8'");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("Post_PabReceive 邮件发送失败,错误信息:" + ex.Message.ToString() + "");
                }
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 盘厂置顶
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Topping_Pab(string formid)
        {
            // new Guid throws on a malformed formid, and that exception is not caught here. The
            // parsed Guid is what goes into the SQL text.
            Guid id = new Guid(formid);
            // Failure is flagged only when ExecuteNonQuery returns a negative value. If no row
            // matched, message is left as it was.
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set Is_Top_Pab=1, Top_Date_Pab=GETDATE() where formid='" + id + "'") < 0)
            {
                message = Enum_Message.操作失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 盘厂取消置顶
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Unpin_Pab(string formid)
        {
            Guid id = new Guid(formid);
            // Mirror of the pin action: it clears the flag and sets the pin date to NULL, using
            // the same failure rule.
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set Is_Top_Pab=0, Top_Date_Pab=NULL  where formid='" + id + "'") < 0)
            {
                message = Enum_Message.操作失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }



        /// <summary>
        /// 分销商置顶
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Topping_Dis(string formid)
        {
            Guid id = new Guid(formid);
            // Uses the separate Is_Top_Dis and Top_Date_Dis columns, so this pin is independent of
            // Is_Top_Pab.
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set Is_Top_Dis=1, Top_Date_Dis=GETDATE() where formid='" + id + "'") < 0)
            {
                message = Enum_Message.操作失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 分销商取消置顶
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Unpin_Dis(string formid)
        {
            Guid id = new Guid(formid);
            // Clears only the second party's pin and date.
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set Is_Top_Dis=0, Top_Date_Dis=NULL  where formid='" + id + "'") < 0)
            {
                message = Enum_Message.操作失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 比较物料代码，及数量，保存日志
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="orderDtsNew"></param>
        [HttpPost]
        public List<Proc_Pab_Product_Change_Log> Post_MlfbUpdateLog(Guid formid, List<Proc_Pab_Order_DT> orderDtsNew)
        {
            // Lines are matched by the pair of Mlfb and Sort_No. Entries come out with deletions
            // first, then changes and additions in submitted order.
            List<Proc_Pab_Product_Change_Log> pabProductChangeLogList = new List<Proc_Pab_Product_Change_Log>();

            try
            {
                var oldOrderDts = PabOrderDtService.FindList(u => u.FORMID == formid).ToList();
                // Each entry is stamped with the current user's Login_ID. A failure here ends in
                // the catch.
                var userInfo = currentUserInfo.GetUserInfo();
                // Deletion pass: every stored line with no submitted line of the same pair yields
                // one 删除 entry. For example, stored (A,1),(B,2) and submitted (A,1) log a deletion
                // of B, number 2.
                oldOrderDts.ForEach(o =>
                {
                    string oMlfb = o.Mlfb;
                    int? oqty = o.Feedback_Qty;
                    int? oSort_No = o.Sort_No;
                    // flag becomes 1 once any submitted line matches. The inner loop keeps
                    // scanning, but only the match matters.
                    int flag = 0;
                    orderDtsNew.ForEach(n =>
                    {
                        string nMlfb = n.Mlfb;
                        int? nSort_No = n.Sort_No;
                        if (oMlfb == nMlfb && oSort_No == nSort_No)
                        {
                            flag = 1;
                        }
                    });
                    if (flag == 0)
                    {
                        Proc_Pab_Product_Change_Log entity = new Proc_Pab_Product_Change_Log()
                        {
                            FORMID = formid,
                            Sort_No = oSort_No,
                            Mlfb = oMlfb,
                            Operate = "删除",
                            Modify_BY = userInfo.Login_ID,
                            Modify_Date = DateTime.Now,
                            Amendments = "删除了物料" + oMlfb + "，序号：" + oSort_No + ",数量：" + oqty
                        };
                        pabProductChangeLogList.Add(entity);
                    }
                });

                // Second pass: each submitted line is looked up in storage by FORMID, Mlfb and
                // Sort_No. A found line yields one 修改 entry per differing field, and a missing one
                // yields a 新增 entry.
                orderDtsNew.ForEach(n =>
                {
                    string nMlfb = n.Mlfb;
                    int? nqty = n.Feedback_Qty;
                    DateTime? nrequest = n.Requested_Elivery_Date;
                    DateTime? ncomfirm = n.Confirm_Delivery_Date;
                    int? nSort_No = n.Sort_No;
                    // Issues one query per submitted line. The result is compared against the
                    // submitted values but never changed here.
                    var order = PabOrderDtService.FindEntityByNoTracking(u => u.FORMID == formid && u.Mlfb == nMlfb && u.Sort_No == nSort_No);
                    if (order != null)
                    {
                        DateTime? orequest = order.Requested_Elivery_Date;
                        DateTime? ocomfirm = order.Confirm_Delivery_Date;
                        int? oqty = order.Feedback_Qty;
                        // The comparison uses the full DateTime while the text shows only the
                        // short date. A change in time of day alone logs an entry whose before and
                        // after read the same.
                        if (nrequest != orequest)
                        {
                            Proc_Pab_Product_Change_Log entity = new Proc_Pab_Product_Change_Log()
                            {
                                FORMID = formid,
                                Sort_No = nSort_No,
                                Mlfb = nMlfb,
                                Operate = "修改",
                                Modify_BY = userInfo.Login_ID,
                                Modify_Date = DateTime.Now,
                                Amendments = "修改了盘厂要求交货日期，修改前：" + String.Format("{0:d}", orequest) + ",修改后：" + String.Format("{0:d}", nrequest)
                            };
                            pabProductChangeLogList.Add(entity);
                        }
                        if (ocomfirm != ncomfirm)
                        {
                            Proc_Pab_Product_Change_Log entity = new Proc_Pab_Product_Change_Log()
                            {
                                FORMID = formid,
                                Sort_No = nSort_No,
                                Mlfb = nMlfb,
                                Operate = "修改",
                                Modify_BY = userInfo.Login_ID,
                                Modify_Date = DateTime.Now,
                                Amendments = "修改了分销商确认交货日期，修改前：" + String.Format("{0:d}", ocomfirm) + ",修改后：" + String.Format("{0:d}", ncomfirm)
                            };
                            pabProductChangeLogList.Add(entity);
                        }
                        // For example, a stored quantity of 10 and a submitted 12 log
                        // 修改了数量，修改前：10,修改后：12.
                        if (oqty != nqty)
                        {
                            Proc_Pab_Product_Change_Log entity = new Proc_Pab_Product_Change_Log()
                            {
                                FORMID = formid,
                                Sort_No = nSort_No,
                                Mlfb = nMlfb,
                                Operate = "修改",
                                Modify_BY = userInfo.Login_ID,
                                Modify_Date = DateTime.Now,
                                Amendments = "修改了数量，修改前：" + oqty + ",修改后：" + nqty
                            };
                            pabProductChangeLogList.Add(entity);
                        }
                    }
                    else
                    {
                        Proc_Pab_Product_Change_Log entity = new Proc_Pab_Product_Change_Log()
                        {
                            FORMID = formid,
                            Sort_No = nSort_No,
                            Mlfb = nMlfb,
                            Operate = "新增",
                            Modify_BY = userInfo.Login_ID,
                            Modify_Date = DateTime.Now,
                            Amendments = "新增了物料" + nMlfb + "，序号：" + nSort_No + ",数量：" + nqty
                        };
                        pabProductChangeLogList.Add(entity);
                    }
                });
                return pabProductChangeLogList;
            }
            catch (Exception ex)
            {
                // On an exception, the entries built so far are still returned and message is set
                // to failure.
                LogHelper.WriteLog("Post_MlfbUpdateLog:" + DateTime.Now.ToString() + "写日志错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                message = Enum_Message.操作失败;
            }
            return pabProductChangeLogList;
        }
    }
}
