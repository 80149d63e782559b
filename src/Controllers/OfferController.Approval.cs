/*
 * Handles the approval actions on an Offer. Post_ApprovalOffer deserializes the posted offer
 * header, detail lines and task fields, and builds a TASKSEND_TEMP workflow task whose varstr
 * routes the next step. It may shorten that route to Finish when the current user's limits of
 * authority in Base_LoA and Base_LoA_PG cover the stored offer's margin, price and discount. It
 * then may send an invitation notice and saves offer, details and task together through one
 * OfferService.SaveData Update call. Get_ProcessBack withdraws the caller's latest approval of a
 * workflow incident by reopening their task in ultimusdb.dbo.tasks and deleting the matching
 * WF_Approval_His row; for sales-role users it also clears the incident and resets the offer and
 * order rows. Both actions report through the shared message, status and datenew members via
 * APIResult.ResponseJson.
 */
using CsvHelper;
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.DOA;
using SPR.WebAPI.Logic;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Offer审批
    /// </summary>
    public partial class OfferController:BaseApiController
    {
        /// <summary>
        /// 审批Offer
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_ApprovalOffer(dynamic obj)
        {

            // obj.offerInfo is parsed here as the Proc_Offer header and again two lines below as a
            // TaskEntity, so the same JSON object must carry both the offer fields and the task
            // fields such as TaskID, StepName, ActionType and Comments.
            Proc_Offer offer = JsonConvert.DeserializeObject<Proc_Offer>(obj.offerInfo.ToString());
            List<Proc_Offer_DT> offerDetailList = JsonConvert.DeserializeObject<List<Proc_Offer_DT>>(obj.dtInfo.ToString());
            TaskEntity tast = JsonConvert.DeserializeObject<TaskEntity>(obj.offerInfo.ToString());
            // Stamps every detail line with the header's FORMID, so the saved detail rows belong
            // to this offer whatever FORMID the client sent for them.
            offerDetailList.ForEach(u => { u.FORMID = offer.FORMID; });

            //撤销状态
            if (tast.ActionType == "2")
            {
                // ActionType "2" is the revoke action; the offer is then saved with status 4
                // unless the stored-status check below overrides it.
                offer.Status = 4;
            }

            //判断状态
            var ffromid = offer.FORMID;
            // Reads the database copy without change tracking. Besides the status check, the LoA
            // comparison further down uses this stored copy's Gross_Margin, Total_Price and
            // Final_Discount_Off rather than the posted values.
            var storedOffer = OfferService.FindEntityByNoTracking(u=>u.FORMID==ffromid);
            var currentStatus = storedOffer.Status;
                // A stored status of 2 wins over the posted value, including over the 4 set for a
                // revoke just above.
                if (currentStatus == 2) {
                offer.Status = 2;
            }
            

            #region 调用审批
            // ProcessNextStep supplies the next-step data, the routing string and the BDM check
            // used below.
            ProcessNextStep doa = new ProcessNextStep();

            string processname = "Offer";
            var taskentity = new TASKSEND_TEMP();
            // user1 and user2 are two reads of the same current user: user1 fills the applicant
            // fields and the product-group query, user2 the LoA lookup and the invitation check.
            var user1 = currentUserInfo.GetUserInfo();
            var user2 = currentUserInfo.GetUserInfo();
            taskentity.formid = offer.FORMID.ToString();//表单ID 
            taskentity.taskid = tast.TaskID;//流程步骤的任务ID
            taskentity.processname = processname;//流程名称
            // TrimEnd drops trailing padding from the step name before it is passed to
            // OfferSetVarStr and saved with the task.
            taskentity.stepname = tast.StepName.TrimEnd();//处理完成的任务步骤名
            taskentity.actiontype =tast.ActionType; //1=提交，2=撤销，3=拿回，4=退回来源，5=退回指定步骤，6=重发任务，7=强制终止，9=保存，10=加签，11=前加签，12=转发 19=减签
            // The account is BaseApiController.Domain, a slash and the login, e.g. a Domain of
            // ULTIMUS and login u01 give ULTIMUS/u01.
            taskentity.applicantaccout = BaseApiController.Domain+"/" + user1.Login_ID;//发起流程的申请人账号
            taskentity.applicant = user1.User_Name_CN;//发起流程的申请人账号名
            taskentity.summary = "";
            
            taskentity.type = "Approval"; //审批还是撤回还是其它
            taskentity.status = 1;
            taskentity.retrytimes = 0;
            taskentity.incident = offer.Incident;
            // When the session holds a CurrentLoginID, the comment is prefixed with the 模拟审批
            // (simulated approval) marker, so the saved task comment shows the approval was made
            // that way.
            if ((HttpContext.Current.Session["CurrentLoginID"] != null) && (HttpContext.Current.Session["CurrentLoginID"] != ""))
            {
                tast.Comments = "模拟审批" + tast.Comments;
            }
            taskentity.comments = tast.Comments;
            taskentity.tablename = "Proc_Offer";
            taskentity.documentno = "";
            // OfferSetVarStr combines the step name, the next-step table and the offer into the
            // default routing string; the LoA checks below may replace it with a Finish route.
            DataTable dtable2 = doa.Get_NextStep_Instance(offer.FORMID.ToString());//加防止不是正常的审批人，进行替换
            string exec_varstr = doa.OfferSetVarStr(taskentity.stepname, false, dtable2, offer);
            

            taskentity.varstr = exec_varstr;
           

            // Only the first role's Org1 and Org2 are used for the LoA lookup, so the user must
            // have at least one role for roles[0] to exist.
            List<Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
            var org = roles[0].Org1;
            var orgtive = roles[0].Org2;
          
            // Selects the user's LoA rows for this org pair that are active today; CONVERT style
            // 23 yields yyyy-mm-dd, so the dates are compared as text in that form.
            string strsql = " select * from Base_LoA where Active_Time<=convert( nvarchar(20),GETDATE(),23)  and convert( nvarchar(20),GETDATE(),23) <=inactive_time \r\n" +
                                          " and user_login_id=@user_login_id and Org1=@org1 and Org2=@org2";
            // Null login or org values are sent as empty strings so every parameter carries a
            // value.
            SqlParameter[] loaParams = { new SqlParameter("@user_login_id", user2.Login_ID ?? ""), new SqlParameter("@org1", org ?? ""), new SqlParameter("@org2", orgtive ?? "") };
            var d1 = sqllocal.ExecuteDataTable(strsql, loaParams);
            // When CheckBDMApprove3VT8 returns true, the whole LoA shortcut is skipped and the
            // default varstr stays.
            var isCheckBDMApprove3VT8= doa.CheckBDMApprove3VT8(offer.FORMID.ToString(), offer.WF_Definition_ID);
            if (d1.Rows.Count > 0 && !isCheckBDMApprove3VT8)
            {

                // Each active LoA row is tried in turn; a blank limit column reads as 0, and a
                // limit of 0 means that measure is not limited.
                for (int i = 0; i < d1.Rows.Count; i++)
                {
                    decimal loa_Margin = Convert.ToDecimal((d1.Rows[i]["LoA_Margin"].ToString() == "") ? "0" : d1.Rows[i]["LoA_Margin"].ToString());
                    decimal loA_Volume = Convert.ToDecimal((d1.Rows[i]["LoA_Volume"].ToString() == "") ? "0" : d1.Rows[i]["LoA_Volume"].ToString());
                    decimal loa_Discount_Off = Convert.ToDecimal((d1.Rows[i]["LoA_Discount_Off"].ToString() == "") ? "0" : d1.Rows[i]["LoA_Discount_Off"].ToString());

                    // Three nested gates on the stored offer: gross margin at least the LoA
                    // margin, total price at most the LoA volume, final discount at most the LoA
                    // discount. Example: margin 20 against 15, price 80000 against 100000 and
                    // discount 5 against 0 pass all three.
                    if (storedOffer.Gross_Margin >= loa_Margin || loa_Margin == 0)
                    {
                        if (storedOffer.Total_Price <= loA_Volume || loA_Volume == 0)
                        {
                            if (storedOffer.Final_Discount_Off <= loa_Discount_Off || loa_Discount_Off == 0)
                            {
                                // Joins each detail line of the form to the user's active
                                // product-group LoA rows. The match uses the deepest level the LoA
                                // row defines (PG3, else PG2, else PG1, else PG0), and CHARINDEX
                                // requires the line's code to appear inside the LoA code. pgflag
                                // scores 3, 2, 1 or 0 by the deepest level found, and ROW_NUMBER
                                // keeps one row per detail id with the highest score. Because
                                // WHERE filters on b.user_login_id, lines with no LoA match drop
                                // out instead of returning nulls.
                                var sql = @"with t as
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
                                // This query does not depend on the current LoA row, so every pass
                                // of the outer loop gets the same result.
                                SqlParameter[] pgParams = { new SqlParameter("@user_login_id", user1.Login_ID ?? ""), new SqlParameter("@formid", offer.FORMID.ToString()) };
                               
                                var d2 = sqllocal.ExecuteDataTable(sql, pgParams);
                                if (d2.Rows.Count > 0)
                                {
                                    // flag starts true and turns false as soon as any line exceeds
                                    // one of its product-group limits.
                                    bool flag = true;//true流程结束，false 流程继续
                                    for (int j = 0; j < d2.Rows.Count; j++)
                                    {
                                        
                                        decimal loa_Discount_Off2 = Convert.ToDecimal((d2.Rows[j]["LoA_Discount_Off"].ToString() == "") ? "0" : d2.Rows[j]["LoA_Discount_Off"].ToString());
                                        decimal loa_Margin2 = Convert.ToDecimal((d2.Rows[j]["Loa_Margin"].ToString() == "") ? "0" : d2.Rows[j]["Loa_Margin"].ToString());
                                        decimal loA_Volume2 = Convert.ToDecimal((d2.Rows[j]["LoA_Volume"].ToString() == "") ? "0" : d2.Rows[j]["LoA_Volume"].ToString());
                                        decimal Approval_Special_Discount_Off = Convert.ToDecimal(
                                            (d2.Rows[j]["Approval_Special_Discount_Off"].ToString() == "") ? "0" : d2.Rows[j]["Approval_Special_Discount_Off"].ToString());
                                        decimal gross_Margin = Convert.ToDecimal((d2.Rows[j]["Gross_Margin"].ToString() == "") ? "0" : d2.Rows[j]["Gross_Margin"].ToString());
                                        decimal total_List_Price = Convert.ToDecimal((d2.Rows[j]["Total_List_Price"].ToString() == "") ? "0" : d2.Rows[j]["Total_List_Price"].ToString());

                                       
                                        // And binds tighter than or, so a line fails when any
                                        // nonzero limit is exceeded: special discount above the
                                        // LoA discount, margin below the LoA margin, or list price
                                        // above the LoA volume. E.g. a discount limit of 10 with a
                                        // line discount of 12 fails; a limit of 0 never fails.
                                        if (loa_Discount_Off2 < Approval_Special_Discount_Off && loa_Discount_Off2 != 0 ||
                                            loa_Margin2 > gross_Margin && loa_Margin2 != 0 ||
                                            loA_Volume2 < total_List_Price && loA_Volume2 != 0)
                                        {
                                            flag = false;
                                            break;
                                        }

                                    }
                                    // Only when every line passes is the route rewritten to
                                    // Finish. Otherwise the default varstr stays and the outer
                                    // loop moves on to the next LoA row without breaking.
                                    if (flag)
                                    {
                                        // The result is RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|Finish.
                                        taskentity.varstr = string.Format(@"RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}","Finish");//如果是BDM审批完成，FINISH
                                    }
                                }
                                else
                                {
                                    
                                    // With no product-group rows for this user and form, the
                                    // header limits alone decide: the route becomes Finish and
                                    // break ends the loop over LoA rows.
                                    taskentity.varstr = string.Format(@"RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}", "Finish");
                                    break;
                                }
                            }
                        }
                    }
                }
                
            }
            #endregion


            #region 邀请机制
            // Takes only the newest comment row of the form by id.
            string strsql1 = " select top 1 * from Proc_Comments  where formid=@formid order by id desc";
            SqlParameter[] sqlparameter = { new SqlParameter("@formid", offer.FORMID) };
            var d = sqllocal.ExecuteDataTable(strsql1, sqlparameter);
            if (d.Rows.Count > 0)
            {
                // If that newest comment was created by this user with empty content and a
                // non-empty Invited value, a 邀请失效 (invitation expired) notice is saved for the
                // invited recipients.
                if (d.Rows[0]["Created_By"].Equals(user2.ID)  && d.Rows[0]["Content"].ToString() == "" && d.Rows[0]["Invited"].ToString() != "")
                {
                    emailTemplate.SaveEmailNotice("Offer", "0", "proc_offer",d.Rows[0]["Invited"].ToString(), offer.FORMID.ToString(), "邀请失效", "00020006");
                }
            } 
            #endregion

            #region 保存审批信息

            if (offer != null)
            {
                var dataarr = new System.Collections.Generic.Dictionary<string, object>();
                dataarr.Add("Proc_Offer", offer);
                dataarr.Add("Proc_Offer_DT", offerDetailList);
                dataarr.Add("TASKSEND_TEMP",taskentity);
                // Offer header, detail list and workflow task are passed in one dictionary keyed
                // by table name, so SaveData writes them under a single Update operation for this
                // FORMID. Only the string "ok" counts as success.
                var res = OfferService.SaveData(SaveDataOperation.Update, dataarr, offer.FORMID.ToString());
                if (res == "ok")
                {
                    if (tast.ActionType == "2")
                    {
                        message = Enum_Message.撤销Offer成功;
                        // After a successful revoke, a notice carrying the task comments is saved
                        // for the applicant stored on the offer.
                        emailTemplate.SaveEmailNotice(taskentity.processname, taskentity.incident.ToString(), taskentity.tablename,offer.Applicant, offer.FORMID.ToString(), taskentity.comments, "00020004");
                    }
                    else
                    {
                        message = Enum_Message.处理成功;
                    }
                }
                else
                {
                    if (tast.ActionType == "2")
                    {
                        message = Enum_Message.撤销Offer失败;

                    }
                    else
                    {
                        message = Enum_Message.处理失败;
                    }
                }
            }
            else
            {
                message = Enum_Message.数据为空;
            }
            #endregion

            // The first argument is always true; success or failure travels in message.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 撤销Offer
        /// </summary>
        /// <param name="processname">流程名称</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_ProcessBack(string processname,int incident)
        {
            // The current user decides which history row may be withdrawn and whether the sales
            // reset runs.
            var user = currentUserInfo.GetUserInfo();
            List<SqlParameter> spArr;

            //判断流程是否终止
            spArr = new List<SqlParameter>();
            spArr.Add(new SqlParameter("@incident", incident.ToString()));
            spArr.Add(new SqlParameter("@processname", processname));
            // with(nolock) reads the workflow task table without waiting on locks. Any task at the
            // Finish step means the incident has ended and cannot be withdrawn.
            var strsql2 = " select * from ultimusdb.dbo.tasks with(nolock) where incident=@incident and processname=@processname  and steplabel='Finish'  ";
            var dt1= sqllocal.ExecuteDataTable(strsql2, spArr.ToArray());
            if (dt1.Rows.Count>0)
            {
                message = Enum_Message.流程已经终止;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            spArr = new List<SqlParameter>();
            spArr.Add(new SqlParameter("@incident", incident.ToString()));
            spArr.Add(new SqlParameter("@processname", processname));
            //获取审批列表的最后一条记录
            string strsql = " select * from [dbo].[WF_Approval_His] where incident=@incident and processname=@processname order by id desc ";
            DataTable dt = sqllocal.ExecuteDataTable(strsql, spArr.ToArray());
            if (dt.Rows.Count > 0)
            {
                List<SqlParameter> hisParams = new List<SqlParameter>();
                hisParams.Add(new SqlParameter("@incident", incident));
                hisParams.Add(new SqlParameter("@processname", processname));
                hisParams.Add(new SqlParameter("@stepname", dt.Rows[0]["StepName"].ToString()));
                hisParams.Add(new SqlParameter("@approveaccount", "ULTIMUS/" + user.Login_ID));
                // Looks for this user's own approval at that step; the login is prefixed with
                // ULTIMUS/ to match ApproveAccount.
                dt = sqllocal.ExecuteDataTable(" select * from [dbo].[WF_Approval_His] where incident=@incident and processname=@processname and StepName=@stepname"
                    + " and ApproveAccount=@approveaccount  order by id desc", hisParams.ToArray());
                if (dt.Rows.Count > 0)
                {
                    string messagesue = "";
                    //获取下一个节点的审批人
                    List<SqlParameter> sqlparams = new List<SqlParameter>();
                    sqlparams.Add(new SqlParameter("@incident", incident.ToString()));
                    sqlparams.Add(new SqlParameter("@processname", processname));
                    sqlparams.Add(new SqlParameter("@steplabel", dt.Rows[0]["StepName"].ToString()));
                    // Collects the users with open (status 1) tasks at other steps; they are
                    // notified once the withdrawal succeeds.
                    var dt1_u = sqllocal.ExecuteDataTable(" select assignedtouser from ultimusdb.dbo.tasks  where incident=@incident  and processname=@processname and status=1 and steplabel!=@steplabel ", sqlparams.ToArray());
                    if (dt1_u.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt1_u.Rows.Count; i++)
                        {
                            // Example: ULTIMUS/a01 and ULTIMUS/b02 become "a01,b02" once the
                            // prefix is removed and the trailing comma trimmed.
                            messagesue = messagesue + dt1_u.Rows[i]["assignedtouser"].ToString().Replace("ULTIMUS/", "").Trim()+",";
                        }
                        messagesue = messagesue.TrimEnd(',');//末尾的分隔符
                    }

                    // One batch. The CASE is checked in order: open tasks at other steps get
                    // status 4, this user's task at the withdrawn step returns to 1, status 3
                    // stays, and anything else is unchanged. The history row is then deleted by
                    // id, so the step can be approved again.
                    string strsqldoa = @"  update ultimusdb.dbo.tasks
set status= case when status=1 and steplabel!=@steplabel then 4 when steplabel=@steplabel and ASSIGNEDTOUSER=@assignedtouser then 1 when status=3 then 3 else status  end 
   where incident=@incident  and processname=@processname ; delete from  WF_Approval_His where id=@id ";
                    sqlparams = new List<SqlParameter>();
                    sqlparams.Add(new SqlParameter("@steplabel", dt.Rows[0]["StepName"]));
                    sqlparams.Add(new SqlParameter("@incident", incident.ToString()));
                    sqlparams.Add(new SqlParameter("@processname", processname));
                    sqlparams.Add(new SqlParameter("@id", dt.Rows[0]["id"]));
                    sqlparams.Add(new SqlParameter("@assignedtouser", "ULTIMUS/" + user.Login_ID));
                    int bol = sqllocal.ExecuteNonQuery(strsqldoa, sqlparams.ToArray());
                    // Role_Mark is lowered before the compare, so any casing of "sales" counts.
                    bool BSales = currentUserInfo.GetAuthRoleOrg().Any(u => u.Role_Mark.ToLower() == "sales");//是否为销售角色
                    if (BSales)
                    {
                        // For sales users, all tasks of the incident are deleted, and any order or
                        // offer on it goes back to status 0 with incident and wf_definition_id set
                        // to 0, detaching the form from the workflow.
                        string strsql1 = @"delete from ultimusdb.dbo.tasks where incident=@incident  and processname=@processname;
                                         update proc_order set status=0,incident=0,wf_definition_id=0 where incident=@incident  and processname=@processname;
                                         update proc_offer set status=0,incident=0,wf_definition_id=0 where incident=@incident and processname=@processname;";
                        // The same parameter list is reused, though this batch needs only
                        // @incident and @processname. bol is overwritten here, so the success
                        // check below reflects this batch when it ran.
                        bol = sqllocal.ExecuteNonQuery(strsql1, sqlparams.ToArray());
                    }


                    if (bol > 0)
                    {
                       
                        message = Enum_Message.撤回成功;
                        // A notice goes out only when later approvers were found. Template code
                        // and table name depend on whether the process is Offer or Order; other
                        // process names get no mail.
                        if (messagesue != "")
                        {
                            if (processname == "Offer")
                            {
                                emailTemplate.SaveEmailNotice(processname,incident.ToString(),"proc_offer", messagesue, dt.Rows[0]["FormID"].ToString(), "撤回Offer审批", "00020007");
                            }
                            else if (processname == "Order")
                            {
                                emailTemplate.SaveEmailNotice(processname, incident.ToString(), "proc_Order", messagesue, dt.Rows[0]["FormID"].ToString(), "撤回Order审批", "00030008");
                            }
                        }
                        else
                        {
                            // Logs the process name and incident when no approver was found to
                            // notify.
                            LogHelper.WriteLog("流程名称："+processname+",实例号："+incident.ToString()+ ".撤销邮件发送失败，未找到审批人！");
                        }
                    }
                    else
                    {
                        message = Enum_Message.撤回失败;
                    }
                }
                else
                {
                    // Reached when the newest history step was not approved by this user, so
                    // nothing is withdrawn.
                    message = Enum_Message.查看上一步操作人记录失败;
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
