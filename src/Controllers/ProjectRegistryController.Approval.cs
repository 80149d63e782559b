/*
 * Handles an approval or rejection posted for a project registration. It reads the registration
 * header, its detail rows and the workflow task fields from the posted object, then builds a
 * task-send record. When the header is present, it stamps the audit fields, compares the header
 * with the stored copy to produce change-log rows, and passes everything to one SaveData call
 * keyed by FORMID. After a successful rejection it queues an email notice. It then picks a result
 * message from the action type and the save outcome, and returns it with the class's shared status
 * fields.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {



        /// <summary>
        /// 项目注册审批
        /// </summary>
        /// <param name="obj"></param> 
        /// <returns></returns>
        [HttpPost]
        public string Post_ApprovalRegisteredProject(dynamic obj)
        {
            Proc_Project_Registry projectRegistry = JsonConvert.DeserializeObject<Proc_Project_Registry>(obj.projectInfo.ToString());

            List<Proc_Project_Registry_DT> registryDt = JsonConvert.DeserializeObject<List<Proc_Project_Registry_DT>>(obj.dtInfo.ToString());

            string processName = "ProjectRegistration";

            // The task fields come from the same projectInfo JSON as the header, so that one
            // object carries both the registry columns and the TaskID, StepName, ActionType and
            // Comments values.
            TaskEntity taskEntity = JsonConvert.DeserializeObject<TaskEntity>(obj.projectInfo.ToString());

            // Each detail row gets the header's FORMID so it is saved under the same form as the
            // header.
            registryDt.ForEach(u => u.FORMID = projectRegistry.FORMID );

            V_User_Info currentUser = currentUserInfo.GetUserInfo();

            // A new task-send record starts with status 1 and zero retries. Its applicant account
            // is the Domain value and the login joined by a slash.
            TASKSEND_TEMP tasksend = new TASKSEND_TEMP
            {
                formid = projectRegistry.FORMID.ToString(),
                taskid = taskEntity.TaskID,
                processname = processName,
                stepname = taskEntity.StepName,
                actiontype = taskEntity.ActionType,
                applicantaccout = Domain + "/" + currentUser.Login_ID,
                applicant = currentUser.User_Name_CN,
                summary = "",
                type = "Approval",
                status = 1,
                retrytimes = 0,
                comments =taskEntity.Comments, 
                tablename = "Proc_Project_Registry", 
                documentno = "",
            };
         

            if (projectRegistry != null)
            {
                projectRegistry.Modified_Date = DateTime.Now;

                // Created_Date is filled only when the posted JSON left it at DateTime.MinValue,
                // so an existing creation date is kept.
                if (projectRegistry.Created_Date == default(DateTime))
                {
                    projectRegistry.Created_Date = DateTime.Now;
                }

                // ActionType "2" is handled as a rejection. Only that branch overwrites
                // Project_Status and Status, so other actions keep whatever status values were
                // posted.
                if (taskEntity.ActionType == "2")
                {
                    projectRegistry.Project_Status = "0006";
                    projectRegistry.Status = (int)Enum_DocumentStatus.IsRejected;
                }
                projectRegistry.Modified_By = currentUser.ID;
                // The dictionary keys are table names, and SaveData receives all the entities
                // together in a single update call.
                Dictionary<string, object> dicForm = new Dictionary<string, object>();
                dicForm.Add("Proc_Project_Registry", projectRegistry);

                dicForm.Add("Proc_Project_Registry_DT", registryDt);
                dicForm.Add("TASKSEND_TEMP", tasksend);


                // The no-tracking read returns the stored values from before this save, which the
                // diff below compares against.
                var oldRegistry = ProcProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID);

                if (oldRegistry != null)
                {

                    List<Proc_Project_Change_Log> modify_log_list = new List<Proc_Project_Change_Log>();

                    Type t_Registry = typeof(Proc_Project_Registry);

                    System.Reflection.PropertyInfo[] PropertyList = t_Registry.GetProperties();//获取所有的属性
                    for (int k = 0; k < PropertyList.Length; k++)
                    {
                        Proc_Project_Change_Log modify_log = new Proc_Project_Change_Log();
                        // The exclusion test is a substring match on the comma list, so a property
                        // whose name appears inside the list, such as "OM" or "ID", is skipped.
                        System.Reflection.PropertyInfo tempProp = PropertyList[k];
                        //挑选字段
                        if (!"Created_By,Created_Date,Approved_Date,Modified_By,Modified_Date,FORMID,Status,WF_Definition_ID,ID,BDM,RBD,OM,RGM".Contains(tempProp.Name))
                        {
                            // A null on either side becomes an empty string, so null and "" count
                            // as equal. Trailing spaces are trimmed before comparing, so "ABC "
                            // against "ABC" is not logged.
                            var orig = tempProp.GetValue(oldRegistry, null) == null ? "" : tempProp.GetValue(oldRegistry, null); ; //原始值

                            var now = tempProp.GetValue(projectRegistry, null) == null ? "" : tempProp.GetValue(projectRegistry, null); //新值

                            if (orig.ToString().TrimEnd() != now.ToString().TrimEnd())
                            {
                                modify_log.Project_NO = oldRegistry.Project_NO;//项目编号

                                modify_log.Modify_Element = tempProp.Name;//修改字段

                                modify_log.Modify_BY = currentUser.ID;//修改人
                                modify_log.Modify_Date = DateTime.Now;//修改时间
                                modify_log.Original_Data = orig.ToString();//原始数据
                                modify_log.New_Data = now.ToString();//修改后数据

                                modify_log_list.Add(modify_log);
                            }

                        }
                    }

                    // The change-log list is added even when it is empty, whenever a stored record
                    // was found.
                    dicForm.Add("Proc_Project_Change_Log", modify_log_list);

                }

                // SaveData signals success by returning the string "ok". Any other return value
                // leads to the failure messages below.
                if (ProcProjectRegistryService.SaveData(SaveDataOperation.Update, dicForm, projectRegistry.FORMID.ToString()) == "ok")
                {
                    if (taskEntity.ActionType == "2")
                    {
                        // A rejection notice is queued only when a BDM is set. Without one, the
                        // rejection is saved but no email is created.
                        if (!string.IsNullOrEmpty(projectRegistry.BDM))
                        {
                            COM_EmailNotice notice = new COM_EmailNotice();
                            notice.ProcessName = processName;
                            notice.Incident = "0";
                            notice.TableName = "Proc_Project_Registry";
                            notice.IsSend = "0";
                            notice.Message = "拒绝";
                            notice.FORMID = projectRegistry.FORMID.ToString();
                            notice.RetryCount = 0;
                            notice.Mail_Subject = "项目:" + projectRegistry.Project_NO.ToString() + " 被拒绝";
                            notice.Mail_Body = "您好 <br/> SPR 项目注册 已被拒绝：<br/> " + System.Net.WebUtility.HtmlEncode(projectRegistry.Project_Name_CN) + " 拒绝人：" + System.Net.WebUtility.HtmlEncode(currentUser.User_Name_CN) + "<br/> SPR 团队";
                            // The recipients are BDM and RBD with the current user's login
                            // removed. For example, BDM "u1", RBD "u2" and login "u1" give ",u2",
                            // which the trims reduce to "u2".
                            notice.RemindUserCode = (projectRegistry.BDM + "," + projectRegistry.RBD).Replace(currentUser.Login_ID, "").Replace(",,", ",").TrimEnd(',').TrimStart(',');

                            EmailNoticeService.Insert(notice);
                        }

                        // Rejection saved.
                        message = Enum_Message.Message_21;
                    }
                    else
                    {
                        // Approval saved.
                        message = Enum_Message.Message_19;
                    }
                }
                else
                {
                    if (taskEntity.ActionType == "2")
                    {
                        // Rejection save failed.
                        message = Enum_Message.Message_22;
                    }
                    else
                    {
                        // Approval save failed.
                        message = Enum_Message.Message_20;
                    }
                }

            }
            else
            {
                // The posted projectInfo deserialized to null, so nothing was saved.
                message = Enum_Message.Message_10;
            }

            // The call always reports true here, and the outcome is carried by the chosen message.
            return APIResult.ResponseJson(true, message, status, datenew);
        }




    }


   
}
