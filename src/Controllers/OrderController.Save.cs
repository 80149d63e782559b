/*
 * Deletes orders and saves an order header with its detail rows. A save for category "0005" that
 * carries a Key_Account_Name also registers or updates a project, then writes that project's
 * number and Chinese name back onto the order. The instance field message is shared along this
 * path: Post_SaveOrder sets it from the order save, SaveRegisteredProject may overwrite it, and
 * the final response reports whichever value was set last. UpdateKAProjectStatus changes a
 * registry status only while it is still "0002".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SPR.WebAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.Common;
using EMSPR.IBLL;
using System.Reflection;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        /// <summary>
        /// GET：系统产品订单单删除
        /// </summary>
        /// <param name="formid">订单ID</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Order_Delete(string formid)
        {
            // A formid that is not a valid Guid makes the Guid constructor throw before anything
            // is deleted.
            Guid id = new Guid(formid);
            int num = OrderService.Delete(u => u.FORMID == id);
            // Detail rows are removed by the same FORMID, and the response reports only the header
            // delete count.
            OrderDtService.Delete(u => u.FORMID == id);
            // Only a negative count marks an error, so a count of zero, where no order matched,
            // still answers with the default message.
            if (num < 0) message = Enum_Message.Manage_DelError;
            datenew = new { num = num };
            return APIResult.ResponseJson<object>(true, message, status, datenew);
        }

        /// <summary>
        /// POST：保存系统产品订单单
        /// </summary>
        /// <param name="obj">包含订单信息和订单明细信息</param>
        [HttpPost]
        public string Post_SaveOrder(dynamic obj)
        {
            Proc_Order order = JsonConvert.DeserializeObject<Proc_Order>(obj.orderInfo.ToString());//解析主表信息
            List<Proc_Order_DT> orderDetail = JsonConvert.DeserializeObject<List<Proc_Order_DT>>(obj.dtInfo.ToString());//解析明细表信息
            V_User_Info user = currentUserInfo.GetUserInfo();
            //拼装纳入编码 根据主机构判断办事处代表归属区域 EMSPR.取系统简称
            string regoin = DbHelperSQL.ExecuteScalar(string.Format(" select b.name  from [dbo].[Base_Main_Office_Region] a\r\n left join Base_Dictionary b on a.region_id=b.code and type='REGION'\r\n where a.main_office_id='{0}'", (user.Main_Office_ID + "").Replace("'", "''")));
            // The save defaults to Create and becomes Edit only when an order with this FORMID is
            // already stored.
            SaveDataOperation BllType1 = SaveDataOperation.Create;
            //判断如果订单单号为空，则生成订单单号。
            if (string.IsNullOrEmpty(order.Order_NO)) order.Order_NO = snl.Getnumcode("Offer", "SPREM", regoin, "年月日", 4);
            // A Pre_Order_No is checked only when one is given, and a failed check returns at once
            // with nothing saved.
            if (!string.IsNullOrEmpty(order.Pre_Order_No))
            {
                //判断合同号在订单、项目中是否存在 ，如果存在返回提示信息
                if (!CheckPreOrderNO(order))
                {
                    message = Enum_Message.Exist_AT_THE_SAME_TIME;
                    return APIResult.ResponseJson<object>(true, message, status, datenew);
                }
            }

            if (order != null)
            {
                // Modified fields are stamped on both create and edit.
                order.Modified_Date = DateTime.Now;
                order.Modified_By = user.ID;
                //此判断用于判断是不是在某单据下面添加记录，如果不存在，则新建单据和记录
                if (OrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID) == null)
                {
                    order.ProcessName = "Order";
                    order.Applicant = user.Login_ID;
                    order.Incident = 0;
                    // On create, a caller-supplied Created_Date and Status are kept, and only
                    // their default or null values are replaced.
                    if (order.Created_Date == default(DateTime)) order.Created_Date = DateTime.Now;
                    order.Created_By = user.ID;
                    if (order.Status == null) order.Status = 0;
                    //为单据明细表的关联字段赋值
                    orderDetail.ForEach(u => u.FORMID = order.FORMID);
                }
                //给单据明细表的明细添加关联 
                else
                {
                    // Detail rows are re-linked to the header's FORMID in both branches, so the
                    // rows always point at this order whatever FORMID the client sent.
                    orderDetail.ForEach(u => u.FORMID = order.FORMID);
                    BllType1 = SaveDataOperation.Edit;
                }
                Dictionary<string, object> postData = new Dictionary<string, object>();
                postData.Add("Proc_Order", order);
                postData.Add("Proc_Order_DT", orderDetail);
                string mesg = OrderService.SaveData(BllType1, postData, order.FORMID.ToString());
                // SaveData reports success only with the exact text "ok"; any other text becomes
                // Failed.
                message = mesg == "ok" ? Enum_Message.Success : Enum_Message.Failed;
                //当订单中的报价类型为“海外KA”“国内KA”时，需要将订单中的项目信息保存到项目登记表中
                if (order.Category == "0005" && !string.IsNullOrEmpty(order.Key_Account_Name))
                {
                   
                    // The project JSON goes in as raw strings, and SaveRegisteredProject may
                    // replace message. So a successful order save can still return a
                    // duplicate-name or Failed message.
                    SaveRegisteredProject(obj.projectInfo.ToString(), obj.projectdtinfo.ToString(), order.FORMID.ToString());

                }

            }
            else
            {
                message = Enum_Message.Manage_SaveError;
            }
            return APIResult.ResponseJson<object>(true, message, status, datenew);
        }



        #region 保存KA订单中的项目信息
        /// <summary>
        /// 保存KA订单中的项目信息
        /// </summary>
        /// 
        private void SaveRegisteredProject(string project_info, string project_dt_info, string order_formid)
        {
            Proc_Project_Registry projectRegistry = JsonConvert.DeserializeObject<Proc_Project_Registry>(project_info.ToString());//解析主表信息
            List<Proc_Project_Registry_DT> projectDetail = JsonConvert.DeserializeObject<List<Proc_Project_Registry_DT>>(project_dt_info.ToString());//解析明细表信息
            Auth_User user = currentUserInfo.GetAuthUser();
            if (projectRegistry != null)
            {
                //代码重复性判断
                var projectRepeat = ProcProjectRegistryService.FindEntityByNoTracking(u => (u.Project_Name_CN == projectRegistry.Project_Name_CN || u.Project_Name_EN == projectRegistry.Project_Name_EN) && u.FORMID != projectRegistry.FORMID);
                // Another project with the same Chinese or English name, but a different FORMID,
                // stops the save. The message tells which name clashed, and the Chinese name is
                // checked first.
                if (projectRepeat != null)
                {
                    if (projectRepeat.Project_Name_CN == projectRegistry.Project_Name_CN)
                    {
                        message = Enum_Message.Manage_CodeRepeat;
                    }
                    else if (projectRepeat.Project_Name_EN == projectRegistry.Project_Name_EN)
                    {
                        message = Enum_Message.Manage_ReviceProject_Name_EN_Repeat;
                    }
                    else
                    {
                        message = Enum_Message.Manage_CodeRepeat;
                    }
                    return;
                }
                // An empty Project_Status defaults to "0002" before the edit path runs.
                if (string.IsNullOrEmpty(projectRegistry.Project_Status))
                {
                    projectRegistry.Project_Status = "0002";
                }
                projectRegistry.Modified_Date = DateTime.Now;
                projectRegistry.Modified_By = user.ID;
                if (projectRegistry.Created_Date == default(DateTime)) projectRegistry.Created_Date = DateTime.Now;
                Dictionary<string, object> postData = new Dictionary<string, object>();//项目变更需要保存的数据
                postData.Add("Proc_Project_Registry", projectRegistry);
                postData.Add("Proc_Project_Registry_DT", projectDetail);
                // Details are linked to the incoming FORMID here. A new project gets a fresh
                // FORMID below, and the details are linked again to that one.
                projectDetail.ForEach(u => u.FORMID = projectRegistry.FORMID);
                //此判断用于判断是不是在某单据下面添加记录,判断的依据是项目的ID，此处的projectRegistry.FORMID是项目ID
                var existingProject = ProcProjectRegistryService.FindEntityByNoTracking(u => u.FORMID == projectRegistry.FORMID);
                string result;
                // A FORMID that matches no stored project is a create. The client's FORMID is then
                // discarded and the status, creator and created date are forced.
                if (existingProject == null)
                {
                    projectRegistry.FORMID = System.Guid.NewGuid();
                    projectRegistry.ProcessName = "ProjectRegistration";
                    projectRegistry.Applicant = user.Login_ID;
                    projectRegistry.Incident = 0;
                    projectRegistry.Created_Date = DateTime.Now;
                    projectRegistry.Created_By = user.ID;
                    projectRegistry.Project_Status = "0002";
                    //为单据明细表的关联字段赋值
                    projectDetail.ForEach(u => u.FORMID = projectRegistry.FORMID);
                    result = ProcProjectRegistryService.SaveData(SaveDataOperation.Create, postData, "");

                }
                else
                {
                    // Field-level change logs are kept only for a project that already has a
                    // nonzero Project_NO.
                    if (existingProject.Project_NO != 0)
                    {
                        List<Proc_Project_Change_Log> logList = new List<Proc_Project_Change_Log>();
                        PropertyInfo[] propertyinfo = typeof(Proc_Project_Registry).GetProperties();
                        for (int i = 0; i < propertyinfo.Length; i++)
                        {
                            var log = new Proc_Project_Change_Log();
                            PropertyInfo info = propertyinfo[i];
                            // A property is skipped when its name appears anywhere inside this
                            // comma-separated text, so audit and workflow fields are never logged.
                            if (!"Created_By,Created_Date,Approved_Date,Modified_By,Modified_Date,FORMID,Status,WF_Definition_ID,ID,BDM,RBD,OM,RGM".Contains(info.Name))
                            {
                                object oldvalue = info.GetValue(existingProject, null) == null ? "" : info.GetValue(existingProject, null);
                                object newvalue = info.GetValue(projectRegistry, null) == null ? "" : info.GetValue(projectRegistry, null);
                                // Nulls count as empty, and trailing spaces are ignored, so "abc "
                                // against "abc" logs nothing. "abc" against "abd" logs one entry
                                // holding both values.
                                if (oldvalue.ToString().TrimEnd() != newvalue.ToString().TrimEnd())
                                {
                                    log.Project_NO = existingProject.Project_NO;
                                    log.Modify_Element = info.Name;
                                    log.Modify_BY = user.ID;
                                    log.Modify_Date = DateTime.Now;
                                    log.Original_Data = oldvalue.ToString();
                                    log.New_Data = newvalue.ToString();
                                    logList.Add(log);
                                }
                            }
                        }
                        // The log entries travel in the same postData as the project, so they are
                        // saved by the same SaveData call.
                        postData.Add("Proc_Project_Change_Log", logList);
                    }
                    result = ProcProjectRegistryService.SaveData(SaveDataOperation.Edit, postData, projectRegistry.FORMID.ToString());
                }
                // On failure the order is left without a project link and message becomes Failed.
                if (result != "ok")
                {
                    message = Enum_Message.Failed;
                    return;
                }
                //保存成功后，需要将项目id存入到订单中。
                SaveProjectIDToOrder(projectRegistry.FORMID.ToString(), order_formid);
            }

        }

        #endregion

        #region 将项目ID存入订单

        private void SaveProjectIDToOrder(string p_formid, string o_formid)
        {
                            // Both subqueries read the same registry row by FORMID, setting the
                            // order's project_id from project_no and its project_name from
                            // project_name_cn.
                            string sql = String.Format("update proc_order set \r\n                                                        project_id=(select project_no from proc_project_registry where formid='{0}') ,\r\n                                                        project_name=(select project_name_cn from proc_project_registry where formid='{0}') \r\n                                                        where formid='{1}'",p_formid,o_formid);
            DbHelperSQL.ExecuteNonQuery(sql);
        }

        #endregion

        #region 更新KA项目的状态

        private void UpdateKAProjectStatus(string o_formid,string status)
        {
            // Only projects still at status "0002" change. The project is found through the
            // order's project_id, and both inserted values have their single quotes doubled.
            string sql = string.Format("update proc_project_registry set project_status='{0}' where project_status='0002' and \r\n                                                        project_no=(select project_id from proc_order where formid='{1}')", (status + "").Replace("'", "''"), (o_formid + "").Replace("'", "''"));
            DbHelperSQL.ExecuteNonQuery(sql);
        }

        #endregion
    }
}
