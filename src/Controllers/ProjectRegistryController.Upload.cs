/*
 * Serves two project-registry endpoints on the shared controller: a lookup of distinct creator
 * names from one of two sources chosen by a type code, and an Excel upload that turns spreadsheet
 * rows into new project registrations. The upload reads each posted file into a DataTable, gives
 * its columns fixed field names, then checks every row against user, project and branch data
 * before building any entity. A file's rows are inserted only when the whole file passes;
 * otherwise the per-row messages are returned. Both methods write to the controller's message,
 * status and datenew fields and then pass them to APIResult.ResponseJson.
 */
#pragma warning disable 1591

namespace SPR.WebAPI.Controllers
{
    using EMSPR.Common;
    using EMSPR.IBLL;
    using EMSPR.Model;
    using EMSPR.Model.Enum;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Spire.Xls;
    using SPR.WebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Http;
    using System.Web.ModelBinding;

    public partial class ProjectRegistryController : BaseApiController
    {

        #region 获取 BDM/SPM 查询字段

        /// <summary>
        /// 1.BDM
        /// 2.SPM
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_QueryBDMListData(string Type)
        {
            // Stays an empty object when Type matches neither code, so the response still has a
            // rows property.
            object data = new object();
            if (Type == "0")
            {
                // Type "0" reads the registry view; projecting only the login and both name forms
                // makes Distinct drop repeated people rather than repeated projects.
                data = VProjectRegistryService.IQueryable().Select(u=>new 
                {
                    u.Created_By,
                    u.User_Name_EN,
                    u.User_Name_CN
                }).Distinct().ToList();
            }
            else if (Type == "1")
            {
                // Type "1" takes the same three fields from project tasks instead.
                data = ProjectTaskService.IQueryable().Select(u => new
                {
                    u.Created_By,
                    u.User_Name_EN,
                    u.User_Name_CN
                }).Distinct().ToList();
            }
            else
            {
                // Any other Type, including null, sets this message and leaves status as it is.
                message = Enum_Message.Show_Message_ID_18;
            }
            datenew = new
            {
                rows = data,
            };
            // The success flag is always true here; the message carries the outcome.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        #region 项目登记上传Excel

        [HttpPost]
        public string Post_Upload_ProjectRegistry_Data()
        {
            try
            {
                HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
                // With no files posted this returns at once, with datenew holding whatever the
                // controller already had.
                if (uploadFiles.Count <= 0)
                {
                    message = Enum_Message.Show_Message_ID_35;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // Files are handled one by one and datenew is replaced for each, so the response
                // carries the failure text of the last file processed.
                foreach (string key in uploadFiles.AllKeys)
                {
                    var file = uploadFiles[key];
                    if ((file != null) && (!string.IsNullOrEmpty(file.FileName)))
                    {
                        try
                        {
                            ExcelHelper hepler = new ExcelHelper();
                            var sqlErrorInfo = "";
                            var errorMsg = "";
                            var dt = hepler.GetExcelData(file, 0, ref sqlErrorInfo);
                            // Gives the table the five column names that the row checks below
                            // index by, in this order.
                            hepler.RenameTable(dt, "Project_Name_CN,Project_Name_EN,Created_By,BDM,Level_4_CN");
                            List<Proc_Project_Registry> list = new List<Proc_Project_Registry>();
                            var dict = DictionaryService.IQueryable(x => x.Name.Contains("Win_rate")).ToList();
                            Proc_Project_Registry model = null;
                            // An empty sheet skips both validation and insert and returns an empty
                            // failure text.
                            if (dt.Rows.Count > 0)
                            {
                                //验证基础数据

                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    // Each check appends "index:reason;" with the zero-based row
                                    // index and moves to the next row, so a row reports only its
                                    // first failure; e.g. row 2 with a BDM but no creator login
                                    // adds "2: 销售登录号不能为空;".
                                    if (dt.Rows[i]["BDM"].ToString()=="")
                                    {
                                        errorMsg += i + ":BDM不能为空;";
                                        continue;
                                    }
                                    if (dt.Rows[i]["Project_Name_CN"].ToString() == "" && dt.Rows[i]["Project_Name_EN"].ToString() == "")
                                    {
                                        errorMsg += i + ": 项目中文名称或项目英文名称不能全为空;";
                                        continue;
                                    }
                                    var sql = "";
                                    DataTable user = null;
                                    if (dt.Rows[i]["Created_By"].ToString() == "")
                                    {
                                        errorMsg += i + ": 销售登录号不能为空;";
                                        continue;
                                    }
                                    else
                                    {
                                        // Single quotes in the login are doubled so the value
                                        // stays inside the SQL string literal.
                                        sql = "select ID from Auth_User where login_ID='" + dt.Rows[i]["Created_By"].ToString().Replace("'", "''") + "'";
                                        user = this.pc.ExecuteDataTable(sql);
                                        if (user == null || user.Rows.Count == 0)
                                        {
                                            errorMsg += i + ": 有不存在的销售登录号;";
                                            continue;
                                        }
                                    }

                                    Int32.Parse(user.Rows[0]["ID"].ToString());
                                    var Project_Name_CN = dt.Rows[i]["Project_Name_CN"].ToString();
                                    var Project_Name_EN = dt.Rows[i]["Project_Name_EN"].ToString();
                                    // Matches an existing registration on either name, but a name
                                    // left blank in the row is not compared, so two blank English
                                    // names do not count as a clash.
                                    var procModel = ProcProjectRegistryService.FindEntityByNoTracking(u => (Project_Name_CN != "" && u.Project_Name_CN == Project_Name_CN) || (Project_Name_EN != "" && u.Project_Name_EN == Project_Name_EN));
                                    if (procModel != null)
                                    {
                                        if (Project_Name_CN != "" && procModel.Project_Name_CN == Project_Name_CN) { errorMsg += i + ": 项目中文名称已经存在;"; }
                                        else if (procModel.Project_Name_EN == Project_Name_EN) { errorMsg += i + ": 项目英文名称已经存在;"; }
                                        else
                                        {
                                            errorMsg += i + ": 项目中文名称已经存在;";
                                        }
                                        continue;
                                    }

                                    // The industry L4 name is optional; only a non-empty one must
                                    // exist in Base_Branch.
                                    var Level_4_CN = dt.Rows[i]["Level_4_CN"].ToString();
                                    if (!string.IsNullOrEmpty(Level_4_CN))
                                    {
                                        if (Base_BranchService.FindEntityByNoTracking(u => u.Level_4_CN == Level_4_CN) == null)
                                        {
                                            errorMsg += i + ": 有不存在的行业L4中文名称;";
                                            continue;
                                        }
                                    }
                                }
                                // A failure in any row blocks the whole file: none of its rows are
                                // inserted.
                                if (errorMsg != "")
                                {
                                    message = Enum_Message.Show_Message_ID_74;
                                }
                                else
                                {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    var salResult = dt.Rows[i]["Created_By"].ToString();
                                    // Looks the creator's user id up again for each row; the -1
                                    // fallback below applies when this returns null or empty.
                                    var salId = this.pc.ExecuteScalar("Select id From Auth_user Where Login_id='" + salResult.Replace("'", "''") + "'");
                                    var Project_Name_CN = dt.Rows[i]["Project_Name_CN"].ToString();
                                    var Project_Name_EN = dt.Rows[i]["Project_Name_EN"].ToString();

                                    model = new Proc_Project_Registry();
                                    model.Project_Name_CN = Project_Name_CN;
                                    model.Project_Name_EN = Project_Name_EN;
                                    model.Created_By = string.IsNullOrEmpty(salId) ? -1 : int.Parse(salId);
                                    model.BDM = dt.Rows[i]["BDM"].ToString();
                                    var Level_4_CN = dt.Rows[i]["Level_4_CN"].ToString();
                                    if (!string.IsNullOrEmpty(Level_4_CN))
                                    {
                                        // Validation already found this branch, so its
                                        // Level_4_Code is copied onto the record.
                                        var basmodel = Base_BranchService.FindEntityByNoTracking(u => u.Level_4_CN == Level_4_CN);
                                        if (basmodel != null)
                                        {
                                            model.Level_4_Code = basmodel.Level_4_Code;
                                        }
                                    }
                                    // The fixed values that follow mark the record as a new
                                    // registration, with Modified_By set to -1 rather than a user
                                    // id.
                                    model.Project_Source = 3; //Excel上传
                                    model.Project_Status = "0001";
                                    model.Status = 0;
                                    model.Modified_Date = DateTime.Now;
                                    model.Modified_By = -1;
                                    if (model.Created_Date == DateTime.MinValue)
                                    {
                                        model.Created_Date = DateTime.Now;
                                    }
                                    // Each row gets its own Guid as FORMID, and the creator's
                                    // login is stored as Applicant.
                                    var id = Guid.NewGuid();
                                    model.FORMID = id;
                                    model.ProcessName = "ProjectRegistration";
                                    model.Applicant = salResult;
                                    model.Incident = 0;
                                    list.Add(model);
                                }
                            }
                                // Also reached after validation errors, when the list is empty.
                                ProcProjectRegistryService.Insert(list);
                            }
                            // An empty string when every row passed.
                            datenew = new
                            {
                                FaileMessage = errorMsg
                            };
                        }
                        catch (Exception er)
                        {
                            // A failure in one file is logged and the loop continues with the next
                            // file.
                            message = Enum_Message.Show_Message_ID_0;
                            LogHelper.WriteLog("Post_Upload_ProjectRegistry_Data:" + DateTime.Now.ToString() + "保存错误" + er.ToString() + "错误源：" + er.Source + "堆栈信息：" + er.StackTrace);
                        }
                    }
                }

            }
            catch (Exception er)
            {
                // Catches failures outside the per-file handling, such as reading the request's
                // files.
                message = Enum_Message.Show_Message_ID_0;
                LogHelper.WriteLog("Post_Upload_ProjectRegistry_Data1:" + DateTime.Now.ToString() + "保存错误" + er.ToString() + "错误源：" + er.Source + "堆栈信息：" + er.StackTrace);
            }
            // Single exit for every path after the early no-file return.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

    }
}
#pragma warning restore 1591
