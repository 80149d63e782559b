/*
 * Two POST actions read an order header and its detail rows from a JSON payload. They stamp who
 * changed the order and when, rebind every detail row to the header, and add a product change log.
 * Each then hands all three to PabOrderService.SaveData as one update. The save action only
 * reports the outcome. The disconfirm action first checks the order's status, sets it to status 2,
 * and after a successful save runs a mail procedure. Both set the shared message field and return
 * it through APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using SPR.WebAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EMSPR.Common;
using System.Web;
using Spire.Xls;
using System.Transactions;
using EMSPR.Model;
using System.Web.Http;
using EMSPR.Model.Enum;


namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public string Post_SaveReqOrder(dynamic obj)
        {
            // The orderInfo and dtInfo members of the dynamic payload are read as JSON text and
            // deserialized into the header and its detail rows.
            EMSPR.Model.Proc_Pab_Order orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());
            List<EMSPR.Model.Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            EMSPR.Model.V_User_Info userInfo = currentUserInfo.GetUserInfo();

            // Both actions save as an update of the existing order keyed by FORMID, not as an
            // insert.
            EMSPR.Common.SaveDataOperation sdo = EMSPR.Common.SaveDataOperation.Update;
            if (orderInfo != null)
            {
                orderInfo.Modified_Date = DateTime.Now;
                orderInfo.Modified_By = userInfo.ID;

                // Every detail row gets Ship_Status 0 and the header's FORMID, so rows are saved
                // under this order whatever FORMID they carried in the payload.
                dtInfo.ForEach(u => { u.Ship_Status = 0; u.FORMID = orderInfo.FORMID; });

                // Keys name the target tables, so header, details and change log reach SaveData
                // together in one call.
                Dictionary<string, object> ObjList = new Dictionary<string, object>();
                ObjList.Add("Proc_Pab_Order", orderInfo);
                ObjList.Add("Proc_Pab_Order_DT", dtInfo);

                // The change log is built from the incoming rows before SaveData runs.
                var LogMlfbList = Post_MlfbUpdateLog(orderInfo.FORMID, dtInfo);
                ObjList.Add("Proc_Pab_Product_Change_Log", LogMlfbList);

                string savedMsg = PabOrderService.SaveData(sdo, ObjList, orderInfo.FORMID.ToString());
                // SaveData signals success only by returning exactly "ok"; any other text maps to
                // the failure message.
                message = savedMsg == "ok" ? Enum_Message.edit_succ : Enum_Message.edit_fail; //保存成功！ 保存失败！                
            }
            else
            {
                // When orderInfo deserializes to null, nothing is saved and no_template is
                // returned.
                message = Enum_Message.no_template;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 取消确认
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public string Post_DisConfirmList(dynamic obj)
        {
            EMSPR.Model.Proc_Pab_Order orderInfo = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());
            List<EMSPR.Model.Proc_Pab_Order_DT> dtInfo = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            EMSPR.Model.V_User_Info userInfo = currentUserInfo.GetUserInfo();

            EMSPR.Common.SaveDataOperation sdo = EMSPR.Common.SaveDataOperation.Update;
            if (orderInfo != null)
            {
                // When CheckStatus returns true for this FORMID and "Staus2", nothing is saved and
                // the already-disconfirmed message is returned, so a repeated request does not
                // restamp the order.
                if (CheckStatus(orderInfo.FORMID, "Staus2"))
                {
                    message = Enum_Message.order_disconfirm;//定单已取消确认
                }
                else
                {
                    orderInfo.Modified_Date = DateTime.Now;
                    orderInfo.Modified_By = userInfo.ID;
                    // Status 2, with its Staus2_Date timestamp, marks the order as disconfirmed.
                    orderInfo.Status = 2;
                    orderInfo.Staus2_Date = DateTime.Now;

                    dtInfo.ForEach(u => { u.Ship_Status = 0; u.FORMID = orderInfo.FORMID; });

                    Dictionary<string, object> ObjList = new Dictionary<string, object>();
                    ObjList.Add("Proc_Pab_Order", orderInfo);
                    ObjList.Add("Proc_Pab_Order_DT", dtInfo);

                    var LogMlfbList = Post_MlfbUpdateLog(orderInfo.FORMID, dtInfo);
                    ObjList.Add("Proc_Pab_Product_Change_Log", LogMlfbList);

                    string savedMsg = PabOrderService.SaveData(sdo, ObjList, orderInfo.FORMID.ToString());
                    message = savedMsg == "ok" ? Enum_Message.disconfirm_succ : Enum_Message.disconfirm_fail; //取消确认成功！ 取消确认失败！     
                    if (savedMsg == "ok")
                    {
                        // A mail failure is only logged, so the response still reports the
                        // disconfirm as successful.
                        try
                        {
                            pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs='" + orderInfo.FORMID.ToString() + "',@Status=N'2'");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog("Post_DisConfirmList 邮件发送失败,错误信息:" + ex.Message.ToString());
                        }
                    }
                }

            }
            else
            {
                message = Enum_Message.no_template;
            }
            // The first argument is true in every branch; the outcome is carried by the message
            // set above.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
