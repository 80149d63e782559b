/*
 * Registers a sales project and starts its approval workflow from one posted JSON body. The body
 * must carry a project header and its detail rows. The method checks the required fields, fills
 * office, region and OM data from lookup tables, and rejects names already used by another form.
 * It then builds the approver list and jump flag from routing rules and the submitter's sales
 * type. The project, its details and a queued workflow task are saved together, and any failed
 * check returns early with its own message.
 */
namespace SPR.WebAPI.Controllers
{
    using EMSPR.Common;
    using EMSPR.IBLL;
    using EMSPR.Model;
    using EMSPR.Model.Enum;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SPR.WebAPI.DOA;
    using SPR.WebAPI.Logic;
    using SPR.WebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http;

    public partial class ProjectRegistryController : BaseApiController
    {

        /// <summary>
        /// SPR项目注册
        /// </summary>
        [HttpPost]
        public string Post_SubmitRegisteredProject(object obj)
        {
            // The body is read through dynamic member access: projectInfo and dtInfo are turned
            // back into JSON text and then deserialized into the typed header and detail models.
            EMSPR.Model.Proc_Project_Registry projectRegistry = JsonConvert.DeserializeObject<EMSPR.Model.Proc_Project_Registry>(((dynamic)obj).projectInfo.ToString());

            List<EMSPR.Model.Proc_Project_Registry_DT> dtInfo = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_Project_Registry_DT>>(((dynamic)obj).dtInfo.ToString());

            // org1 and org2 come straight from the raw projectInfo object. They select the OM row
            // and drive the next-step routing further down.
            string organization1 = ((dynamic)obj).projectInfo.org1;

            string organization2 = ((dynamic)obj).projectInfo.org2;

            // The checks run in a fixed order, and each failure returns at once with its own
            // message, so only the first missing field is reported.
            if (string.IsNullOrEmpty(projectRegistry.Province_Code))
            {
                this.message = Enum_Message.Project24;
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }

            if (string.IsNullOrEmpty(projectRegistry.City_Code))
            {
                this.message = Enum_Message.Project25;
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            // OM is looked up by city plus the organization pair. Every value is passed through
            // EscapeSql before it goes into the SQL text.
            projectRegistry.OM = pc.ExecuteScalar($"select OM from Base_City_OM where city_code='{EscapeSql(projectRegistry.City_Code)}' and org1='{EscapeSql(organization1)}' and org2='{EscapeSql(organization2)}' ");

            // Only the first row is used. Because of the left join, a city whose main office has
            // no region row still matches; the DBNull values of Region_ID and RGM then become
            // empty strings through ToString.
            DataTable dataTable = pc.ExecuteDataTable($" select a.Main_Office_ID,b.Region_ID,RGM from  Base_City_Main_Office a\r\n left join [Base_Main_Office_Region] b on a.Main_Office_ID=b.Main_Office_ID and a.Org1=b.Org1 and a.org2=b.org2\r\n where a.city_code='{EscapeSql(projectRegistry.City_Code)}' ");

            if (dataTable.Rows.Count > 0)
            {
                projectRegistry.Main_Office_ID = dataTable.Rows[0]["Main_Office_ID"].ToString();
                projectRegistry.Region_ID = dataTable.Rows[0]["Region_ID"].ToString();
                projectRegistry.RGM = dataTable.Rows[0]["RGM"].ToString();
            }
            else
            {
                this.message = Enum_Message.Project26;
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            if (string.IsNullOrEmpty(projectRegistry.Level_4_Code))
            {
                this.message = Enum_Message.Project27;
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            if (string.IsNullOrEmpty(projectRegistry.Delivery_Term))
            {
                this.message = Enum_Message.Project28;
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            EMSPR.Model.V_User_Info curUser = this.currentUserInfo.GetUserInfo();
            var authRoleOrg = this.currentUserInfo.GetAuthRoleOrg();
            string processName = "ProjectRegistration";
            SaveDataOperation operation = SaveDataOperation.Insert;
            Guid formid = Guid.NewGuid();
            // If a stored form has this FORMID and is still in status "0001" or has Incident 0, it
            // is saved as an update and keeps its id. Otherwise a fresh Guid is used and the
            // record is inserted.
            if (this.ProcProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID && (u.Project_Status == "0001" || u.Incident == 0)) != null)
            {
                formid = projectRegistry.FORMID;
                operation = SaveDataOperation.Update;
            }
            // The duplicate-name check excludes the form's own FORMID, so resubmitting an edited
            // form does not collide with itself.
            EMSPR.Model.Proc_Project_Registry existingProject = this.ProcProjectRegistryService.FindEntityByNoTracking(u => (u.Project_Name_CN == projectRegistry.Project_Name_CN || u.Project_Name_EN == projectRegistry.Project_Name_EN) && u.FORMID != projectRegistry.FORMID);
            if (existingProject != null)
            {
                // A Chinese-name match is reported first, then an English-name match. Any other
                // match falls back to the Chinese-name message.
                if (existingProject.Project_Name_CN == projectRegistry.Project_Name_CN)
                {
                    this.message = Enum_Message.Project31;
                }
                else if (existingProject.Project_Name_EN == projectRegistry.Project_Name_EN)
                {
                    this.message = Enum_Message.Project73;
                }
                else
                {
                    this.message = Enum_Message.Project31;
                }
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            // Every detail row is stamped with the final form id, so on an insert the details
            // point at the new Guid rather than the id the client sent.
            dtInfo.ForEach(delegate (EMSPR.Model.Proc_Project_Registry_DT u)
            {
                u.FORMID = formid;
            });
            // This task row is saved in the same call as the project and starts the
            // ProjectRegistration process at its "Sales" step.
            EMSPR.Model.TASKSEND_TEMP taskSend = new EMSPR.Model.TASKSEND_TEMP();
            UltimusClass ultimusClass = new UltimusClass();
            ProjectNextStep projectNextStep = new ProjectNextStep();
            taskSend.formid = formid.ToString();
            taskSend.taskid = ultimusClass.GetStartTaskID(processName);
            taskSend.processname = processName;
            taskSend.stepname = "Sales";
            taskSend.actiontype = "0";
            taskSend.applicantaccout = BaseApiController.Domain + "/" + curUser.Login_ID;
            taskSend.applicant = curUser.User_Name_CN;
            taskSend.summary = "";
            taskSend.type = "NewRequest";
            taskSend.status = 1;
            taskSend.retrytimes = 0;
            taskSend.comments = "提交申请";
            taskSend.tablename = "Proc_Project_Registry";
            taskSend.documentno = "";
            // The routing row depends on the organizations, region, main office, level 4 code,
            // submitter and special flag. An empty result ends the method with message Project21.
            DataTable nextStepInfo = projectNextStep.GetNextStepInfo(organization1, organization2, projectRegistry.Region_ID, projectRegistry.Main_Office_ID, projectRegistry.Level_4_Code, curUser.Login_ID, projectRegistry.Is_Special.ToString());
            if (nextStepInfo.Rows.Count > 0)
            {
                // A null or DBNull workflow definition id becomes 0 instead of throwing in
                // Convert.ToInt32.
                int wfDefinitionId = Convert.ToInt32((nextStepInfo.Rows[0]["WF_Definition_ID"] == null || nextStepInfo.Rows[0]["WF_Definition_ID"] == DBNull.Value) ? (object)0 : nextStepInfo.Rows[0]["WF_Definition_ID"]);
                projectRegistry.WF_Definition_ID = wfDefinitionId;
                // The audit entry is written before SaveData and independently of its result.
                new WF_Audit().SaveWfAudit(wfDefinitionId.ToString(), formid.ToString(), "0", processName);
                // Node1 holds a JSON object whose Users array lists the first-node approvers.
                // Their login ids are joined with commas, so users a and b give "a,b".
                List<EMSPR.Model.V_User_Info> source = JsonConvert.DeserializeObject<List<EMSPR.Model.V_User_Info>>(((JObject)JsonConvert.DeserializeObject(nextStepInfo.Rows[0]["Node1"].ToString()))["Users"].ToString());
                string bdm = string.Join(",", source.Select((EMSPR.Model.V_User_Info u) => u.Login_ID).ToArray());
                // BDM is stored here, before any RBD is appended. The stored BDM therefore never
                // contains the RBD, while the workflow variable built later may.
                projectRegistry.BDM = bdm;
                string isJump = "0";
                string sales_Type = curUser.Sales_Type;
                string sales_Sub_Type = curUser.Sales_Sub_Type;
                string rbd = "";
                LogHelper.WriteLog("JumpInfo--------ST:" + sales_Type + ";UMO:" + curUser.Main_Office_ID + ";PMO:" + projectRegistry.Main_Office_ID);
                // For "0001" and "0002", when the submitter's main office differs from the
                // project's, the RBD of the submitter's office is appended and stored; otherwise
                // the jump flag is set. "0005" only appends, when the offices differ and the sub
                // type is empty or contains "00050010", and never sets the jump flag. "0004"
                // always sets the jump flag, and any other type changes nothing.
                if (sales_Type != null)
                {
                    switch (sales_Type)
                    {
                        case "0001":
                            {
                                if (curUser.Main_Office_ID != projectRegistry.Main_Office_ID)
                                {
                                    rbd = pc.ExecuteScalar($"select rbd from [dbo].[Base_Main_Office_Region] where main_office_id='{EscapeSql(curUser.Main_Office_ID)}'");
                                    bdm = bdm + "," + rbd;
                                    projectRegistry.RBD = rbd;
                                }
                                else
                                {
                                    isJump = "1";
                                }
                                break;
                            }
                        case "0005":
                            {
                                if (curUser.Main_Office_ID != projectRegistry.Main_Office_ID && (string.IsNullOrEmpty(sales_Sub_Type) || sales_Sub_Type.Contains("00050010")))
                                {
                                    rbd = pc.ExecuteScalar($"select rbd from [dbo].[Base_Main_Office_Region] where main_office_id='{EscapeSql(curUser.Main_Office_ID)}'");
                                    bdm = bdm + "," + rbd;
                                    projectRegistry.RBD = rbd;
                                }
                                break;
                            }
                        case "0002":
                            {
                                if (curUser.Main_Office_ID != projectRegistry.Main_Office_ID)
                                {
                                    rbd = pc.ExecuteScalar($"select rbd from [dbo].[Base_Main_Office_Region] where main_office_id='{EscapeSql(curUser.Main_Office_ID)}'");
                                    bdm = bdm + "," + rbd;
                                    projectRegistry.RBD = rbd;
                                }
                                else
                                {
                                    isJump = "1";
                                }
                                break;
                            }
                        case "0004":
                            {
                                isJump = "1";
                                break;
                            }
                    }
                }
                LogHelper.WriteLog("JumpInfo--------BDM:" + bdm + ";IsJump:" + isJump + ";Formid:" + formid.ToString());
                // The variables are name|value pairs joined by $. With bdm "a,b,c" and isJump "0"
                // this gives "RETURNSTEP|0$CONTINUE|$A_BDM|a,b,c$I_JUMP|0".
                taskSend.varstr = $"RETURNSTEP|0$CONTINUE|$A_BDM|{bdm}$I_JUMP|{isJump}";
                if (projectRegistry != null)
                {
                    // Only an empty string is replaced with "0002"; a null status is left as it
                    // is.
                    if (projectRegistry.Project_Status == "")
                    {
                        projectRegistry.Project_Status = "0002";
                    }
                    // A creation date sent by the client is kept; only the default DateTime value
                    // is replaced with the current time.
                    if (projectRegistry.Created_Date == default(DateTime))
                    {
                        projectRegistry.Created_Date = DateTime.Now;
                    }
                    projectRegistry.Created_By = curUser.ID;
                    projectRegistry.Modified_Date = DateTime.Now;
                    projectRegistry.Modified_By = curUser.ID;
                    // FORMID is overwritten with the chosen id so the header matches the detail
                    // rows and the task row.
                    projectRegistry.FORMID = formid;
                    projectRegistry.ProcessName = processName;
                    // Incident is reset to 0, so a later submit with the same FORMID passes the
                    // earlier lookup and is saved as an update.
                    projectRegistry.Incident = 0;
                    projectRegistry.Applicant = curUser.Login_ID;
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    // The dictionary keys are table names, and SaveData receives all three records
                    // together with the operation chosen above.
                    dictionary.Add("Proc_Project_Registry", projectRegistry);
                    dictionary.Add("Proc_Project_Registry_DT", dtInfo);
                    dictionary.Add("TASKSEND_TEMP", taskSend);
                    // Only the exact string "ok" counts as success; any other return value gives
                    // message Project33.
                    if (this.ProcProjectRegistryService.SaveData(operation, dictionary, projectRegistry.FORMID.ToString()) == "ok")
                    {
                        this.message = Enum_Message.Project32;
                    }
                    else
                    {
                        this.message = Enum_Message.Project33;
                    }
                }
                else
                {
                    this.message = Enum_Message.Project18;
                }
                return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
            }
            this.message = Enum_Message.Project21;
            return APIResult.ResponseJson(true, this.message, this.status, this.datenew);
        }

        private static string EscapeSql(string value)
        {
            // Each single quote is doubled so the value can sit inside a quoted SQL literal; for
            // example, O'Neil becomes O''Neil. Null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
