/*
 * Saves a project registration header and its four detail lists, each deserialized from a JSON
 * field of a dynamic POST payload. The save is refused when another record, other than one with
 * status 4, has the same Chinese or English name. Otherwise audit fields are stamped, every detail
 * row is given the header's FORMID, and everything goes into one dictionary keyed by table name.
 * That dictionary goes to SaveData as an Add when the FORMID is new, or as a Modify otherwise. A
 * Modify can also carry field-change log rows and per-product quantity change log rows.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
        /// <summary>
        /// 保存提交登记接口
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SaveProject(dynamic obj)
        {
            #region 拿出相关数据

            Proc_DG_Project_Registry projectRegistry = JsonConvert.DeserializeObject<Proc_DG_Project_Registry>(obj.projectInfo.ToString());
            List<Proc_DG_Project_Registry_DT> proc_DG_Project_Registry_DTs = JsonConvert.DeserializeObject<List<Proc_DG_Project_Registry_DT>>(obj.dtInfo.ToString());
            List<Proc_DG_Project_CPInfo_DT> proc_DG_Project_CPInfo_DTs = JsonConvert.DeserializeObject<List<Proc_DG_Project_CPInfo_DT>>(obj.CPdtInfo.ToString());
            List<Proc_DG_Project_PGInfo_DT> proc_DG_Project_PGInfo_DTs = JsonConvert.DeserializeObject<List<Proc_DG_Project_PGInfo_DT>>(obj.PGdtInfo.ToString());
            List<Proc_DG_Project_EPCInfo_DT> proc_DG_Project_EPCInfo_DTs = JsonConvert.DeserializeObject<List<Proc_DG_Project_EPCInfo_DT>>(obj.EPdtInfo.ToString());
            // The current user's Login_ID stamps the modifier, the creator and every log row built
            // below.
            V_User_Info current = currentUserInfo.GetUserInfo();
            var roles = currentUserInfo.GetAuthRoleOrg();
            #endregion
            string messageStr = "ok";
            if (projectRegistry != null)
            {
                #region 判断中英文项目名是否重复
                // Matches any other record sharing either name, leaving out this FORMID and status
                // 4. A registration can therefore be re-saved without matching itself.
                var model = ProcDgProjectRegistryService.FindEntityByNoTracking(u => (u.Project_Name_CN == projectRegistry.Project_Name_CN || u.Project_Name_EN == projectRegistry.Project_Name_EN) && u.FORMID != projectRegistry.FORMID && u.Status != 4);
                if (model != null)
                {

                    // The Chinese name is checked first, so a record that matches both names
                    // reports the Chinese-name message.
                    if (model.Project_Name_CN == projectRegistry.Project_Name_CN)
                        message = Enum_Message.Project_NameExist;
                    else if (model.Project_Name_EN == projectRegistry.Project_Name_EN)
                        message = Enum_Message.Project_EnNameExist;
                    else
                        message = Enum_Message.Project_NameExist;
                    // Returns before anything is saved. message, status and datenew are members
                    // shared by the controller.
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                #endregion
                #region 判断此项目的状态，是否属于驳回状态，驳回状态不需要自动判断
                // backffe is the stored status-2 record for this FORMID. It also decides, further
                // down, whether product change log rows are built.
                var backffe = ProcDgProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID && u.Status == 2);
                if (backffe == null)
                {
                    // IS_Self is recomputed from the product lines and the bidding date only when
                    // no status-2 record exists. Otherwise the value sent by the client is kept.
                    projectRegistry.IS_Self = IsSelf(proc_DG_Project_PGInfo_DTs, projectRegistry.Bidding_Date);//是否自主投标
                }
                #endregion

                projectRegistry.Modified_Date = DateTime.Now;
                projectRegistry.Modified_By = current.Login_ID;
                // For User_Type "2", the applicant name is replaced with the user's company name.
                if (current.User_Type == "2")
                {
                    projectRegistry.Applicant_Name = current.Company_Name;
                }
                // Keeps a creation date the client sent. For a new record it is overwritten anyway
                // when the insert branch runs.
                if (!projectRegistry.Created_Date.HasValue || projectRegistry.Created_Date == default(DateTime))
                {
                    projectRegistry.Created_Date = DateTime.Now;
                }
                // Keys name the target tables for SaveData. Values are either the single header
                // entity or a list of rows. The lists are stored by reference, so the FORMID edits
                // made after adding them still reach SaveData.
                Dictionary<string, dynamic> tables = new Dictionary<string, dynamic>();
                tables.Add("Proc_DG_Project_Registry", projectRegistry);//登记表
                tables.Add("Proc_DG_Project_Registry_DT", proc_DG_Project_Registry_DTs);
                tables.Add("Proc_DG_Project_CPInfo_DT", proc_DG_Project_CPInfo_DTs);//客户明细表
                tables.Add("Proc_DG_Project_EPCInfo_DT", proc_DG_Project_EPCInfo_DTs);//EPC客户明细表
                tables.Add("Proc_DG_Project_PGInfo_DT", proc_DG_Project_PGInfo_DTs);//产品明细表
                // Every detail row is tied to the header by overwriting its FORMID with the
                // header's, whatever the client sent.
                proc_DG_Project_Registry_DTs.ForEach(u =>
                {
                    u.FORMID = projectRegistry.FORMID;
                });
                proc_DG_Project_CPInfo_DTs.ForEach(u =>
                {
                    u.FORMID = projectRegistry.FORMID;
                });

                proc_DG_Project_EPCInfo_DTs.ForEach(u =>
                {
                    u.FORMID = projectRegistry.FORMID;
                });
                proc_DG_Project_PGInfo_DTs.ForEach(u =>
                {
                    u.FORMID = projectRegistry.FORMID;
                });
                // Whether a record with this FORMID exists decides between insert and modify,
                // whatever its status.
                var projectrg = ProcDgProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID);
                if (projectrg == null)
                {
                    // New records start with process "DGRegistry", incident 0 and status 0, with
                    // the current user as creator. The Add call receives an empty key.
                    projectRegistry.ProcessName = "DGRegistry";
                    projectRegistry.Incident = 0;
                    projectRegistry.Status = 0;
                    projectRegistry.Created_Date = DateTime.Now;
                    projectRegistry.Created_By = current.Login_ID;
                    messageStr = ProcDgProjectRegistryService.SaveData(EMSPR.Common.SaveDataOperation.Add, tables, string.Empty);//新增的时候
                }
                else
                {

                    // Field-change logging only happens once the stored record has a project
                    // number.
                    if (!string.IsNullOrEmpty(projectrg.Project_NO))
                    {
                        List<DG_Project_Change_Log> lstChange = new List<DG_Project_Change_Log>();
                        // Reflection walks every public property, but only the four names listed
                        // below produce log rows.
                        PropertyInfo[] prop = typeof(Proc_DG_Project_Registry).GetProperties();
                        for (int i = 0; i < prop.Length; i++)
                        {
                            DG_Project_Change_Log log = new DG_Project_Change_Log();
                            PropertyInfo pi = prop[i];
                            var name = pi.Name;
                            if ("OI_Date,OI_Volume,Project_Status,Bidding_Date".Split(',').Contains(name))
                            {
                                // A null value is read as an empty string, so a change from null
                                // to a value, or back, is still logged.
                                var original = pi.GetValue(projectrg) == null ? "" : pi.GetValue(projectrg);
                                var newp = pi.GetValue(projectRegistry) == null ? "" : pi.GetValue(projectRegistry);
                                // Values are compared as strings with trailing spaces trimmed and
                                // ".00" removed. For example, a stored OI_Volume of 1500.00 and a
                                // submitted 1500 are treated as equal and not logged.
                                if (original.ToString().TrimEnd().Replace(".00", "") != newp.ToString().TrimEnd().Replace(".00", ""))
                                {
                                    log.Project_NO = projectrg.Project_NO;
                                    log.Modify_Element = name;
                                    log.Modify_BY = current.Login_ID;
                                    log.Modify_Date = DateTime.Now;
                                    if (name == "Project_Status")
                                    {
                                        var olddate = original.ToString();
                                        var newdate = newp.ToString();
                                        // Status codes are logged by their DG_PRJ_STAT dictionary
                                        // name. First throws when no entry matches, and since this
                                        // is outside the try block the request fails before
                                        // saving.
                                        log.Original_Data = string.IsNullOrEmpty(olddate) ? "" : DictionaryService.IQueryable(x => x.Type == "DG_PRJ_STAT" && x.Code == olddate).First().Name;
                                        log.New_Data = string.IsNullOrEmpty(newdate) ? "" : DictionaryService.IQueryable(x => x.Type == "DG_PRJ_STAT" && x.Code == newdate).First().Name;
                                    }
                                    else
                                    {
                                        log.Original_Data = original.ToString();
                                        log.New_Data = newp.ToString();


                                    }
                                    lstChange.Add(log);
                                }

                            }

                        }
                        // The list is added even when empty, so SaveData always gets this key for
                        // records with a project number.
                        tables.Add("DG_Project_Change_Log", lstChange);
                    }
                    //新增产品变更Log表
                    try
                    {
                        // Product change rows are built only when a status-2 record exists. Any
                        // exception here is caught below, and the save then goes ahead without
                        // this table.
                        if (backffe != null)
                        {
                            // The stored product lines are read before SaveData replaces them,
                            // giving the "before" side of the comparison.
                            var project = PgInfoDtService.FindList(u => u.FORMID == projectRegistry.FORMID);
                            var dicOriginal = new Dictionary<string, int?>();
                            // Quantities are totalled per PG2. Rows A:2 and A:3 give A:5, but a
                            // null Qty makes the total null because int? addition propagates null.
                            // A null PG2 throws and falls into the catch.
                            project.ForEach(t =>
                             {
                                 string key = t.PG2;
                                 int? value = t.Qty;
                                 if (dicOriginal.Keys.Contains(key))
                                 {
                                     value = value + dicOriginal[key];
                                     dicOriginal[key] = value;
                                 }
                                 else
                                 {
                                     dicOriginal.Add(key, value);
                                 }
                             });

                            // The submitted lines are totalled per PG2 the same way, giving the
                            // "after" side.
                            var dicNew = new Dictionary<string, int?>();
                            proc_DG_Project_PGInfo_DTs.ForEach(t =>
                             {
                                 string key = t.PG2;
                                 int? value = t.Qty;
                                 if (dicNew.Keys.Contains(key))
                                 {
                                     value = value + dicNew[key];
                                     dicNew[key] = value;
                                 }
                                 else
                                 {
                                     dicNew.Add(key, value);
                                 }
                             });

                            List<DG_Project_Product_Change_Log> listProduct = new List<DG_Project_Product_Change_Log>();
                            // A product on both sides always gets a row holding both quantities,
                            // even when the total is unchanged.
                            foreach (var item in dicOriginal.Keys.Intersect(dicNew.Keys))
                            {
                                DG_Project_Product_Change_Log log = new DG_Project_Product_Change_Log();
                                log.Project_NO = projectrg.Project_NO;
                                log.Modify_BY = current.Login_ID;
                                log.Modify_Date = DateTime.Now;
                                log.Original_Product = item;
                                log.Original_Qty = dicOriginal[item];
                                log.New_Product = item;
                                log.New_Qty = dicNew[item];
                                listProduct.Add(log);

                            }
                            // A product that was removed gets a row with only the original product
                            // and quantity filled.
                            foreach (var item in dicOriginal.Keys.Except(dicNew.Keys))
                            {
                                DG_Project_Product_Change_Log log = new DG_Project_Product_Change_Log();
                                log.Project_NO = projectrg.Project_NO;
                                log.Modify_BY = current.Login_ID;
                                log.Modify_Date = DateTime.Now;
                                log.Original_Product = item;
                                log.Original_Qty = dicOriginal[item];
                                listProduct.Add(log);
                            }
                            // A product that was added gets a row with only the new product and
                            // quantity filled.
                            foreach (var item in dicNew.Keys.Except(dicOriginal.Keys))
                            {
                                DG_Project_Product_Change_Log log = new DG_Project_Product_Change_Log();
                                log.Project_NO = projectrg.Project_NO;
                                log.Modify_BY = current.Login_ID;
                                log.Modify_Date = DateTime.Now;
                                log.New_Product = item;
                                log.New_Qty = dicNew[item];
                                listProduct.Add(log);
                            }
                            tables.Add("DG_Project_Product_Change_Log", listProduct);
                        }

                    }
                    catch (Exception ex)
                    {
                        // The failure is only written to the log, so the modify below still runs.
                        LogHelper.WriteLog(ex.ToString());
                    }

                    // A modify receives the FORMID as a string key along with all collected
                    // tables, including any log lists.
                    messageStr = ProcDgProjectRegistryService.SaveData(EMSPR.Common.SaveDataOperation.Modify, tables, projectRegistry.FORMID.ToString());//修改的时候
                }
                // Only the exact string "ok" from SaveData counts as success. Any other text maps
                // to SaveFail.
                if (messageStr == "ok")
                {
                    message = Enum_Message.SaveSuccess;
                }
                else
                {
                    message = Enum_Message.SaveFail;
                }
            }
            else
            {
                // A null header, for example from a JSON "null" projectInfo, skips all processing.
                message = Enum_Message.SaveDataNull;
            }
            // The first argument is always true here. The outcome is carried only by message.
            return APIResult.ResponseJson(true, message, status, datenew);

        }
    }
}
