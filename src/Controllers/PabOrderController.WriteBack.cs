/*
 * Serves three order endpoints on the partial controller. The first prices the lines of a quote
 * form against an agreement's hot-sale tiers. It sums list price times quantity over the eligible
 * lines, uses that total to pick each line's tier discount, clears lines hit by an exclude rule
 * and returns the table through datenew. The other two are mirror images, each inside a 60-second
 * ReadCommitted transaction. Writing back an order number adds each matched line's ordered
 * quantity to its already-ordered count and records batch rows, while deleting it subtracts the
 * quantity and removes those batch rows. All three report through the shared message, status and
 * datenew members.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using System.Web.Http;
using EMSPR.Common;
using System.Transactions;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {

        /// <summary>
        /// 根据报价单Id，根据热卖品规则， 获取MLFB明细初始特批折扣率（热卖品是按物料）  
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="agreementNo"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public string Post_MLFB_Special_Discount_Off(string formid, string agreementNo)
        {
            // Any exception from the queries or the row loop ends in the catch, which sets the
            // failure message; the response is still built from whatever datenew holds at that
            // point.
            try
            {
                // Doubling single quotes keeps each value inside the quoted SQL literal it is
                // formatted into, and null becomes an empty string.
                string safeFormid = (formid ?? string.Empty).Replace("'", "''");
                string safeAgreementNo = (agreementNo ?? string.Empty).Replace("'", "''");
                // Sums over lines with a positive quantity that match an agreement detail row,
                // where a blank PG1 to PG4 on the detail acts as a wildcard and the line's MLFB
                // must not match the detail's exclude pattern; the outer isnull yields 0 when no
                // line matches.
                string sqlTotal = string.Format(@"select isnull(sum(isnull(a.Siemens_Qty,0)*b.list_price),0) totalListPrice 
                                    FROM Proc_Pab_Order_DT a  
                                    INNER  join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option AND a.FORMID='{0}' and a.Siemens_Qty>0
                                    INNER join Base_Agreement_Detail bt on b.PG0 = bt.PG0 and(b.PG1 = bt.PG1 or isnull(bt.PG1, '') = '')   and(b.PG2 = bt.PG2 or isnull(bt.PG2, '') = '')  and(b.PG3 = bt.PG3 or isnull(bt.PG3, '') = '')  and(b.PG4 = bt.PG4 or isnull(bt.PG4, '') = '') and a.mlfb not like isnull(bt.exclude_rule, '') and agreement_no = '{1}'
                                   ", safeFormid, safeAgreementNo);
                // The total comes back as text and is formatted straight into the next query as a
                // quoted literal.
                string totalListPrice = pc.ExecuteScalar(sqlTotal);
                string safeTotalListPrice = (totalListPrice ?? string.Empty).Replace("'", "''");
                // The CASE picks a tier by where the order total lies. With step1 10000 and step2
                // 20000, a total of 15000 takes step1_discount. A step of 0 or null leaves the
                // tier below it without an upper bound. Left joins keep lines with no agreement
                // match, and their discount stays null.
                string sqlSearch = string.Format(@" select a.id,a.Feedback_Qty,a.Siemens_Qty,a.Sort_No,d.*,b.Mlfb_Sort_Option,b.Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,
				case when '{1}'>= isnull(step1,0) and ( '{1}' <= isnull(step2,0) or isnull(step2,0)=0) then bt.step1_discount  
                                       when '{1}'>= isnull(step2,0) and ( '{1}' <= isnull(step3,0) or isnull(step3,0)=0) then bt.step2_discount  
                                       when '{1}'>isnull(step3,0) then bt.step3_discount end Initial_Special_Discount_Off,
				b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Org1,b.Org2,Exclude_Rule
				from Proc_Pab_Order_DT a
				left join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option 
                left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
                 left join Base_Agreement_Detail bt on b.PG0=bt.PG0 and (b.PG1=bt.PG1 or isnull(bt.PG1,'')='')   and (b.PG2=bt.PG2 or isnull(bt.PG2,'')='')  and (b.PG3=bt.PG3 or isnull(bt.PG3,'')='')  and (b.PG4=bt.PG4 or isnull(bt.PG4,'')='') and a.mlfb not like isnull(bt.exclude_rule,'') and agreement_no='{2}'
				where a.FORMID='{0}' and b.Mlfb_Sort_Option is not null and a.Siemens_Qty>0 order by a.Sort_No", safeFormid, safeTotalListPrice, safeAgreementNo);
                LogHelper.WriteLog("Post_MLFB_Special_Discount_Off,formid=" + formid + ",agreementNo=" + agreementNo + ",totalListPrice=" + totalListPrice + ", sqlSearch=" + sqlSearch);
                DataTable dtSearch = pc.ExecuteDataTable(sqlSearch);
                // The SQL treats the whole Exclude_Rule as one LIKE pattern, so this loop splits a
                // comma-separated rule and checks each part on its own.
                foreach (DataRow drMlfb in dtSearch.Rows)
                {
                    //处理排除规则
                    if (drMlfb["Exclude_Rule"].ToString().Length > 0
                  && drMlfb["Exclude_Rule"].ToString().Split(',').ToList().Where(u => drMlfb["Mlfb_Sort_Option"].ToString().Contains(u.Replace("%", "")) && !string.IsNullOrEmpty(u.Trim())).Distinct().Count() > 0)
                    {
                        // A rule "AB%,CD%" gives the parts "AB" and "CD" once % is dropped. A line
                        // "XCDY1" contains "CD", so its discount is cleared. Blank parts never
                        // match.
                        message = Enum_Message.拆分不符合热卖品规则;
                        drMlfb["Initial_Special_Discount_Off"] = DBNull.Value;
                    }
                }
                // Catches the rows cleared above as well as rows that matched no agreement detail
                // or no tier. The table is still returned, so the caller can see which lines
                // failed.
                if (dtSearch.Select("Initial_Special_Discount_Off is null ").Length > 0)
                {
                    message = Enum_Message.拆分不符合热卖品规则;
                }
                LogHelper.WriteLog("Post_MLFB_Special_Discount_Off,formid=" + formid + ",agreementNo=" + agreementNo + ",dtSearch=" + dtSearch.Rows.Count.ToString());
                // The table goes back wrapped in an anonymous object under the name dtSearch.
                datenew = new { dtSearch };
                LogHelper.WriteLog("Post_MLFB_Special_Discount_Off,formid=" + formid + ",agreementNo=" + agreementNo + ",success");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Post_MLFB_Special_Discount_Off,formid=" + formid + ",agreementNo=" + agreementNo + ",fail:" + ex.Message);
                message = Enum_Message.csv获取或存储失败;
                System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                LogHelper.WriteLog("Post_MLFB_Special_Discount_Off,formid=" + formid + ",agreementNo=" + agreementNo + ";" + method.Name + ":" + DateTime.Now.ToString() + "错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            // The first argument is always true here; failure shows only through message.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据需求单号，回写拆单单号并更新已下单数量
        /// </summary>
        /// <param name="reqNo"></param>
        /// <param name="orderNo"></param>
        /// <param name="orderDts"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        [System.Web.Mvc.AllowAnonymous]
        public string WriteBackOrderNo(string reqNo, string orderNo, List<Proc_Order_DT> orderDts)
        {
            // The user's ID fills Create_By on each batch row written below.
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            int result = 0;
            TransactionOptions transation = new TransactionOptions();
            transation.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transation.Timeout = new TimeSpan(0, 0, 60);
            // Nothing is committed unless scope.Complete runs. An early return, an exception or a
            // zero result leaves the detail updates and batch inserts rolled back.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transation))
            {
                try
                {
                    // A batch row already carrying this order number means the write-back happened
                    // before. A repeat call returns without touching quantities, so the ordered
                    // quantity is not added twice.
                    if (ProcPabBathOrderService.IQueryable(u => u.Order_NO == orderNo).ToList().Count > 0)
                    {
                        LogHelper.WriteLog("WriteBackOrderNo方法,需求单号:" + reqNo + ",订单号:" + orderNo + "已回写，无需重复回写。");
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                    //根据报价编号获取报价信息
                    Proc_Pab_Order order = PabOrderService.FindEntityByNoTracking(u => u.Req_NO == reqNo);
                    // If no quote has this requirement number, nothing is written and the scope
                    // ends without completing.
                    if (order != null)
                    {
                        List<Proc_Pab_BathOrder> BathOrderList = new List<Proc_Pab_BathOrder>();
                        // Detail lines are paired with incoming lines by MLFB and Sort_No.
                        // SingleOrDefault throws when two incoming lines share that pair, which
                        // lands in the catch and rolls back. Detail lines with no pair are left
                        // unchanged.
                        PabOrderDtService.FindList(u => u.FORMID == order.FORMID).ForEach(u =>
                        {
                            //获得明细信息列表
                            Proc_Order_DT orderDt = orderDts.Where(t => t.Mlfb == u.Mlfb && t.Sort_No == u.Sort_No).SingleOrDefault();
                            if (orderDt != null)
                            {
                                // A null already-ordered count is taken as 0. For example, already
                                // ordered 3, this order 2 and feedback 10 give 5 ordered and 5
                                // still orderable.
                                u.Siemens_Has_Qty = (string.IsNullOrEmpty(u.Siemens_Has_Qty.ToString()) ? 0 : u.Siemens_Has_Qty) + orderDt.Initial_Qty;
                                u.Siemens_Can_Qty = u.Feedback_Qty - u.Siemens_Has_Qty;
                                result = result + PabOrderDtService.Update(u);
                                //写入回写单号
                                var orderBath = new Proc_Pab_BathOrder { Req_NO = reqNo, PabOrder_DT_Id = u.Id, Order_Qty = orderDt.Initial_Qty, Order_NO = orderNo, Order_Date = DateTime.Now, Create_By = userInfo.ID, };
                                BathOrderList.Add(orderBath);
                            }
                        });
                        // result adds the update counts to the insert count. If nothing was
                        // updated or inserted, it stays 0 and the transaction is not completed.
                        result = result + ProcPabBathOrderService.Insert(BathOrderList);
                        if (result > 0)
                        {
                            scope.Complete();
                            LogHelper.WriteLog("WriteBackOrderNo方法,需求单号:" + reqNo + ",订单号:" + orderNo + "回写成功");
                        }
                        else
                        {
                            LogHelper.WriteLog("WriteBackOrderNo方法,需求单号:" + reqNo + ",订单号:" + orderNo + "回写失败");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("WriteBackOrderNo(需求单号:" + reqNo + ",订单号:" + orderNo + "):" + DateTime.Now.ToString() + "回写单号错误：" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = Enum_Message.csv获取或存储失败;
                }
                finally
                {
                    scope.Dispose();
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据报价单Id，删除已回写拆单单号   
        /// </summary>
        /// <param name="reqNo"></param>
        /// <param name="orderNo"></param>
        /// <param name="orderDts"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        [System.Web.Mvc.AllowAnonymous]
        public string DeleteWriteBackOrderNo(string reqNo, string orderNo, List<Proc_Order_DT> orderDts)
        {
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            int result = 0;
            TransactionOptions transation = new TransactionOptions();
            transation.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transation.Timeout = new TimeSpan(0, 0, 60);
            // Uses the same transaction settings as the write-back, so the quantity changes and
            // the batch row deletion commit together or not at all.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transation))
            {
                try
                {
                    //根据报价编号获取报价信息
                    Proc_Pab_Order order = PabOrderService.FindEntityByNoTracking(u => u.Req_NO == reqNo);
                    if (order != null)
                    {
                        // Pairs lines by MLFB and Sort_No exactly as the write-back does; a
                        // duplicate pair in orderDts throws and rolls back.
                        PabOrderDtService.FindList(u => u.FORMID == order.FORMID).ForEach(u =>
                        {
                            //获得明细信息列表
                            Proc_Order_DT orderDt = orderDts.Where(t => t.Mlfb == u.Mlfb && t.Sort_No == u.Sort_No).SingleOrDefault();
                            if (orderDt != null)
                            {
                                // Undoes the write-back arithmetic. For example, already ordered
                                // 5, quantity 2 and feedback 10 give 3 ordered and 7 still
                                // orderable.
                                u.Siemens_Has_Qty = u.Siemens_Has_Qty - orderDt.Initial_Qty;
                                u.Siemens_Can_Qty = u.Feedback_Qty - u.Siemens_Has_Qty;
                                result = result + PabOrderDtService.Update(u);

                            }
                        });
                        //删除原来回写单号
                        int deletedCount = ProcPabBathOrderService.Delete(u => u.Req_NO == reqNo && u.Order_NO == orderNo);
                        result = result + deletedCount;
                        // Requiring deleted rows means quantities are only reduced when a matching
                        // write-back record existed; otherwise the detail updates roll back.
                        if (result > 0 && deletedCount > 0)
                        {
                            scope.Complete();
                            LogHelper.WriteLog("DeleteWriteBackOrderNo方法,需求单号:" + reqNo + ",订单号:" + orderNo + "删除已回写单号成功");
                        }
                        else
                        {
                            LogHelper.WriteLog("DeleteWriteBackOrderNo方法,需求单号:" + reqNo + ",订单号:" + orderNo + "删除已回写单号失败");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("DeleteWriteBackOrderNo(需求单号:" + reqNo + ",订单号:" + orderNo + "):" + DateTime.Now.ToString() + "删除已回写单号错误：" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = Enum_Message.csv获取或存储失败;
                }
                finally
                {
                    scope.Dispose();
                }
            }
            // As in the other endpoints, the success flag is fixed, and callers must read message
            // to detect a failure.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
