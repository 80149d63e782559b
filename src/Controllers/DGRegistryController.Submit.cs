/*
 * Handles submission of a DG project registration posted as JSON, with a header object and four
 * detail lists. It resolves a city code, then looks up the main office, region, approver and RBD
 * for that city, and generates a project number when none was supplied. Requests are rejected if
 * another active record has the same Chinese or English name. Otherwise detail rows are tied to
 * the header's FORMID, a workflow start record is built, and everything is saved in one SaveData
 * call. A notification email row is then queued. Every exit sets the shared message field and
 * returns through APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json;
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.IBLL;
using EMSPR.Model.Enum;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http.Description;
using SPR.WebAPI.Logic;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {


        #region 提交申请
        /// <summary>
        /// Each early rejection returns immediately with its own message. Only the final SaveData
        /// result decides between ADDSUCCESS and ADDFAIL, because a failure while queuing the email
        /// is logged and ignored.
        /// </summary>
        [System.Web.Http.HttpPost]
        public String Post_SubmitProject(dynamic obj)
        {
            ////反序列化JSON为指定类
            EMSPR.Model.Proc_DG_Project_Registry projectRegistry = JsonConvert.DeserializeObject<EMSPR.Model.Proc_DG_Project_Registry>(obj.projectInfo.ToString());
            // The header and the four detail lists are each deserialized separately from the
            // string form of their own property on the posted object.
            List<EMSPR.Model.Proc_DG_Project_Registry_DT> dtInfo = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_DG_Project_Registry_DT>>(obj.dtInfo.ToString());
            List<EMSPR.Model.Proc_DG_Project_CPInfo_DT> CPdtInfo = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_DG_Project_CPInfo_DT>>(obj.CPdtInfo.ToString());
            List<EMSPR.Model.Proc_DG_Project_PGInfo_DT> PGdtInfo = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_DG_Project_PGInfo_DT>>(obj.PGdtInfo.ToString());
            List<EMSPR.Model.Proc_DG_Project_EPCInfo_DT> EPdtInfo = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_DG_Project_EPCInfo_DT>>(obj.EPdtInfo.ToString());
            string org1 = obj.projectInfo.org1;
            string org2 = obj.projectInfo.org2;

            // The project's own City_Code takes precedence. Only when it is null or empty is the
            // first EPC detail row used, for example an empty header code plus a first EPC row of
            // "C01" gives "C01".
            string city_code = "";
            //业主省份获取
            if (string.IsNullOrEmpty(projectRegistry.City_Code))
            {
                var _cp = EPdtInfo.AsEnumerable().FirstOrDefault();
                if (_cp != null)
                {
                    city_code = _cp.City_Code;
                }

            }
            else
            {
                city_code = projectRegistry.City_Code;
            }

            // Neither source gave a city, so no office lookup is attempted.
            if (string.IsNullOrEmpty(city_code))
            {
                message = EMSPR.Model.Enum.Enum_Message.SCZDQYSJ;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            // The left join still returns a row when the office has no region mapping, in which
            // case Region_ID becomes an empty string. If several rows match, only the first is
            // used. Single quotes are doubled before being placed in the SQL text.
            DataTable orgInfodt = pc.ExecuteDataTable(string.Format(@" select a.Main_Office_ID,b.Region_ID,RBD,Office_Approver  from  Base_City_Main_Office a
 left join Base_Main_Office_Region_DG b on a.Main_Office_ID=b.Main_Office_ID 
 where a.city_code='{0}' ", city_code.Replace("'", "''")));
            if (orgInfodt.Rows.Count > 0)
            {
                projectRegistry.Main_Office_ID = orgInfodt.Rows[0]["Main_Office_ID"].ToString();
                projectRegistry.Region_ID = orgInfodt.Rows[0]["Region_ID"].ToString();
                projectRegistry.Office_Approver = orgInfodt.Rows[0]["Office_Approver"].ToString();
                projectRegistry.RBD = orgInfodt.Rows[0]["RBD"].ToString();
            }
            else
            {
                // No office is mapped to this city, so the submission stops before any data is
                // written.
                message = EMSPR.Model.Enum.Enum_Message.OFFICEORORGJSDBG;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            var txtCurrentUser = currentUserInfo.GetUserInfo();
            var tupleRole = currentUserInfo.GetAuthRoleOrg();
            // Fetches the region's dictionary name for the resolved office, which becomes the
            // middle segment of a generated project number. A null Main_Office_ID is treated as an
            // empty string before quoting.
            string tmpOrgPath = pc.ExecuteScalar(string.Format(@" select b.name  from [dbo].[Base_Main_Office_Region_DG] a
 left join Base_Dictionary b on a.region_id=b.code and type='REGION'
 where a.main_office_id='{0}'", (projectRegistry.Main_Office_ID ?? "").Replace("'", "''")));

            //生成项目编号
            if (string.IsNullOrEmpty(projectRegistry.Project_NO))
            {
                // A number is generated only when the client sent none, so a resubmitted form
                // keeps its existing number. The pieces passed are "SPA-PRO-", the region name
                // plus "-", today's date as yyyyMMdd plus "-", and 4.
                projectRegistry.Project_NO = snl.Getnumcode("DGProject", "SPA-PRO-", tmpOrgPath + "-", DateTime.Now.ToString("yyyyMMdd") + "-", 4);
            }

            // This same process name feeds the start task lookup, the send record, the header's
            // ProcessName and the email.
            string processname = "DGRegistry";

            SaveDataOperation saveDataOperation = SaveDataOperation.Add;
            // An existing row with this FORMID whose Status or Incident is 0 switches the save to
            // Update. Any other case, including no row, is treated as Add.
            if (ProcDgProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID && (u.Status == 0 || u.Incident == 0)) != null)
            {
                saveDataOperation = SaveDataOperation.Update;
            }



            //存在相同的项目中文名称或英文名称
            Proc_DG_Project_Registry tmpModel = ProcDgProjectRegistryService.FindEntityByNoTracking(u => (u.Project_Name_CN == projectRegistry.Project_Name_CN || u.Project_Name_EN == projectRegistry.Project_Name_EN) && u.FORMID != projectRegistry.FORMID && u.Status != 4);
            // The match excludes this form itself and rows with Status 4. The Chinese name is
            // tested first, so when both names clash the Chinese-name message is returned.
            if (tmpModel != null)
            {
                if (tmpModel.Project_Name_CN == projectRegistry.Project_Name_CN)
                {
                    message = EMSPR.Model.Enum.Enum_Message.DGXMZWMCCXZBCZ;
                }
                else if (tmpModel.Project_Name_EN == projectRegistry.Project_Name_EN)
                {
                    message = EMSPR.Model.Enum.Enum_Message.DGXMYWMCCXZBCZ;
                }
                else
                {
                    message = EMSPR.Model.Enum.Enum_Message.DGXMZWMCCXZBCZ;
                }
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //项目子表存储
            #region 数据转换

            //项目子表存储

            projectRegistry.IS_Self = IsSelf(PGdtInfo, projectRegistry.Bidding_Date);


            // The header's FORMID is stamped on every detail row so that the child rows always
            // link to this form, whatever FORMID the client sent for them.
            dtInfo.ForEach(u =>
            {
                u.FORMID = projectRegistry.FORMID;
            });
            CPdtInfo.ForEach(u =>
            {
                u.FORMID = projectRegistry.FORMID;
            });
            EPdtInfo.ForEach(u =>
            {
                u.FORMID = projectRegistry.FORMID;
            });
            PGdtInfo.ForEach(u =>
            {
                u.FORMID = projectRegistry.FORMID;
            });
            //需要创建一条发送文件记录

            TASKSEND_TEMP sendTemp = new TASKSEND_TEMP();

            UltimusClass uClass = new UltimusClass();
            sendTemp.formid = projectRegistry.FORMID.ToString();
            // The task ID is the start task of the DGRegistry process. Together with stepname
            // "申请人" and type "NewRequest", this makes the record a new-request start.
            sendTemp.taskid = uClass.GetStartTaskID(processname);
            sendTemp.processname = processname;
            sendTemp.stepname = "申请人";
            sendTemp.actiontype = "0";
            sendTemp.applicantaccout = Domain + "/" + txtCurrentUser.Login_ID;
            sendTemp.applicant = projectRegistry.Applicant_Name;
            sendTemp.summary = "";
            sendTemp.type = "NewRequest";
            sendTemp.status = 1;
            sendTemp.retrytimes = 0;
            sendTemp.comments = "提交申请";
            sendTemp.tablename = "Proc_DG_Project_Registry";
            sendTemp.documentno = "";

            // Builds "$"-separated KEY|value pairs. For example, approver "u1" and RBD "u2" give
            // "RETURNSTEP|0$CONTINUE|$A_BSC|u1$A_QYTZ|u2", which carries the looked-up approver
            // and RBD into the workflow.
            sendTemp.varstr = $"RETURNSTEP|0$CONTINUE|$A_BSC|{projectRegistry.Office_Approver}$A_QYTZ|{projectRegistry.RBD}";


            #endregion


            #region 存储基础数据

            if (projectRegistry != null)
            {
                // A client-supplied creation date is kept, but Created_By is always overwritten
                // with the current login.
                if (projectRegistry.Created_Date == null || projectRegistry.Created_Date == DateTime.MinValue)
                {
                    projectRegistry.Created_Date = DateTime.Now;
                }
                projectRegistry.Created_By = txtCurrentUser.Login_ID;
                projectRegistry.Modified_Date = DateTime.Now;
                projectRegistry.Modified_By = txtCurrentUser.Login_ID;
                projectRegistry.ProcessName = processname;
                projectRegistry.Incident = 0;
                // For users of type "2", the company name replaces the applicant name. This
                // happens before the email subject and body are built, so both show the company.
                if (txtCurrentUser.User_Type == "2")
                {
                    projectRegistry.Applicant_Name = txtCurrentUser.Company_Name;
                }

                // The keys are table names. The header, the four detail lists and the send record
                // all go to SaveData together with the chosen operation and the FORMID.
                Dictionary<string, object> modellist = new Dictionary<string, object>();
                modellist.Add("Proc_DG_Project_Registry", projectRegistry);//头部数据

                modellist.Add("Proc_DG_Project_Registry_DT", dtInfo);
                modellist.Add("Proc_DG_Project_CPInfo_DT", CPdtInfo);
                modellist.Add("Proc_DG_Project_EPCInfo_DT", EPdtInfo);
                modellist.Add("Proc_DG_Project_PGInfo_DT", PGdtInfo);

                modellist.Add("TASKSEND_TEMP", sendTemp);
                //操作保存基础数据
                string flag = ProcDgProjectRegistryService.SaveData(saveDataOperation, modellist, projectRegistry.FORMID.ToString());

                // Only the exact string "ok" counts as success, and the email is queued only in
                // that case.
                if (flag == "ok")
                {
                    #region 发送邮件给审批人
                    // The registration is already saved at this point, so an exception here is
                    // only logged and the result still reports ADDSUCCESS.
                    try
                    {
                        COM_EmailNotice email = new COM_EmailNotice();
                        email.ProcessName = processname;
                        email.Incident = projectRegistry.Incident.ToString();
                        email.TableName = "Proc_DG_Project_Registry";
                        // This only inserts a notice row marked unsent with zero retries. Nothing
                        // is mailed directly from this method.
                        email.IsSend = "0";
                        email.Message = "";
                        email.FORMID = projectRegistry.FORMID.ToString();
                        email.RetryCount = 0;
                        email.Mail_Subject = $"DG项目注册平台待办任务提醒：{projectRegistry.Applicant_Name}提交的项目需要您的审批";
                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine($"项目编号：{projectRegistry.Project_NO}");
                        builder.AppendLine($"项目名称：{projectRegistry.Project_Name_CN}");
                        builder.AppendLine($"提交人：{projectRegistry.Applicant_Name}");
                        builder.AppendLine($"提交时间：{projectRegistry.Modified_Date}");
                        builder.AppendLine("审批链接：https://portal.example/sso");
                        email.Mail_Body = builder.ToString();
                        LogHelper.WriteLog(JsonConvert.SerializeObject(email));
                        LogHelper.WriteLog(JsonConvert.SerializeObject(projectRegistry));
                        // The recipient is the Office_Approver taken from the city-to-office
                        // lookup above.
                        email.RemindUserCode = projectRegistry.Office_Approver;
                        EmailNoticeService.Insert(email);

                    }
                    catch (Exception ex)
                    { LogHelper.WriteLog(ex.ToString()); }

                    #endregion
                    message = EMSPR.Model.Enum.Enum_Message.ADDSUCCESS;
                }
                else
                {
                    message = EMSPR.Model.Enum.Enum_Message.ADDFAIL;
                }

            }
            else
            {
                // This sets DATANULL when projectRegistry is null. Like every path above, it then
                // reaches the single ResponseJson return below.
                message = EMSPR.Model.Enum.Enum_Message.DATANULL;
            }

            #endregion
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion
    }
}
