/*
 * Processes an approve or reject action on an order and moves it to its next workflow step. It
 * reads the order header, its detail lines and the task fields from the posted JSON, and sets the
 * order status. It builds a TASKSEND_TEMP row whose varstr names the next step, and may rewrite
 * that varstr to jump straight to Finish when the current user's limits cover the order header and
 * every quoted line. Header, lines and task row are saved together through OrderService.SaveData.
 * On success it sends the matching notices, updates key-account status and can start VCB
 * processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Logic;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using SPR.WebAPI.Models;
using SPR.WebAPI.DOA;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Order Provider API
    /// </summary>
    public partial class OrderController : BaseApiController
    {
        #region POST

        /// <summary>
        /// 审批Order
        /// </summary>
        [HttpPost]
        public string Post_ApprovalOrder(dynamic obj)
        {
            // The orderInfo payload is read three times: here as the header, then for Req_NO, then
            // as a TaskEntity, so one JSON object must carry both order fields and task fields
            // such as TaskID, StepName, ActionType and Comments.
            Proc_Order order = JsonConvert.DeserializeObject<Proc_Order>(obj.orderInfo.ToString());
            List<Proc_Order_DT> order_DTs = JsonConvert.DeserializeObject<List<Proc_Order_DT>>(obj.dtInfo.ToString());

            string Req_NO = obj.orderInfo.Req_NO == null ? "" : obj.orderInfo.Req_NO.ToString();

            TaskEntity Task = JsonConvert.DeserializeObject<TaskEntity>(obj.orderInfo.ToString());
            // d becomes "true" only when DO_VCB is present and its lowercased text is exactly
            // "true"; any other value, including a missing one, stops the VCB call further down.
            string d = obj.orderInfo.DO_VCB == null ? "false" : obj.orderInfo.DO_VCB.ToString().ToLower();

            //是否已提在订单
            if (!string.IsNullOrEmpty(order.Pre_Order_No) && !CheckPreOrderNO(order))
            {
                // Returns before any detail or task data is written when a pre-order number is
                // given and CheckPreOrderNO does not accept it.
                message = Enum_Message.Enum_SER_061;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
 
            //设置行的表头
            order_DTs.ForEach(u =>
            {
                // Each detail row takes the header's FORMID so that the "Proc_Order_DT:Update"
                // entry saved later belongs to this order, whatever FORMID the client sent on the
                // lines.
                u.FORMID = order.FORMID;
            });

            //设置订单流程状态
            if (Task.ActionType == "2")
            {
                // ActionType "2" is the reject action; it is checked again later to choose the
                // rejection message and notice.
                order.Status = (int)Enum_Order_Status.Rejected;
            }
            // The stored copy is loaded without change tracking and is used twice: for its current
            // status here, and for its Gross_Margin, Total_Price and Final_Discount_Off in the
            // limit check below, rather than the posted values.
            var storedOrder = OrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);
            var odStstaus = storedOrder.Status;
            if (odStstaus == (int)Enum_Order_Status.Finish)
            {
                // This runs after the reject step, so an order already stored as Finish keeps
                // Finish even when the action is a rejection.
                order.Status = (int)Enum_Order_Status.Finish;
            }
         
            //流转处理
            var nextStep = new ProcessNextStep();
            var processName = "Order";
            var teTemp = new TASKSEND_TEMP();
            //订单的申请人
            var applicant = currentUserInfo.GetUserInfo();
            // applicant and nowUser both come from the same current-user call, so the applicant
            // account in the task row and the user used for limit lookups are the logged-in user,
            // not order.Applicant.
            var nowUser = currentUserInfo.GetUserInfo();
          
            
            teTemp.formid = order.FORMID.ToString();
            teTemp.taskid = Task.TaskID;
            teTemp.processname = processName;
            // Trailing spaces are trimmed from the step name because the same value is passed to
            // OrderSetVarStr to work out the next step.
            teTemp.stepname = Task.StepName.TrimEnd();
            teTemp.actiontype = Task.ActionType;
            teTemp.applicantaccout = Domain + "/" + applicant.Login_ID;
            teTemp.applicant = applicant.User_Name_CN;
            teTemp.summary = "";
            teTemp.type = "Approval";
            teTemp.status = (int)Enum_Outbox_Status.Ready;
            teTemp.retrytimes = 0;
            teTemp.incident = order.Incident;
            // When the session holds a CurrentLoginID, the comment is prefixed with the
            // simulated-approval marker before it is copied to the task row and used in notices.
            if (HttpContext.Current.Session["CurrentLoginID"] != null && HttpContext.Current.Session["CurrentLoginID"] != "")
            { 
                Task.Comments = "模拟审批" + Task.Comments;
            }
            teTemp.comments =Task.Comments;
            teTemp.tablename = "Proc_Order";
            //设置单据编号
            teTemp.documentno = "";

            var dnStepRows = nextStep.Get_NextStep_Instance(order.FORMID.ToString());
            // This is the normal routing string; the limit check below may replace it with a
            // direct route to Finish.
            var varStr = nextStep.OrderSetVarStr(teTemp.stepname, false, dnStepRows, order);
            teTemp.varstr = varStr;

            //获取当前用户机构信息
            LogHelper.WriteLog("varstr:"+varStr+";formid:"+ order.FORMID.ToString());
            List<Auth_Role> lstR = currentUserInfo.GetAuthRoleOrg();
            // The organisation pair used to find limits comes only from the first role that
            // GetAuthRoleOrg returns.
            string Org1 = lstR[0].Org1;
            string Org2 = lstR[0].Org2;
            // Selects the user's Base_LoA rows whose Active_Time to inactive_time range covers
            // today, with dates compared as yyyy-mm-dd text from style 23.
            string strSql = " select * from Base_LoA " +
                " where Active_Time<=convert( nvarchar(20),GETDATE(),23)  and convert( nvarchar(20),GETDATE(),23) <=inactive_time " + 
                " and user_login_id=@user_login_id and Org1=@Org1 and Org2=@Org2";
            SqlParameter[] parametersLoa =
               {
                    new SqlParameter("@user_login_id", nowUser.Login_ID ?? ""),
                    new SqlParameter("@Org1", Org1 ?? ""),
                    new SqlParameter("@Org2", Org2 ?? "")
               };
            DataTable dtLoa = pc.ExecuteDataTable(strSql, parametersLoa);

            //流程被打回后判断求购单的审批人，即上次审批的BDM没有修改价格，或者BDM修改了权限在审批范围内，如果购物车和求购单都在BDM权限审批范围内，实现BDM自动审批
            bool cpall = nextStep.CheckBDMApprove3VT8(order.FORMID.ToString(), order.WF_Definition_ID);
            LogHelper.WriteLog("cpall:" + cpall.ToString() + ";formid:" + order.FORMID.ToString());
            // The role mark is compared case-insensitively, so "SM" and "sm" both count.
            List<Auth_Role> lstrole = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "sm").ToList();
            if (dtLoa.Rows.Count > 0)
            {
                // The auto-finish check is skipped when cpall is true, unless the user has an sm
                // role; with an sm role it always runs.
                if (!cpall || lstrole.Count > 0)
                {
                    for (int j = 0; j < dtLoa.Rows.Count; j++)
                    {
                        //对应BDM权限
                        decimal LoA_Margin = Convert.ToDecimal(dtLoa.Rows[j]["LoA_Margin"].ToString() == "" ? "0" : dtLoa.Rows[j]["LoA_Margin"].ToString());
                        decimal LoA_Total_Price = Convert.ToDecimal(dtLoa.Rows[j]["LoA_Volume"].ToString() == "" ? "0" : dtLoa.Rows[j]["LoA_Volume"].ToString());
                        decimal LoA_Discount_Off = Convert.ToDecimal(dtLoa.Rows[j]["LoA_Discount_Off"].ToString() == "" ? "0" : dtLoa.Rows[j]["LoA_Discount_Off"].ToString());
                        //如果不是三角贸易订单，都要进行判断权限
                        if (!(!string.IsNullOrEmpty(order.Cdd_Choice) && order.Cdd_Choice.Trim() != "0"))
                        {
                            //购物车中毛利总和小于BDM对应权限或BDM毛利权限无设置，并且求购单总价小于BDM采购权限或BDM采购权限无设置
                            //并且订单折扣小于BDM折扣权限或BDM折扣权限无设置
                            if ((storedOrder.Gross_Margin >= LoA_Margin || LoA_Margin == 0) && (storedOrder.Total_Price <= LoA_Total_Price || LoA_Total_Price == 0)
                                && (storedOrder.Final_Discount_Off <= LoA_Discount_Off || LoA_Discount_Off == 0))
                            {
                                // For each proc_offer_dt line of this form, joins the user's
                                // product-group limits. The line's group at the deepest level the
                                // limit row fills (PG3, else PG2, else PG1, else PG0) must occur
                                // in that limit's group text. pgflag ranks matches 3, 2, 1 or 0,
                                // and ROW_NUMBER keeps the highest-ranked limit per line id. The
                                // WHERE filter on b.user_login_id drops lines with no matching
                                // limit row.
                                string strSqlKW = @"with t as
                                                    (select b.LoA_Discount_Off 
	                                                        ,b.Loa_Margin,b.LoA_Volume
	                                                        ,a.Approval_Special_Discount_Off
	                                                        ,a.Gross_Margin,a.Total_List_Price 
	                                                        ,a.id
	                                                        ,case when CHARINDEX(a.pg3,b.pg3)>0 then 3 else ( case when CHARINDEX(a.pg2,b.pg2)>0 then 2 else (case when CHARINDEX(a.pg1,b.pg1)>0 then 1 else 0 end ) end) end  pgflag 
                                                    from proc_offer_dt a
                                                    left join Base_LoA_PG b on ( CHARINDEX(CASE WHEN ISNULL(b.PG3, '') = ''
                                                                                            THEN ( CASE
                                                                                                      WHEN ISNULL(b.PG2,
                                                                                                      '') = ''
                                                                                                      THEN ( CASE
                                                                                                      WHEN ISNULL(b.PG1,
                                                                                                      '') = ''
                                                                                                      THEN a.PG0
                                                                                                      ELSE a.PG1
                                                                                                      END )
                                                                                                      ELSE a.PG2
                                                                                                   END )
                                                                                            ELSE a.PG3
                                                                                       END,
                                                                                       CASE WHEN ISNULL(b.PG3, '') = ''
                                                                                            THEN ( CASE
                                                                                                      WHEN ISNULL(b.PG2,
                                                                                                      '') = ''
                                                                                                      THEN ( CASE
                                                                                                      WHEN ISNULL(b.PG1,
                                                                                                      '') = ''
                                                                                                      THEN b.PG0
                                                                                                      ELSE b.PG1
                                                                                                      END )
                                                                                                      ELSE b.PG2
                                                                                                   END )
                                                                                            ELSE b.PG3
                                                                                       END) > 0
                                                                           )  
                                                    and Active_Time<=convert( nvarchar(20),GETDATE(),23)  
                                                    and convert( nvarchar(20),GETDATE(),23) <=inactive_time 
                                                    where b.user_login_id=@user_login_id 
                                                    and  formid=@formid )
                                            select *
                                            from 
                                            (
	                                            SELECT  ROW_NUMBER() OVER ( PARTITION BY id ORDER BY pgflag desc ) rn ,*
	                                            from t
                                            ) a
                                            where rn=1";
                                SqlParameter[] parametersKW =
                                   {
                                        new SqlParameter("@user_login_id", applicant.Login_ID ?? ""),
                                        new SqlParameter("@formid", order.FORMID.ToString())
                                   };
                                // An empty result means no line matched a product-group limit; the
                                // else branch below then routes to Finish.
                                DataTable dtkw = pc.ExecuteDataTable(strSqlKW, parametersKW);
                                if (dtkw.Rows.Count > 0)
                                {
                                    // pdall starts true and turns false at the first line that
                                    // breaks its group limit; the remaining lines are not checked.
                                    bool pdall = true;
                                    for (int i = 0; i < dtkw.Rows.Count; i++)
                                    {
                                        //对应BDM权限
                                        decimal LoA_Discount_Offkw = Convert.ToDecimal(dtkw.Rows[i]["LoA_Discount_Off"].ToString() == "" ? "0" : dtkw.Rows[i]["LoA_Discount_Off"].ToString());
                                        decimal Loa_Marginkw = Convert.ToDecimal(dtkw.Rows[i]["Loa_Margin"].ToString() == "" ? "0" : dtkw.Rows[i]["Loa_Margin"].ToString());
                                        decimal LoA_Total_Pricekw = Convert.ToDecimal(dtkw.Rows[i]["LoA_Volume"].ToString() == "" ? "0" : dtkw.Rows[i]["LoA_Volume"].ToString());
                                        //求购产品搜索结果
                                        decimal Approval_Special_Discount_Offkw = Convert.ToDecimal(dtkw.Rows[i]["Approval_Special_Discount_Off"].ToString() == "" ? "0" : dtkw.Rows[i]["Approval_Special_Discount_Off"].ToString());
                                        decimal Approval_Gross_Marginkw = Convert.ToDecimal(dtkw.Rows[i]["Gross_Margin"].ToString() == "" ? "0" : dtkw.Rows[i]["Gross_Margin"].ToString());
                                        decimal Total_List_Pricekw = Convert.ToDecimal(dtkw.Rows[i]["Total_List_Price"].ToString() == "" ? "0" : dtkw.Rows[i]["Total_List_Price"].ToString());
                                        //判断折扣
                                        if ((LoA_Discount_Offkw > Approval_Special_Discount_Offkw || LoA_Discount_Offkw==0) && (Loa_Marginkw < Approval_Gross_Marginkw || Loa_Marginkw==0) 
                                            && (LoA_Total_Pricekw > Total_List_Pricekw || LoA_Total_Pricekw==0))
                                        {
                                        }
                                        else
                                        {
                                            pdall = false;
                                            break;
                                        }
                                    }
                                    if (pdall)
                                    {
                                       // Every line passed, so the routing is replaced with one
                                       // that goes straight to Finish. The outer loop goes on, and
                                       // later limit rows that pass can set the same value again.
                                       teTemp.varstr= string.Format("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}", "Finish");
                                    }
                                }
                                else
                                {
                                    teTemp.varstr = string.Format("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}", "Finish");
                                    // Leaves the outer Base_LoA loop after setting the Finish
                                    // route.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // db keeps "ok" only if SaveData is not reached; otherwise SaveData's result decides
            // both the messages and whether VCB runs.
            string db = "ok";
            //防止页端反复点击造成重复进入流程
            string strSqlc = @" select top 1 * from Proc_Comments " +
                              " where formid=@formid order by id desc";
            SqlParameter[] parametersTaskID =
               {
                    new SqlParameter("@formid", order.FORMID)
               };
            DataTable dtc = pc.ExecuteDataTable(strSqlc, parametersTaskID);
            // Finds the latest comment on this form. If the current user created it with empty
            // content and someone listed as invited, that invited user is sent the
            // invitation-expired notice before the new step is saved.
            if (dtc.Rows.Count > 0 && dtc.Rows[0]["Created_By"].Equals(nowUser.ID) && dtc.Rows[0]["Content"].ToString() == "" && dtc.Rows[0]["Invited"].ToString() != "")
            {
                emailTemplate.SaveEmailNotice("Order", "0", "proc_Order", dtc.Rows[0]["Invited"].ToString(), order.FORMID.ToString(), "邀请失效", "00030006");
            }
            
            if (order != null)
            {
                // The keys name the target tables and operation for SaveData, so header, detail
                // lines and the task row go in one call with the same FORMID.
                var paramDict = new Dictionary<string, object>();
                paramDict.Add("Proc_Order", order);
                paramDict.Add("Proc_Order_DT:Update", order_DTs);
                paramDict.Add("TASKSEND_TEMP", teTemp);

                db = OrderService.SaveData(SaveDataOperation.Update, paramDict, order.FORMID.ToString());
            
                #region 发送邮件
                if (db == "ok")
                {
                    if (Task.ActionType == "2") //驳回
                    {
                        message = Enum_Message.Enum_COMMON_042;
                        emailTemplate.SaveEmailNotice(teTemp.processname, teTemp.incident.ToString(), teTemp.tablename, order.Applicant, order.FORMID.ToString(), teTemp.comments, "00030004");
                        if (!string.IsNullOrEmpty(order.Key_Account_Name))
                        {
                            UpdateKAProjectStatus(order.FORMID.ToString(), "0006");
                        }
                    }
                    else
                    {
                        // Completion is detected by a case-insensitive "finish" anywhere in
                        // varstr, which matches the override routes above and any normal route
                        // that contains the word.
                        if (teTemp.varstr.ToLower().Contains("finish"))
                        {
                            //审批完成增加订单审批完成事件
                            string strSqlMail = "exec spLocalSendMail @Order_NO=@Order_NO,@Round=@Round,@Status=N'2'";
                            SqlParameter[] parametersMail =
                               {
                                    new SqlParameter("@Order_NO", order.Order_NO ?? ""),
                                    new SqlParameter("@Round", (object)order.Round ?? DBNull.Value)
                               };
                            pc.ExecuteDataTable(strSqlMail, parametersMail);
                            if (!string.IsNullOrEmpty(order.Key_Account_Name))
                            {
                                //订单审批通过，通知商品审核状态
                                UpdateKAProjectStatus(order.FORMID.ToString(), "0005");
                            }
                        }
                        // The approval message is set whether or not the order reached Finish.
                        message = Enum_Message.Enum_SER_029;
                        //订单审批通过，通知商品审核状态
                        if (!string.IsNullOrEmpty(order.Key_Account_Name))
                        {
                            UpdateKAProjectStatus(order.FORMID.ToString(), "0005");
                        }
                    }
                }
                else
                {
                    // A failed save only changes the message; no notice, key-account update or VCB
                    // call happens.
                    if (Task.ActionType == "2") //驳回
                    {
                        message = Enum_Message.Enum_COMMON_046;
                    }
                    else
                    {
                        message = Enum_Message.Enum_COMMON_044;
                    }
                }

                #endregion
                LogHelper.WriteLog("Post_ApprovalOrder VCBCheck:" + d.ToString() + " and Call Start Time::" + DateTime.Now.ToString() + " and FormID:"+ order.FORMID.ToString());
                // VCB starts only when the client asked for it and the save succeeded; the two log
                // lines around it record the start and end times.
                if (d.Equals("true") && db == "ok")
                {
                   OrderVCBController.InitVCBOrder(order.FORMID.ToString());
                    LogHelper.WriteLog("Post_ApprovalOrder VCB Call END Time::" + DateTime.Now.ToString() + " and FormID:" + order.FORMID.ToString());
                }
            }
            else
            {
                message = Enum_Message.Enum_COMMON_012;
            }

            // The first argument is true on every path here, so callers must rely on message to
            // tell success, rejection, failure and the pre-order stop apart.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion
    }
}
