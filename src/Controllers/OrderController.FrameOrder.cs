/*
 * Saves a priced order header and its detail lines that arrive as JSON, then runs follow-up steps
 * chosen by status and applicant type. Post_SaveFrameOrder first deserializes the payload. For
 * non-draft requests it validates product groups and branch-code rules. It looks up the user's
 * region to number new orders, settles the round and whether to add or save, and passes header and
 * details to OrderService.SaveData. Only an "ok" result triggers history and approval, the direct
 * VBEZ column update, VCB initialization with mail, and write-back to the linked requisition.
 * Every return goes through APIResult.ResponseJson with the message chosen on the way.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using log4net;
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        /// <summary>
        /// 已定价交易保存
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SaveFrameOrder(dynamic obj)
        {
            #region 变量
            // orderInfo and dtInfo are turned back into JSON text with ToString and deserialized
            // into the typed header and detail list.
            Proc_Order order = JsonConvert.DeserializeObject<Proc_Order>(obj.orderInfo.ToString());
            List<Proc_Order_DT> listDetail = JsonConvert.DeserializeObject<List<Proc_Order_DT>>(obj.dtInfo.ToString());
            // The flag is lowercased so a JSON true, which ToString renders as "True", matches the
            // "true" check later; a missing flag becomes "false".
            string vcbCheck = obj.orderInfo.DO_VCB != null ? obj.orderInfo.DO_VCB.ToString().ToLower() : "false";
            string comments = obj.orderInfo.Comments != null ? obj.orderInfo.Comments.ToString() : "";
            string req_NO = obj.orderInfo.Req_NO != null ? obj.orderInfo.Req_NO.ToString() : "";
            // Unlike the three fields above, org2 has no null fallback, so orderInfo.org2 has to
            // be present in the payload.
            string org2 = obj.orderInfo.org2.ToString();
            #endregion
            // loginUser supplies the office used for the region lookup and the Applicant,
            // Created_By and Modified_By values.
            V_User_Info loginUser = currentUserInfo.GetUserInfo();
            //过账
            if (order.Status != 0)
            {
                // Distinct PG0 values of the details; a mix of "MVC" with any other group fails
                // with ERR59. For example {MVC, X} has Count 2 and is rejected, while {MVC} alone
                // passes.
                List<string> GroupBranch = listDetail.Select(u => u.PG0).Distinct().ToList();
                if (GroupBranch.Contains("MVC") && GroupBranch.Count > 1)
                {
                    message = Enum_Message.ERR59;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // The integer from BranchCodeVerfic is only tested for 0 below, together with org2
                // and the trust lookup.
                int isBranchCode = BranchCodeVerfic(listDetail, order);//判断是否是back-office中是否包含branchcode、client code两者都有的
                string sql = @"select count(*) from Base_Branch_Code_TrustCustomer where isvalid=1 and CustomerNo =@CustomerNo";
                SqlParameter[] trustParameters = new SqlParameter[]{
                    new SqlParameter("@CustomerNo",(object)order.Customer_No ?? DBNull.Value)
                };
                DataTable dt = pc.ExecuteDataTable(sql, trustParameters);
                // True when the customer has at least one valid row in the trust table; a null
                // customer number is sent as DBNull.
                bool isBranchCodeDep = dt != null && dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0][0]) > 0;
                // ERR60 needs all three conditions: a 0 verification result, org2 equal to
                // "00010001", and a customer missing from the trust table.
                if (isBranchCode == 0 && org2.Equals("00010001") && !isBranchCodeDep)
                {
                    message = Enum_Message.ERR60;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }
            SqlParameter[] regionParameters = new SqlParameter[]{
                new SqlParameter("@main_office_id",(object)loginUser.Main_Office_ID ?? DBNull.Value)
            };
            // The region name is the dictionary entry of type REGION linked to the user's main
            // office; only the first row is read.
            DataTable regionTable = pc.ExecuteDataTable(@" select b.name  from [dbo].[Base_Main_Office_Region] a
 left join Base_Dictionary b on a.region_id=b.code and type='REGION'
 where a.main_office_id=@main_office_id", regionParameters);
            // With no matching row the region is an empty string, and it is still passed into
            // number generation.
            string region = regionTable != null && regionTable.Rows.Count > 0 ? regionTable.Rows[0][0].ToString() : "";
            // Stays Add unless an order with the same FORMID is already stored.
            EMSPR.Common.SaveDataOperation SaveType = EMSPR.Common.SaveDataOperation.Add;
            #region 判断是新增单据还是修改单据
            // No order number means a new order: a fresh number is generated and the round starts
            // at 1.
            if (string.IsNullOrEmpty(order.Order_NO))
            {
                order.Order_NO = snl.Getnumcode("Offer", "SPREM", region, "年月日", 4);
                order.Round = 1;
            }
            else
            {
                // Sorting by round descending makes row 0 the latest round of this order number.
                string sql = "select [round],formid,id,status from proc_order where order_no=@order_no order by round desc ";
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@order_no",order.Order_NO)
                };
                DataTable dt = pc.ExecuteDataTable(sql, parameters);
                if (dt.Rows.Count > 0)
                {
                    // The round changes only when the latest status is 2 or 4; any other status
                    // keeps the Round sent by the client.
                    if (dt.Rows[0]["status"].ToString() == "2" || dt.Rows[0]["status"].ToString() == "4")
                    {
                        if (order.ApplicantType == "2" && order.Status == 2) //发单人保存单据
                        {
                            // An applicant of type "2" saving with status 2 stays in the latest
                            // round.
                            order.Round = Convert.ToInt32(dt.Rows[0]["round"]);
                            order.Modified_Date = DateTime.Now;
                        }
                        else
                        {
                            // Any other case opens the next round. For example, a latest round of
                            // 3 becomes 4 with a new Created_Date.
                            order.Round = Convert.ToInt32(dt.Rows[0]["round"]) + 1;
                            order.Created_Date = DateTime.Now;
                        }
                    }
                }
                else
                {
                    // An order number with no stored rows is replaced by a freshly generated one,
                    // and the round restarts at 1.
                    order.Order_NO = snl.Getnumcode("Offer", "SPREM", region, "年月日", 4);
                    order.Round = 1;
                }
            }
            #endregion
            if (order != null)
            {
                //（订单部分）
                order.Modified_Date = DateTime.Now;
                order.Modified_By = loginUser.ID;
                //新建订单
                if (OrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID) == null)
                {
                    // No stored entity with this FORMID: creation fields are filled, and a
                    // Created_Date already set by the round logic is kept.
                    order.ProcessName = "Order";
                    order.Applicant = loginUser.Login_ID;
                    order.Incident = 0;
                    if (order.Created_Date == default(DateTime))
                    {
                        order.Created_Date = DateTime.Now;
                    }
                    order.Created_By = loginUser.ID;
                    // The details are stamped with the header FORMID in both branches so they stay
                    // linked to it.
                    listDetail.ForEach(u => u.FORMID = order.FORMID);
                }
                else
                {
                    listDetail.ForEach(u => u.FORMID = order.FORMID);
                    //只修改单据
                    SaveType = EMSPR.Common.SaveDataOperation.Save;
                }
                var dict_Orderdata = new Dictionary<string, object>();
                // An applicant of type "2" with status 2 or 4 uses keys with an ":update" suffix;
                // SaveData decides what the suffix does.
                if (order.ApplicantType == "2" && (order.Status == 2 || order.Status == 4))
                {
                    dict_Orderdata.Add("Proc_Order:update", order);
                    dict_Orderdata.Add("Proc_Order_DT:update", listDetail);
                }
                else
                {
                    dict_Orderdata.Add("Proc_Order", order);
                    dict_Orderdata.Add("Proc_Order_DT", listDetail);
                }
                // The "ok" result gates every follow-up step below.
                string result = OrderService.SaveData(SaveType, dict_Orderdata, order.FORMID.ToString());
                if (result == "ok" && order.Status != 0)
                {
                    // History and approval records are written only for non-draft orders.
                    SaveHistoryAndApproval(order, comments);
                }
                #region 更新字段VBEZ1VBEZ2
                if (result == "ok")
                {
                    // Runs after SaveData and overwrites the three VBEZ code, name and ratio sets
                    // by FORMID.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("update  [Proc_Order]");
                    sb.AppendLine("set [VBEZ1] = @VBEZ1, [VBEZ1_Name] = @VBEZ1_Name, [VBEZ1_Ratio] = @VBEZ1_Ratio, [VBEZ2] = @VBEZ2,");
                    sb.AppendLine("    [VBEZ2_Name] = @VBEZ2_Name, [VBEZ2_Ratio] = @VBEZ2_Ratio, [VBEZ3] = @VBEZ3, [VBEZ3_Name] = @VBEZ3_Name,");
                    sb.AppendLine("    [VBEZ3_Ratio] = @VBEZ3_Ratio");
                    sb.AppendLine("where   [FORMID] = @Formid;");
                    SqlParameter[] parameters = new SqlParameter[]{
                        new SqlParameter("@VBEZ1",order.VBEZ1),
                        new SqlParameter("@VBEZ1_Name",order.VBEZ1_Name),
                        new SqlParameter("@VBEZ1_Ratio",order.VBEZ1_Ratio),
                        new SqlParameter("@VBEZ2",order.VBEZ2),
                        new SqlParameter("@VBEZ2_Name",order.VBEZ2_Name),
                        new SqlParameter("@VBEZ2_Ratio",order.VBEZ2_Ratio),
                        new SqlParameter("@VBEZ3",order.VBEZ3),
                        new SqlParameter("@VBEZ3_Name",order.VBEZ3_Name),
                        new SqlParameter("@VBEZ3_Ratio",order.VBEZ3_Ratio),
                        new SqlParameter("@Formid",order.FORMID)
                    };
                    // The indices follow the parameter array order, so reordering the array means
                    // updating them. Empty strings and null ratios are stored as NULL, because a
                    // SqlParameter whose value is null counts as not supplied.
                    if (string.IsNullOrEmpty(order.VBEZ1))
                    {
                        parameters[0].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ1_Name))
                    {
                        parameters[1].Value = DBNull.Value;
                    }
                    if (order.VBEZ1_Ratio == null)
                    {
                        parameters[2].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ2))
                    {
                        parameters[3].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ2_Name))
                    {
                        parameters[4].Value = DBNull.Value;
                    }
                    if (order.VBEZ2_Ratio == null)
                    {
                        parameters[5].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ3))
                    {
                        parameters[6].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ3_Name))
                    {
                        parameters[7].Value = DBNull.Value;
                    }
                    if (order.VBEZ3_Ratio == null)
                    {
                        parameters[8].Value = DBNull.Value;
                    }
                    pc.ExecuteNonQuery(sb.ToString(), parameters);
                }
                #endregion 更新字段
                //VCB bank call back
                LogHelper.WriteLog("Post_SaveFrameOrder VCBCheck:" + vcbCheck + " and Call Start Time::" + DateTime.Now + " and FormID:" + order.FORMID);

                // VCB runs only when the flag is "true" and either a non-"2" applicant has status
                // 2 or a type "2" applicant has status 1. For example, ApplicantType "1", Status 2
                // and flag "true" qualifies.
                if (result == "ok" && vcbCheck.Equals("true") && ((order.ApplicantType != "2" && order.Status == 2) || (order.ApplicantType == "2" && order.Status == 1)))
                {
                    OrderVCBController.InitVCBOrder(order.FORMID.ToString());
                    SqlParameter[] mailParameters = new SqlParameter[]{
                        new SqlParameter("@Order_NO",(object)order.Order_NO ?? DBNull.Value),
                        new SqlParameter("@Round",(object)order.Round ?? DBNull.Value)
                    };
                    // After VCB initialization, spLocalSendMail is called for this order number
                    // and round with status '1'.
                    pc.ExecuteNonQuery("exec spLocalSendMail @Order_NO=@Order_NO,@Round=@Round,@Status=N'1'", mailParameters);
                    LogHelper.WriteLog("Post_SaveFrameOrder VCB Call End Time::" + DateTime.Now + " and FormID:" + order.FORMID);
                }
                //更新FrameOrder回写信息
                if (result == "ok" && order.Status == 1 && !string.IsNullOrEmpty(req_NO))
                {
                    // Status 1 with a requisition number writes this order number back to the
                    // requisition, then mails the buyer using the requisition's FORMID.
                    PabOrderController.WriteBackOrderNo(req_NO, order.Order_NO, listDetail);
                    //发送邮件
                    SqlParameter[] reqParameters = new SqlParameter[]{
                        new SqlParameter("@req_no",req_NO)
                    };
                    DataTable formTable = pc.ExecuteDataTable("select formid from proc_pab_order where req_no=@req_no", reqParameters);
                    // With no requisition row found, an empty FORMID is passed to the mail
                    // procedure.
                    string myFormid = formTable != null && formTable.Rows.Count > 0 ? formTable.Rows[0][0].ToString() : "";
                    try
                    {
                        SqlParameter[] sendParameters = new SqlParameter[]{
                            new SqlParameter("@FORMIDs",myFormid)
                        };
                        // A failure here is only logged and does not change the returned message.
                        pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs=@FORMIDs,@Status=N'to-buyer'", sendParameters);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("Post_SubmitPabOrder 邮件发送失败,错误信息:" + ex.Message.ToString());
                    }
                }
                //删除回备注字段
                if (result == "ok" && order.Status == 4 && !string.IsNullOrEmpty(req_NO))
                {
                    // Status 4 removes the order number written back to the requisition.
                    PabOrderController.DeleteWriteBackOrderNo(req_NO, order.Order_NO, listDetail);
                }
                // TMP12 reports success and ERR13 any other SaveData result.
                message = result == "ok" ? Enum_Message.TMP12 : Enum_Message.ERR13;
            }
            else
            {
                message = Enum_Message.ERR18;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
