/*
 * Handles one approval action on a DG project registration and queues any email notice it
 * triggers. The request's projectInfo is read twice: once as the registration header and once as
 * the workflow task that carries the step, action and comments. Four detail lists are tied to the
 * header's FORMID. They are saved with the header and a workflow send record in a single SaveData
 * call. When that call returns "ok", the action type and step name decide whether a row is
 * inserted into COM_EmailNotice and who receives it. A JSON result is returned in every case.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Data.Entity;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model.Enum;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Web;
using EMSPR.Model;


namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {

        #region 项目注册审批接口
        /// <summary>
        /// 项目注册审批接口
        /// </summary>
        [HttpPost]
        public string Post_ApprovalProject(dynamic obj)
        {
            // The dynamic request parts are turned back into JSON strings and then deserialized
            // into typed models; each detail list below works the same way.
            Proc_DG_Project_Registry projectRegistry =
              JsonConvert.DeserializeObject<Proc_DG_Project_Registry>(Convert.ToString(obj.projectInfo));
            List<Proc_DG_Project_Registry_DT> dtInfo =
                JsonConvert.DeserializeObject<List<Proc_DG_Project_Registry_DT>>(Convert
                    .ToString(obj.dtInfo));//明细表1
            List<Proc_DG_Project_CPInfo_DT> CPdtInfo =
                JsonConvert.DeserializeObject<List<Proc_DG_Project_CPInfo_DT>>(Convert
                    .ToString(obj.CPdtInfo));//明细表2
            List<Proc_DG_Project_PGInfo_DT> PGdtInfo =
                JsonConvert.DeserializeObject<List<Proc_DG_Project_PGInfo_DT>>(Convert
                    .ToString(obj.PGdtInfo));//明细表3
            List<Proc_DG_Project_EPCInfo_DT> EPdtInfo =
                JsonConvert.DeserializeObject<List<Proc_DG_Project_EPCInfo_DT>>(Convert
                    .ToString(obj.EPdtInfo));//明细表4
            string org1 = obj.projectInfo.org1;
            string org2 = obj.projectInfo.org2;
            string processName = "DGRegistry";
            // Every detail row is given the header's FORMID, so any FORMID the client sent on a
            // row is overwritten and all rows attach to this form.
            dtInfo.ForEach(u => u.FORMID = projectRegistry.FORMID);
            CPdtInfo.ForEach(u => u.FORMID = projectRegistry.FORMID);
            EPdtInfo.ForEach(u => u.FORMID = projectRegistry.FORMID);
            PGdtInfo.ForEach(u => u.FORMID = projectRegistry.FORMID);
            // The same projectInfo JSON is deserialized a second time, so the workflow fields
            // (TaskID, StepName, ActionType, Comments) travel in the header object.
            TaskEntity task = JsonConvert.DeserializeObject<TaskEntity>(Convert.ToString(obj.projectInfo));
            // This workflow send record is filled here and saved together with the business data
            // through the dictionary below.
            TASKSEND_TEMP wftask = new TASKSEND_TEMP();
            V_User_Info user = currentUserInfo.GetUserInfo();
            wftask.formid = projectRegistry.FORMID.ToString();
            wftask.taskid = task.TaskID;
            wftask.processname = processName;
            wftask.stepname = task.StepName;
            wftask.actiontype = task.ActionType;
            // The account is domain-qualified, e.g. Domain "ABC" and login "u01" give "ABC/u01".
            wftask.applicantaccout = Domain + "/" + user.Login_ID;
            wftask.applicant = user.User_Name_CN;
            wftask.summary = "";
            wftask.type = "Approval";
            wftask.status = 1;
            wftask.retrytimes = 0;
            if (System.Web.HttpContext.Current.Session["CurrentLoginID"] != null && System.Web.HttpContext.Current.Session["CurrentLoginID"] != "")
            {
                task.Comments = "模拟审批" + task.Comments;
            }
            wftask.comments = task.Comments;
            wftask.incident = projectRegistry.Incident;
            wftask.tablename = "Proc_DG_Project_Registry";
            wftask.documentno = "";
            if (projectRegistry != null)
            {
                // Modified_Date is refreshed on every call. Created_Date is filled only when it is
                // null or DateTime.MinValue, the value a missing date deserializes to.
                projectRegistry.Modified_Date = DateTime.Now;
                if (projectRegistry.Created_Date == null || projectRegistry.Created_Date == DateTime.MinValue)
                {
                    projectRegistry.Created_Date = DateTime.Now;
                }
                // ActionType "2" is the rejection path throughout this method; other action types
                // keep whatever Status the client sent.
                if (task.ActionType == "2") //拒绝变成审批中
                {
                    projectRegistry.Status = (int?)Enum_DG_Project_Status.Handling;
                }
                projectRegistry.Modified_By = user.Login_ID;

                // Keys are table names. The service gets the header, four detail lists and the
                // task record in one dictionary and edits them under this FORMID.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Proc_DG_Project_Registry", projectRegistry);
                dic.Add("Proc_DG_Project_Registry_DT", dtInfo);
                dic.Add("Proc_DG_Project_CPInfo_DT", CPdtInfo);
                dic.Add("Proc_DG_Project_EPCInfo_DT", EPdtInfo);
                dic.Add("Proc_DG_Project_PGInfo_DT", PGdtInfo);
                dic.Add("TASKSEND_TEMP", wftask);
                string rcode = ProcDgProjectRegistryService.SaveData(SaveDataOperation.Edit, dic, projectRegistry.FORMID.ToString());

                // Only the exact string "ok" counts as success. Any other return selects a failure
                // message and queues no email.
                if (rcode == "ok")
                {
                   /*提醒项目和Email通知*/
                    string Title = "";
                    string Context = "";
                    string CCUserCode = "";
                    string RemindUserCode = "";
                    string MessageContext = "";
                    // In a rejection, recipients depend on the step. At "办事处审批人", Created_By and
                    // RBD are comma-joined and Office_Approver is copied. At "区域业务拓展经理", only
                    // Created_By is notified. Any other step leaves both empty, yet the row is
                    // still inserted.
                    if (task.ActionType == "2") 
                    {
                        Title = "您在DG项目注册平台提交的【" + projectRegistry.Project_Name_CN + "】项目已被【拒绝】";
                        // Text fields are HTML-encoded because the body is HTML joined with <br/>.
                        // Created_Date is a date and is formatted directly.
                        Context = string.Format("项目编号：{0} <br/> 项目名称：{1} <br/> 提交时间：{2} <br/> 拒绝人：{3} <br/> 拒绝理由：{4} ", HttpUtility.HtmlEncode(projectRegistry.Project_NO), HttpUtility.HtmlEncode(projectRegistry.Project_Name_CN), projectRegistry.Created_Date, HttpUtility.HtmlEncode(user.User_Name_CN), HttpUtility.HtmlEncode(task.Comments));
                        #region
                        if (task.StepName.TrimEnd() == "办事处审批人") 
                        {
                            RemindUserCode = projectRegistry.Created_By+","+projectRegistry.RBD;//申请人与区拓
                            CCUserCode = projectRegistry.Office_Approver;
                        }
                        if (task.StepName.TrimEnd() == "区域业务拓展经理") 
                        {
                            RemindUserCode = projectRegistry.Created_By;
                        }
                        #endregion
                        // Placeholder order differs from column order: {4} (FORMID) fills the
                        // FORMID column and {5} (MessageContext, always empty here) fills Message.
                        // IsSend '0' leaves the row marked unsent, and the N prefix keeps the
                        // Chinese text as Unicode.
                        DbHelperSQL.ExecuteNonQuery(string.Format(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body,CC_UserCode) values('{0}','{1}','{2}','{3}','0',N'{5}','{4}',N'{6}',N'{7}','{8}') ", SqlLiteral(processName), SqlLiteral(projectRegistry.Incident), "Proc_DG_Project_Registry", SqlLiteral(RemindUserCode), SqlLiteral(projectRegistry.FORMID), SqlLiteral(MessageContext), SqlLiteral(Title), SqlLiteral(Context), SqlLiteral(CCUserCode)));
                        message = Enum_Message.Message29;
                    }
                    else 
                    {
                        // For approvals, the two step checks are independent. The regional manager
                        // step tells the creator the project was approved, and the office approver
                        // step sends a to-do reminder to RBD. Any other step queues nothing but
                        // still gets Message27.
                        if (task.StepName.TrimEnd() == "区域业务拓展经理") 
                        {
                            #region  
                            RemindUserCode = projectRegistry.Created_By;
                            Title = "您在DG项目注册平台提交的【" + projectRegistry.Project_Name_CN + "】项目已被【同意】";
                            Context = string.Format("项目编号：{0} <br/> 项目名称：{1} <br/> 提交时间：{2} ", HttpUtility.HtmlEncode(projectRegistry.Project_NO), HttpUtility.HtmlEncode(projectRegistry.Project_Name_CN), projectRegistry.Created_Date);
                            DbHelperSQL.ExecuteNonQuery(string.Format(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body,CC_UserCode) values('{0}','{1}','{2}','{3}','0',N'{5}','{4}',N'{6}',N'{7}','{8}') ", SqlLiteral(processName), SqlLiteral(projectRegistry.Incident), "Proc_DG_Project_Registry", SqlLiteral(RemindUserCode), SqlLiteral(projectRegistry.FORMID), SqlLiteral(MessageContext), SqlLiteral(Title), SqlLiteral(Context), SqlLiteral(CCUserCode)));
                            #endregion
                        }
                        if (task.StepName.TrimEnd() == "办事处审批人")
                        {
                            #region
                            RemindUserCode = projectRegistry.RBD;
                            Title = string.Format("DG项目注册平台待办任务提醒：{0}提交的项目需要您的审批", projectRegistry.Applicant_Name);
                            // This body is built line by line with AppendLine rather than <br/>
                            // separators, so it differs in format from the other two bodies.
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(string.Format("项目编号：{0}", HttpUtility.HtmlEncode(projectRegistry.Project_NO)));
                            sb.AppendLine(string.Format("项目名称：{0}", HttpUtility.HtmlEncode(projectRegistry.Project_Name_CN)));
                            sb.AppendLine(string.Format("提交人：{0}", HttpUtility.HtmlEncode(projectRegistry.Applicant_Name)));
                            // This uses Modified_Date, set above to the time of this approval, not
                            // the original Created_Date.
                            sb.AppendLine(string.Format("提交时间：{0}", projectRegistry.Modified_Date));
                            sb.AppendLine(string.Format("审批链接：{0}", "https://www.portal.example/sso"));
                            DbHelperSQL.ExecuteNonQuery(string.Format(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body,CC_UserCode) values('{0}','{1}','{2}','{3}','0',N'{5}','{4}',N'{6}',N'{7}','{8}') ", SqlLiteral(processName), SqlLiteral(projectRegistry.Incident), "Proc_DG_Project_Registry", SqlLiteral(RemindUserCode), SqlLiteral(projectRegistry.FORMID), SqlLiteral(MessageContext), SqlLiteral(Title), SqlLiteral(sb.ToString()), SqlLiteral(CCUserCode)));
                            #endregion
                        }
                        message = Enum_Message.Message27;
                    }
                }
                else
                {
                    // On a failed save, the message still depends on whether the action was a
                    // rejection.
                    if (task.ActionType == "2")
                    {
                        message = Enum_Message.Message30;
                    }
                    else
                    {
                        message = Enum_Message.Message28;
                    }
                }
            }
            else
            {
                // Reached when the header deserialized to null.
                message = Enum_Message.Message18;
            }

            // The first argument is true on every path, so callers have to read the outcome from
            // message.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Returns "" for null. Otherwise it doubles each single quote, e.g. O'Neil becomes
        /// O''Neil, so the value stays inside its '...' literal. Non-string values such as FORMID
        /// go through ToString first.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        #endregion


    }
}
