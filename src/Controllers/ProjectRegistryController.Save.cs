/*
 * Handles a POST that creates or updates a project registry record together with its detail rows.
 * The method reads both from JSON fields of the request body and rejects the save when another
 * record already uses the same Chinese or English project name. It then fills status and audit
 * fields and bundles the header and details into a dictionary keyed by type name. It passes that
 * dictionary to ProcProjectRegistryService.SaveData, as a create when no row has the incoming
 * FORMID and as an update otherwise. Updates to records that already have a project number also
 * carry change-log rows built by comparing properties with reflection.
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
using System.Reflection;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 项目编号申请的后端
    /// </summary>
    public partial class ProjectRegistryController : BaseApiController
    {

        /// <summary>
        /// 新增或编辑项目编码申请
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SaveRegisteredProject(dynamic obj)
        {
            Proc_Project_Registry projectRegistry = JsonConvert.DeserializeObject<Proc_Project_Registry>(obj.projectInfo.ToString());
            // Detail rows come from dtInfo when it is present, otherwise from projectdtinfo.
            List<Proc_Project_Registry_DT> dt = JsonConvert.DeserializeObject<List<Proc_Project_Registry_DT>>((string)(obj.dtInfo == null ? (obj.projectdtinfo == null ? obj.dtInfo.ToString() : obj.projectdtinfo.ToString()) : obj.dtInfo.ToString()));
            Auth_User authUser = currentUserInfo.GetAuthUser();
            string saveResult = "ok";
            if (projectRegistry != null)
            {

                // Any other record, meaning a different FORMID, that shares either name counts as
                // a conflict, so an edit can keep its own names.
                Proc_Project_Registry projectExisted = ProcProjectRegistryService.FindEntityByNoTracking(u => (u.Project_Name_CN == projectRegistry.Project_Name_CN || u.Project_Name_EN == projectRegistry.Project_Name_EN) && u.FORMID != projectRegistry.FORMID);
                if (projectExisted != null)
                {
                    // A Chinese-name match takes priority over an English-name match when choosing
                    // the message; the method then returns without saving.
                    if (projectExisted.Project_Name_CN == projectRegistry.Project_Name_CN)
                    {
                        message = Enum_Message.requestProjectNumberforThisNamealreadyexistsPleaseconfirmthatthenameiscorrect;
                    }
                    else if (projectExisted.Project_Name_EN == projectRegistry.Project_Name_EN)
                    {
                        message = Enum_Message.enNameIsExisting;
                    }
                    else
                    {
                        message = Enum_Message.requestProjectNumberforThisNamealreadyexistsPleaseconfirmthatthenameiscorrect;
                    }
                    return APIResult.ResponseJson(true, 
                        message,
                        status,
                        datenew);
                }
                // A missing or empty status starts the record at "0001".
                if (string.IsNullOrEmpty(projectRegistry.Project_Status))
                {
                    projectRegistry.Project_Status = "0001";
                }
                //当有效日期小于或者等于当前日期,并且项目编码是已经被开出来的让编码状态变为失效
                if (projectRegistry.Valid_Date != null & projectRegistry.Valid_Date <= DateTime.Now.Date & projectRegistry.Status == 2)
                {
                    // Only "0002" and "0004" become "0005" here; for example, Status 2 with a
                    // Valid_Date of yesterday and status "0004" ends as "0005".
                    if (projectRegistry.Project_Status == "0002" || projectRegistry.Project_Status == "0004")
                    {
                        projectRegistry.Project_Status = "0005";
                    }
                }
                projectRegistry.Modified_Date = DateTime.Now;
                projectRegistry.Modified_By = authUser.ID;
                // A Created_Date sent by the client is kept unless it is the DateTime default.
                if (projectRegistry.Created_Date == default(DateTime))
                {
                    projectRegistry.Created_Date = DateTime.Now;
                }
                // SaveData finds each part by its type name, so these keys must match the type
                // names.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add(typeof(Proc_Project_Registry).Name, projectRegistry);
                dic.Add(typeof(Proc_Project_Registry_DT).Name, dt);
                // This links the details to the incoming FORMID; the create path links them again
                // after replacing the id.
                dt.ForEach(u =>
                {
                    u.FORMID = projectRegistry.FORMID;
                });
                //修改
                Proc_Project_Registry getById = ProcProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID);
                // When no stored row has this FORMID, the record is treated as new and any
                // client-supplied FORMID and Created_Date are replaced.
                if (getById == null)
                {
                    projectRegistry.FORMID = Guid.NewGuid();

                    projectRegistry.ProcessName = "ProjectRegistration";
                    projectRegistry.Applicant = authUser.Login_ID;
                    projectRegistry.Incident = 0;
                    projectRegistry.Created_Date = DateTime.Now;
                    projectRegistry.Created_By = authUser.ID;
                    dt.ForEach(u =>
                    {
                        u.FORMID = projectRegistry.FORMID;
                    });
                    saveResult = ProcProjectRegistryService.SaveData(SaveDataOperation.Create, dic, "");
                }
                else
                {
                    // Change logs are written only once a project number has been assigned, that
                    // is, when Project_NO is non-zero.
                    if (getById.Project_NO != 0)
                    {
                        // This checks the stored status, not the incoming one, so a record saved
                        // as "0004" expires even if the client sends another status.
                        if (projectRegistry.Valid_Date != null && projectRegistry.Valid_Date <= DateTime.Now.Date && getById.Project_Status == "0004")
                        {
                            //如果过了有效日修改一下状态
                            projectRegistry.Project_Status = "0005";
                        }

                        //比较改动的属性写入到Proc_Project_Change_Log
                        List<Proc_Project_Change_Log> Proc_Project_Change_Logs = new List<Proc_Project_Change_Log>();
                        PropertyInfo[] properties = typeof(Proc_Project_Registry).GetProperties();
                        foreach (PropertyInfo pro in properties)
                        {
                            Proc_Project_Change_Log log = new Proc_Project_Change_Log();
                            // Contains does a substring match on this comma-separated text, so any
                            // property whose name appears anywhere inside it is skipped, not only
                            // exact entries.
                            string proName = "Created_By,Created_Date,Approved_Date,Modified_By,Modified_Date,FORMID,Status,WF_Definition_ID,ID,BDM,RBD,OM,RGM";
                            if (!proName.Contains(pro.Name))
                            {
                                // A null becomes "", so a change between null and empty text is
                                // not logged.
                                var orginalValue = pro.GetValue(getById, null) == null ? "" : pro.GetValue(getById, null);
                                var newValue = pro.GetValue(projectRegistry, null) == null ? "" : pro.GetValue(projectRegistry, null);
                                // Values are compared as text with trailing spaces removed; "ABC
                                // " against "ABC" produces no log.
                                if (orginalValue.ToString().TrimEnd() != newValue.ToString().TrimEnd())
                                {
                                    log.Project_NO = getById.Project_NO;
                                    log.Modify_Element = pro.Name;
                                    log.Modify_BY = authUser.ID;
                                    log.Modify_Date = DateTime.Now;
                                    log.Original_Data = orginalValue.ToString();
                                    log.New_Data = newValue.ToString();
                                    Proc_Project_Change_Logs.Add(log);
                                }
                            }

                        }

                        // The log list is added even when it is empty.
                        dic.Add(typeof(Proc_Project_Change_Log).Name, Proc_Project_Change_Logs);

                    }

                    // Updates are keyed by the FORMID string.
                    saveResult = ProcProjectRegistryService.SaveData(SaveDataOperation.Update, dic, projectRegistry.FORMID.ToString());
                }
                // SaveData reports success with the exact text "ok"; any other text counts as
                // failure.
                if (saveResult == "ok")
                {
                    message = Enum_Message.saveSuccessful;
                }
                else
                {
                    message = Enum_Message.saveFailed;
                }
            }
            else
            {
                // A projectInfo that deserializes to null returns this message with nothing saved.
                message = Enum_Message.databaseDoesNotExist;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
