/*
 * Two POST actions handle receipt of shipped batches for a Pab order. Post_PabLastReceive reads
 * the order from obj.orderInfo and reports whether exactly one distinct Ship_Batch under its
 * Req_NO is still unreceived while the stored order has Status 5. Post_PabReceive marks the posted
 * ship-receive rows received, adds their Ship_Qty to the matching detail rows, and moves the order
 * from Status 5 to 6 once no unreceived row is left. Both actions set the inherited message field,
 * fill datenew and reply through APIResult.ResponseJson.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using EMSPR.Common;
using EMSPR.Model.Enum;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {


        /// <summary>
        /// 盘厂收货
        /// </summary>
        /// <param name="obj">物料实体JS对象</param>
        /// <returns>JSON数据对象</returns>
        [HttpPost]
        public string Post_PabLastReceive(dynamic obj)
        {
            // Stays false on every path except the Status 5, single-batch case, including when an
            // exception is caught.
            bool isLastReceive = false;
            Proc_Pab_Order order = null;
            try
            {
                order = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());//通过传进来的参数进行序列化，当前序列化的类型为Proc_Pab_Order类

                if (order != null)
                {
                    // The stored row's Status decides the result, not the Status in the posted
                    // JSON.
                    var orderModel = PabOrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);//通过传进来的参数找到FORMID与数据库中匹配的model
                    if (orderModel != null)
                    {
                        if (orderModel.Status == 5)//状态为5
                        {
                            //未收货的批次数量为1时，说明只剩最后一批未点收
                            var notReceiveBatch =
                                ProcPabShipReceiveService.FindList(
                                    u => u.Req_NO == order.Req_NO && ((u.Is_Receive == false) || (u.Is_Receive == null))).ToList().Select(u => { return u.Ship_Batch; }).Distinct().ToList();
                            // Rows with Is_Receive null count as unreceived. Unreceived rows in
                            // batches A, A, B give a count of 2 and a result of false; rows in A,
                            // A give 1 and a result of true.
                            if (notReceiveBatch.Count() == 1)
                            {
                                isLastReceive = true;
                            }//最后一批还没点收，返回true            
                        }
                    }


                }
                else
                {
                    // This is set only when deserialization yields null; an order that is not
                    // found or not at Status 5 leaves message untouched.
                    message = Enum_Message.数据异常;
                }


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Post_PabLastReceive:" + System.DateTime.Now.ToString() + "盘厂收货错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                message = Enum_Message.操作失败;
            }

            // ResponseJson is passed true on every outcome, so the result shows only in message
            // and isLast.
            datenew = new { isLast = isLastReceive };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 盘厂收货
        /// </summary>
        /// <param name="obj">物料实体JS对象</param>
        /// <returns>JSON数据对象</returns>
        [HttpPost]
        public string Post_PabReceive(dynamic obj)
        {
            // Adds up the affected-row counts from every update, and any positive total is
            // reported as success.
            var result = 0;
            Proc_Pab_Order order = null;
            try
            {
                order = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());//通过传进来的参数进行序列化，当前序列化的类型为Proc_Pab_Order类
                List<Proc_Pab_Ship_Receive> shipReceiveInfo =
                    JsonConvert.DeserializeObject<List<Proc_Pab_Ship_Receive>>(obj.ShipReceiveInfo.ToString());
                if (order != null)
                {
                    shipReceiveInfo.ForEach(u =>
                    {
                        u.Is_Receive = true;
                        u.Receive_Date = System.DateTime.Now;
                        result += ProcPabShipReceiveService.Update(u);
                        // The detail row is read without tracking, then changed through the raw
                        // SQL below.
                        var pabOrder = PabOrderDtService.IQueryable(m => m.Id == u.PabOrder_DT_Id).AsNoTracking().FirstOrDefault();
                        if (pabOrder != null)
                        {
                            // A null on either side counts as 0, because a null int? turns into an
                            // empty string. Has_Receive_Qty 20 plus Ship_Qty 30 gives 50.
                            int? _num = ((string.IsNullOrEmpty(pabOrder.Has_Receive_Qty.ToString())) ? 0 : pabOrder.Has_Receive_Qty) + ((string.IsNullOrEmpty(u.Ship_Qty.ToString())) ? 0 : u.Ship_Qty);
                            // Stays null when Feedback_Qty is null; 80 minus 50 gives 30.
                            int? _no = pabOrder.Feedback_Qty - _num;

                            //修改状态
                            int? _status = pabOrder.Ship_Status;
                            // Moves to 2 only when nothing more can ship and everything shipped is
                            // now received, for example Can_Ship_Qty 0, Has_Ship_Qty 50 and _num
                            // 50. Otherwise it keeps its current value.
                            if (pabOrder.Can_Ship_Qty == 0 && pabOrder.Has_Ship_Qty == _num)
                            {
                                _status = 2;
                            }

                            // The object cast lets a null status or remainder be written as the
                            // SQL literal NULL.
                            result += pc.ExecuteNonQuery("update Proc_Pab_Order_DT set Has_Receive_Qty=" + _num + ",Ship_Status=" + ((object)_status ?? "NULL") + ",HasNo_Receive_Qty=" + ((object)_no ?? "NULL") + " where Id=" + u.PabOrder_DT_Id);
                        }

                    });
                    // This runs after every posted row has been updated, so the check below sees
                    // those rows as received.
                    var orderModel = PabOrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);//通过传进来的参数找到FORMID与数据库中匹配的model
                    if (orderModel != null)
                    {
                        if (orderModel.Status == 5)
                        {
                            //查找是否还有未收货的记录
                            var notReceiveBatch =
                                ProcPabShipReceiveService.FindEntityByNoTracking(u => u.Req_NO == order.Req_NO && ((u.Is_Receive == false) || (u.Is_Receive == null)));
                            // Both the posted and the stored order are updated, so the response
                            // also carries Status 6.
                            if (notReceiveBatch == null)//如果查出的ship批次只包括已收货的，则修改状态为6
                            {
                                order.Status = 6;
                                order.Staus6_Date = System.DateTime.Now;
                                orderModel.Status = order.Status;
                                orderModel.Staus6_Date = order.Staus6_Date;
                                result += PabOrderService.Update(orderModel);
                            }
                        }
                    }
                    if (result > 0)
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
                    message = Enum_Message.数据异常;
                }


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Post_PabReceive:" + System.DateTime.Now.ToString() + "盘厂收货错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                message = Enum_Message.操作失败;
            }

            // Returns the posted order's own Status unless it was set to 6 above, and null when
            // deserialization failed.
            datenew = new { Status = order != null ? order.Status : null };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        
       
    }
}
