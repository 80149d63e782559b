/*
 * Records a shipment against an order and lists its shipped-but-unreceived detail rows.
 * Post_DisShip reads the order and its ship lines from the request and gives them the next batch
 * number. Inside one transaction it inserts the lines, adds each quantity to its order line and
 * closes the order once nothing is left to ship. Only after a successful commit does it start the
 * completion mail. Post_SearchNoReceiveList returns a filtered, paged view of shipment details.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.Common;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Data;
using Spire.Xls;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Web.Mvc;  
using System.Transactions;

namespace SPR.WebAPI.Controllers
{	
	public partial class PabOrderController : BaseApiController
    {



        [System.Web.Mvc.HttpPost]
        public string Post_DisShip(dynamic obj)
        {
            int result = 0;
            Proc_Pab_Order order = null;
            List<Proc_Pab_Ship_Receive> dtList = new List<Proc_Pab_Ship_Receive>();

            // All line updates, the insert and the order status change commit together or not at
            // all; the scope times out after 60 seconds.
            TransactionOptions transactionOption = new TransactionOptions();
            transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transactionOption.Timeout = new TimeSpan(0, 0, 60);
            using (TransactionScope ts = new System.Transactions.TransactionScope(TransactionScopeOption.Required, transactionOption))//开启事务
            {
                try
                {
                    order = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());
                    dtList = JsonConvert.DeserializeObject<List<Proc_Pab_Ship_Receive>>(obj.ShipReceiveInfo.ToString());

                    if (order != null)
                    {
                        //查出Batch再+1
                        int? iBatch = ProcPabShipReceiveService.IQueryable(u => u.Req_NO == order.Req_NO).OrderByDescending(u => u.Ship_Date).Select(u => u.Ship_Batch).FirstOrDefault();
                        // The batch comes from the order's most recent shipment by date. If there
                        // is none, it starts at 0, so the first shipment becomes batch 1. A latest
                        // batch of 2 makes this one 3.
                        iBatch = iBatch == null ? 0 : iBatch;
                        iBatch = iBatch + 1; //累加发货批次
                        //发货日期取系统当前日期
                        dtList.ForEach((u) =>
                        {
                            u.Req_NO = order.Req_NO;
                            u.Is_Ship = true;
                            u.Ship_Date = DateTime.Now;
                            u.Ship_Batch = iBatch;

                            #region 更新子单发货数量、状态

                            Proc_Pab_Order_DT tmpOrderDtEntity = PabOrderDtService.FindEntityByNoTracking(m => m.Id == u.PabOrder_DT_Id);
                            if (tmpOrderDtEntity != null)
                            {
                                // A missing shipped quantity counts as 0. For example, shipped 5,
                                // shipping 3 and feedback 10 give shipped 8 and can-ship 2.
                                tmpOrderDtEntity.Has_Ship_Qty = (string.IsNullOrEmpty(Convert.ToString(tmpOrderDtEntity.Has_Ship_Qty)) ? 0 : tmpOrderDtEntity.Has_Ship_Qty) + u.Ship_Qty;
                                tmpOrderDtEntity.Can_Ship_Qty = tmpOrderDtEntity.Feedback_Qty - tmpOrderDtEntity.Has_Ship_Qty;
                                tmpOrderDtEntity.Ship_Status = 1;
                                // The update count is added to result, which later decides whether
                                // to commit.
                                result += PabOrderDtService.Update(tmpOrderDtEntity);
                            }

                            #endregion
                        });
                        result += ProcPabShipReceiveService.Insert(dtList);

                        #region 订单行对应的feedback_qty已全部发货，需变更订单主表的状态
                        // This runs after the line updates above, so the quantities just shipped
                        // count here. The order is closed only when none of its lines has a
                        // positive can-ship quantity.
                        var tmpOrderDTEntity = PabOrderDtService.FindEntityByNoTracking(u => u.FORMID == order.FORMID && u.Can_Ship_Qty > 0);
                        if (tmpOrderDTEntity == null)
                        {
                            var tmpOrderEntity = PabOrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);
                            if (tmpOrderEntity != null)
                            {
                                tmpOrderEntity.Status = 5;
                                tmpOrderEntity.Staus5_Date = DateTime.Now;
                                result += PabOrderService.Update(tmpOrderEntity);
                                // Setting the status on the request object lets the mail step
                                // after the transaction know the order was closed.
                                order.Status = 5;
                            }
                        }
                        #endregion

                        // result sums the row counts of every update and insert. If it stays at 0,
                        // Complete is not called and the scope rolls back when disposed.
                        if (result > 0)
                        {
                            //成功
                            ts.Complete();//事务Complete
                            message = Enum_Message.Save_Ok;
                        }
                        else
                        {
                            //失败
                            message = Enum_Message.Save_Er;
                        }
                    }
                    else
                    {
                        message = Enum_Message.Get_Temp;//禁止恶意修改模板
                    }
                }
                catch (Exception ex)
                {
                    EMSPR.Common.LogHelper.WriteLog("Post_DisShip:" + DateTime.Now.ToString() + "发货错误" + ex.ToString() +
                        "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = default(Enum_Message);
                }
                finally
                {
                    //释放连接资源，下面做的操作将不被事务管理  
                    ts.Dispose();
                }
            }
            // This runs outside the transaction, so a mail failure is only logged and does not
            // undo the shipment.
            if (message == Enum_Message.Save_Ok)
            {
                if (order.Status == 5)
                {
                    try
                    {
                        // Single quotes in FORMID are doubled so the value stays inside its SQL
                        // string literal.
                        var sqlStr = string.Format("exec SP_PabOrder_SendMail @FORMIDs='{0}',@Status=N'{1}'", order.FORMID.ToString().Replace("'", "''"), "7");
                        pc.ExecuteNonQuery(sqlStr);
                    }
                    catch (Exception ex)
                    {
                        EMSPR.Common.LogHelper.WriteLog("Post_DisShip 邮件发送失败,错误信息:" + ex.Message.ToString());
                    }
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [System.Web.Mvc.HttpPost]
        public string Post_SearchNoReceiveList(dynamic obj)
        {
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder str = new StringBuilder();
            string strOrderBy = "";
            // An empty Req_NO adds no filter, so the query covers all rows of the view.
            string ReqNo = obj.ItemParam.Req_NO;
            string strSql = @" select * from V_PabOrder_ReceiveDetil where 1=1 ";

            List<SqlParameter> pars = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(ReqNo))
            {
                // Req_NO is passed as a SQL parameter rather than placed in the query text.
                str.Append(" and Req_NO = @Req_NO");
                pars.Add(new SqlParameter("@Req_NO", ReqNo));
            }
            // Without a requested sort item, rows come back grouped by batch and then by sort
            // number.
            if (string.IsNullOrEmpty(pageParam.sortItem))
            {
                strOrderBy = " order by Ship_Batch,Sort_No";
            }

            DataTable dt = pc.ExecuteSkipDataTable(strSql + str, strOrderBy.ToString(), pageParam, "", pars.ToArray());

            // The page settings go back with the rows so the caller gets the paging values
            // alongside the data.
            datenew = new
            {
                DisInfo = dt,
                pageInfo = pageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
