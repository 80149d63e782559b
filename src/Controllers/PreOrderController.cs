/*
 * Serves the pre-order web API: paged task and search lists, saving as draft, submitting,
 * approving or rejecting, deleting, reading one order, and importing and exporting line items
 * through Excel. A pre-order is a header row plus line rows that share one FORMID. Each write path
 * hands both to PreOrderService.SaveData together in one dictionary keyed by table name. Saving
 * puts the order in draft status. Submitting stamps the approver login from the Pre_Order_Approver
 * system parameter and moves the order to in-process, and that approver or an admin then approves
 * or rejects it. Each action sets the inherited message and datenew members and returns
 * APIResult.ResponseJson built from them, so a method's reply is whatever those hold at its
 * return.
 */
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using Spire.Xls;
using SPR.WebAPI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Across these actions, admin means a role whose Role_Mark equals admin in any letter case, or
    /// a user ID below zero. Admins skip the per-user row filters and the creator or approver
    /// checks.
    /// </summary>
    public class PreOrderController : BaseApiController
    {
        #region 依赖注入
        /// <summary>
        /// Handles pre-order header rows, which are looked up, edited and deleted by FORMID. It is
        /// filled from outside through its public setter.
        /// </summary>
        public IProc_Pre_OrderService PreOrderService { get; set; }
        /// <summary>
        /// Handles line rows; every lookup and delete here matches on the FORMID of the header the
        /// lines belong to.
        /// </summary>
        public IProc_Pre_Order_DTService PreOrderDtService { get; set; }
        #endregion

        #region Pre-Order我的任务
        /// <summary>
        /// Returns one page of the caller's pending work: orders they must approve while at status
        /// 2, plus their own orders still at status 1.
        /// </summary>
        [HttpPost]
        public string Post_SearchMyAssignment(dynamic obj)
        {
            // PageParam carries paging and sorting, and ItemParam carries the optional text
            // filters. Each filter is read as a string and skipped when it is null or empty.
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder strSql = new StringBuilder();

            // Holds only the ORDER BY text, which is passed apart from the query; it stays empty
            // when the sort item matches no property.
            string strWhere = "";

            string Offer_No = obj.ItemParam.Offer_No;
            string Pre_Order_NO = obj.ItemParam.Pre_Order_NO;
            string Project_Name = obj.ItemParam.Project_Name;
            string Sales_Name = obj.ItemParam.Sales_Name;

            var user = currentUserInfo.GetUserInfo();
            // The admin test uses ToLower, so Admin and ADMIN both count.
            var roleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            // Non-admin query: task rows where the user is the approver at status 2 or the creator
            // at status 1, with the applicant's region joined from the user profile,
            // main-office-region and REGION dictionary tables.
            StringBuilder strSqlBuilder = new StringBuilder();
            strSqlBuilder.AppendLine("select  v_task.*, t.[Region_ID], t.[Name] [Region_Name]");
            strSqlBuilder.AppendLine("from    V_Pre_Order_Task v_task");
            strSqlBuilder.AppendLine("        left join dbo.Proc_Offer t_Offer on v_task.Offer_Form_Id = t_Offer.FORMID");
            // Left joins keep task rows whose applicant has no profile or region; Region_ID and
            // Region_Name then come back null.
            strSqlBuilder.AppendLine("        left join (select   distinct a.Login_ID, b.Region_ID, c.[Name]");
            strSqlBuilder.AppendLine("                   from [Auth_Internal_User_Profile] a");
            strSqlBuilder.AppendLine("                        left join Base_Main_Office_Region b on a.Main_Office_ID = b.Main_Office_ID");
            strSqlBuilder.AppendLine("                        left join [Base_Dictionary] c on b.[Region_ID] = c.[Code]");
            strSqlBuilder.AppendLine("                                                         and   c.[Type] = 'REGION') t on t_Offer.Applicant = t.Login_ID");
            // @Approver is matched against the login ID and @Created_By against the numeric user
            // ID, as the parameters are bound below.
            strSqlBuilder.AppendLine("where   ((v_task.Approver_Login_ID = @Approver");
            strSqlBuilder.AppendLine("          and   v_task.Status = 2)");
            strSqlBuilder.AppendLine("         or (v_task.Created_By = @Created_By");
            strSqlBuilder.AppendLine("             and v_task.Status = 1))");
            strSqlBuilder.AppendLine("");
            strSqlBuilder.AppendLine("");
            // Collects the parameters. The admin branch adds no @Approver or @Created_By, because
            // its text does not use them.
            List<SqlParameter> listSql = new List<SqlParameter>();

            // Admins rebuild the same select without the user filter. 'where 1=1' lets every
            // filter below start with ' and ' whichever branch ran.
            if (roleList.Count > 0 || user.ID < 0) //Admin可以查看所有数据
            {
                strSqlBuilder.Clear();

                strSqlBuilder.AppendLine("select  v_task.*, t.[Region_ID], t.[Name] [Region_Name]");
                strSqlBuilder.AppendLine("from    V_Pre_Order_Task v_task");
                strSqlBuilder.AppendLine("        left join dbo.Proc_Offer t_Offer on v_task.Offer_Form_Id = t_Offer.FORMID");
                strSqlBuilder.AppendLine("        left join (select   distinct a.Login_ID, b.Region_ID, c.[Name]");
                strSqlBuilder.AppendLine("                   from [Auth_Internal_User_Profile] a");
                strSqlBuilder.AppendLine("                        left join Base_Main_Office_Region b on a.Main_Office_ID = b.Main_Office_ID");
                strSqlBuilder.AppendLine("                        left join [Base_Dictionary] c on b.[Region_ID] = c.[Code]");
                strSqlBuilder.AppendLine("                                                         and   c.[Type] = 'REGION') t on t_Offer.Applicant = t.Login_ID");
                strSqlBuilder.AppendLine(" where 1=1 ");
            }
            else
            {
                listSql.Add(new SqlParameter("@Approver", user.Login_ID));
                listSql.Add(new SqlParameter("@Created_By", user.ID));
            }
            // Each text filter is a contains match, so 'ab' is bound as '%ab%' and any Offer_NO
            // holding ab matches.
            if (!string.IsNullOrEmpty(Offer_No))
            {
                strSql.Append(" and v_task.Offer_NO like @Offer_NO ");
                listSql.Add(new SqlParameter("@Offer_NO", "%" + Offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(Pre_Order_NO))
            {
                strSql.Append(" and v_task.Pre_Order_NO like @Pre_Order_NO ");
                listSql.Add(new SqlParameter("@Pre_Order_NO", "%" + Pre_Order_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                strSql.Append(" and v_task.Offer_Name like @Project_Name ");
                listSql.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                strSql.Append(" and v_task.Sales_Name like @Sales_Name ");
                listSql.Add(new SqlParameter("@Sales_Name", "%" + Sales_Name + "%"));
            }

            // With no sort item the default sort is highest id first.
            if (string.IsNullOrEmpty(pageinfo.sortItem))
            {
                strWhere = " order by id desc ";
            }
            else
            {
                // The sort column is joined into the SQL text, so it is used only when
                // Proc_Pre_Order has a public instance property of that name, in any case. For
                // example, sortItem 'offer_no' with sortType 'ASC' gives ' order by offer_no '.
                // Any other sortType sorts descending, and an unmatched name leaves no ORDER BY at
                // all.
                Proc_Pre_Order t = new Proc_Pre_Order();
                if (t.GetType().GetProperty(pageinfo.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    if (pageinfo.sortType.ToLower() == "asc")
                    {
                        strWhere = " order by " + pageinfo.sortItem + " ";
                    }
                    else
                    {
                        strWhere = " order by " + pageinfo.sortItem + " desc ";
                    }
                }
            }
            // The filters collected in strSql follow the base query text, while the order clause
            // and the page settings go as separate arguments.
            var t_table = pc.ExecuteSkipDataTable(strSqlBuilder.ToString() + strSql, strWhere, pageinfo, "", listSql.ToArray());
            // The client gets the page of rows back together with the pageinfo object that was
            // passed to the query.
            datenew = new { data = t_table, pageinfo = pageinfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 查询
        /// <summary>
        /// Broader search list: rows the user approves or created, in any status, with a readable
        /// OrderStatus label, plus filters for status and an approval date range.
        /// </summary>
        [HttpPost]
        public string Post_SearchView(dynamic obj)
        {
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder strSql = new StringBuilder();
            StringBuilder strWhereBuilder = new StringBuilder();
            var user = currentUserInfo.GetUserInfo();
            var roleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string Offer_No = obj.ItemParam.Offer_No;
            string Pre_Order_NO = obj.ItemParam.Pre_Order_NO;
            string Project_Name = obj.ItemParam.Project_Name;
            string Sales_Name = obj.ItemParam.Sales_Name;
            string Approve_On_start = obj.ItemParam.Approve_On_start;
            string Approve_On_end = obj.ItemParam.Approve_On_end;
            string Status = obj.ItemParam.Status;


            //以下逻辑用来做权限控制
            List<Base_View_Management> listViewAuth = pc.ExecuteList<Base_View_Management>(string.Format(" select * from Base_View_Management  where SPR_Type='0002' and user_id= '{0}' ", user.ID));
            if (listViewAuth.Count > 0)
            {
                List<string> listRegionAuth = listViewAuth.Select(m => m.Region).ToList();
                List<string> listMainOfficeAuth = listViewAuth.Select(m => m.Main_Office).ToList();
                List<string> listBranchAuth = listViewAuth.Select(m => m.Branch).ToList();
            }




            string strSqlWhere = "";
            StringBuilder strSqlBuilder = new StringBuilder();
            // The CASE turns status codes 1 to 4 into bilingual labels; any other code gives a
            // null OrderStatus.
            strSqlBuilder.AppendLine("select case when v_task.Status = 1 then N'Draft(草稿)'");
            strSqlBuilder.AppendLine("                     when v_task.Status = 2 then N'Processing(审批中)'");
            strSqlBuilder.AppendLine("                     when v_task.Status = 3 then N'Approved(审批通过)'");
            strSqlBuilder.AppendLine("                     when v_task.Status = 4 then N'Rejected(审批拒绝）'");
            strSqlBuilder.AppendLine("                end OrderStatus, v_task.*,t.Name Region_Name");
            strSqlBuilder.AppendLine("from    V_Pre_Order_Task v_task");
            strSqlBuilder.AppendLine("        left join dbo.Proc_Offer t_Offer on v_task.Offer_Form_Id = t_Offer.FORMID");
            strSqlBuilder.AppendLine("        left join (select   distinct a.Login_ID, b.Region_ID, c.[Name]");
            strSqlBuilder.AppendLine("                   from [Auth_Internal_User_Profile] a");
            strSqlBuilder.AppendLine("                        left join Base_Main_Office_Region b on a.Main_Office_ID = b.Main_Office_ID");
            strSqlBuilder.AppendLine("                        left join [Base_Dictionary] c on b.[Region_ID] = c.[Code]");
            strSqlBuilder.AppendLine("                                                         and   c.[Type] = 'REGION') t on Applicant = t.Login_ID");
            // Unlike the task list, this filter ignores status, so the user's drafts, pending,
            // approved and rejected orders all appear.
            strSqlBuilder.AppendLine("where   ((Approver_Login_ID = @Approver)");
            strSqlBuilder.AppendLine("         or (v_task.Created_By = @Created_By))");
            // strSqlWhere keeps the non-admin text unless the admin branch below replaces it.
            strSqlWhere = strSqlBuilder.ToString();

            List<SqlParameter> listSql = new List<SqlParameter>();

            // The admin text repeats the select and joins and ends in 'where 1=1', so the ' and '
            // filters from strWhereBuilder attach to either version unchanged.
            if (roleList.Count > 0 || user.ID < 0) //Admin可以查看所有数据
            {
                strSqlBuilder.Clear();
                strSqlBuilder.AppendLine("select case when v_task.Status = 1 then N'Draft(草稿)'");
                strSqlBuilder.AppendLine("                     when v_task.Status = 2 then N'Processing(审批中)'");
                strSqlBuilder.AppendLine("                     when v_task.Status = 3 then N'Approved(审批通过)'");
                strSqlBuilder.AppendLine("                     when v_task.Status = 4 then N'Rejected(审批拒绝）'");
                strSqlBuilder.AppendLine("                end OrderStatus, v_task.*,t.Name Region_Name");
                strSqlBuilder.AppendLine("from    V_Pre_Order_Task v_task");
                strSqlBuilder.AppendLine("        left join dbo.Proc_Offer t_Offer on v_task.Offer_Form_Id = t_Offer.FORMID");
                strSqlBuilder.AppendLine("        left join (select   distinct a.Login_ID, b.Region_ID, c.[Name]");
                strSqlBuilder.AppendLine("                   from [Auth_Internal_User_Profile] a");
                strSqlBuilder.AppendLine("                        left join Base_Main_Office_Region b on a.Main_Office_ID = b.Main_Office_ID");
                strSqlBuilder.AppendLine("                        left join [Base_Dictionary] c on b.[Region_ID] = c.[Code]");
                strSqlBuilder.AppendLine("                                                         and   c.[Type] = 'REGION') t on Applicant = t.Login_ID");
                strSqlBuilder.AppendLine(" where 1=1 ");
                strSqlWhere = strSqlBuilder.ToString();
            }
            else
            {
                listSql.Add(new SqlParameter("@Approver", user.Login_ID));
                listSql.Add(new SqlParameter("@Created_By", user.ID));
            }
            if (!string.IsNullOrEmpty(Offer_No))
            {
                strWhereBuilder.Append(" and v_task.Offer_NO like @Offer_NO ");
                listSql.Add(new SqlParameter("@Offer_NO", "%" + Offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(Pre_Order_NO))
            {
                strWhereBuilder.Append(" and v_task.Pre_Order_NO like @Pre_Order_NO ");
                listSql.Add(new SqlParameter("@Pre_Order_NO", "%" + Pre_Order_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                strWhereBuilder.Append(" and v_task.Offer_Name like @Project_Name ");
                listSql.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                strWhereBuilder.Append(" and v_task.Sales_Name like @Sales_Name ");
                listSql.Add(new SqlParameter("@Sales_Name", "%" + Sales_Name + "%"));
            }
            // Status is bound as the exact string the client sent and compared for equality, not
            // with a contains match like the text filters.
            if (!string.IsNullOrEmpty(Status))
            {
                strWhereBuilder.Append(" and v_task.Status = @Status ");
                listSql.Add(new SqlParameter("@Status", Status));
            }
            // Both date bounds are inclusive and each may be given alone; a start date alone
            // returns every row approved on or after it.
            if (!string.IsNullOrEmpty(Approve_On_start))
            {
                strWhereBuilder.Append(" and v_task.Approve_On >= @Approve_On_start ");
                listSql.Add(new SqlParameter("@Approve_On_start", Approve_On_start));
            }
            if (!string.IsNullOrEmpty(Approve_On_end))
            {
                strWhereBuilder.Append(" and v_task.Approve_On <= @Approve_On_end ");
                listSql.Add(new SqlParameter("@Approve_On_end", Approve_On_end));
            }

            // The sort rules match the task list: highest id first by default, and a sort item
            // only when it names a Proc_Pre_Order property.
            if (string.IsNullOrEmpty(pageinfo.sortItem))
            {
                strSql.Append(" order by id desc ");
            }
            else
            {
                Proc_Pre_Order t = new Proc_Pre_Order();
                if (t.GetType().GetProperty(pageinfo.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    if (pageinfo.sortType.ToLower() == "asc")
                    {
                        strSql.Append(" order by " + pageinfo.sortItem + " ");
                    }
                    else
                    {
                        strSql.Append(" order by " + pageinfo.sortItem + " desc ");
                    }
                }
            }
            // The filters are appended after the base text, and the order clause goes as its own
            // argument.
            var t_table = pc.ExecuteSkipDataTable(strSqlWhere + strWhereBuilder?.ToString(), strSql.ToString(), pageinfo, "", listSql.ToArray());
            datenew = new { data = t_table, pageinfo = pageinfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion



        #region 删除数据
        /// <summary>
        /// 删除数据
        /// </summary>
        [HttpPost]
        public string Post_Pre_Order_Delete(string formid)
        {
            // new Guid throws a FormatException for a string that is not a GUID, before any lookup
            // runs.
            Guid guid = new Guid(formid);
            var user = currentUserInfo.GetUserInfo();
            var order = PreOrderService.FindEntityByNoTracking(u => u.FORMID == guid);
            // The same admin rule as the lists: an admin role mark in any case, or a negative user
            // ID.
            bool isAdmin = currentUserInfo.GetAuthRoleOrg().Any(u => u.Role_Mark.ToLower() == "admin") || user.ID < 0;
            // Only the creator or an admin may delete an existing order. A FORMID with no header
            // row skips this check and goes on to the deletes, which then find no header.
            if (order != null && !isAdmin && order.Created_By != user.ID)
            {
                message = Enum_Message.DelFailed;
                datenew = new { count = 0 };
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // The header is deleted first, then the lines with the same FORMID. The lines go
            // whatever the header count was, and only a negative count is reported as a failure.
            var count = PreOrderService.Delete(u => u.FORMID == guid);
            PreOrderDtService.Delete(u => u.FORMID == guid);
            if (count < 0)
            {
                message = Enum_Message.DelFailed;
            }
            datenew = new { count = count };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 保存订单
        /// <summary>
        /// Saves a pre-order as a draft with its line rows. It inserts when the FORMID is not found
        /// and edits otherwise.
        /// </summary>
        [HttpPost]
        public string Post_SavePre_Order(dynamic obj)
        {
            EMSPR.Model.Proc_Pre_Order Pre_Order = JsonConvert.DeserializeObject<EMSPR.Model.Proc_Pre_Order>(obj.Pre_OrderInfo.ToString());

            List<EMSPR.Model.Proc_Pre_Order_DT> dtList = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_Pre_Order_DT>>(obj.dtInfo.ToString());

            // A delivery date earlier than the OI date is refused first. For example, OI on the
            // 10th with delivery on the 5th returns Est_DateUnavailable, while equal dates pass.
            if (Pre_Order.Est_Delivery_Date != null && Pre_Order.Est_OI_Date != null && Pre_Order.Est_Delivery_Date < Pre_Order.Est_OI_Date)
            {
                message = Enum_Message.Est_DateUnavailable;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // Both estimate dates are required; a missing one returns Create_Est_Date_Failed.
            if (Pre_Order.Est_Delivery_Date == null || Pre_Order.Est_OI_Date == null)
            {
                message = Enum_Message.Create_Est_Date_Failed;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            V_User_Info userInfo = currentUserInfo.GetUserInfo();
            //当前登录人的区域
            var region = pc.ExecuteScalar(string.Format(" select b.name  from [dbo].[Base_Main_Office_Region] a\r\n left join Base_Dictionary b on a.region_id=b.code and type='REGION'\r\n where a.main_office_id='{0}'", userInfo.Main_Office_ID));

            // Zero is the operation used when no stored row exists; the existing-row branch
            // switches it to Edit.
            SaveDataOperation operateType = 0;

            if (string.IsNullOrEmpty(Pre_Order.Offer_No))
            {
                message = Enum_Message.OfferNoEmpty;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            if (Pre_Order != null)
            {
                //添加新的更新时间和操作人ID
                Pre_Order.Update_On = DateTime.Now;
                Pre_Order.Update_By = userInfo.ID;
                // Saving always sets the status to draft, including for an order that was already
                // submitted.
                Pre_Order.Status = (int)SPR.WebAPI.Models.EnumPOStatus.Draft;
                #region 添加数据

                // Whether the order is new is decided only by the FORMID the client sent.
                if (PreOrderService.FindEntityByNoTracking(u => u.FORMID == Pre_Order.FORMID) == null)
                {
                    //添加新的创建时间和操作人ID
                    Pre_Order.Created_On = DateTime.Now;
                    Pre_Order.Created_By = userInfo.ID;

                    dtList.ForEach(u =>
                    {
                        u.Created_On = DateTime.Now;
                        u.Created_By = userInfo.ID;
                    });

                    //---->流水号

                    var year = DateTime.Now > Convert.ToDateTime(DateTime.Now.Year + "-9-30") ? DateTime.Now.Year + 1 : DateTime.Now.Year;

                    // Only new orders get a Pre_Order_NO, and edits keep whatever number the
                    // client sent. The year part is a fiscal year. Any moment after midnight at
                    // the start of 30 September counts toward the next year, so a save in October
                    // uses the following year.
                    Pre_Order.Pre_Order_NO = snl.Getnumcode("Pre_Order", "Pre-Order-", year.ToString(), "", 4);
                }
                else
                {
                    // A null Created_On or the zero DateTime means the client sent no creation
                    // time. It is replaced so that the saved row keeps a real value.
                    if (Pre_Order.Created_On == null || Pre_Order.Created_On == Convert.ToDateTime("0001-01-01 00:00:00.000"))
                    {
                        Pre_Order.Created_On = DateTime.Now;
                    }
                    operateType = SaveDataOperation.Edit;

                }
                #endregion
                // Every line is bound to the header's FORMID and stamped as updated by the current
                // user, for new and edited orders alike.
                dtList.ForEach(u =>
                {
                    u.FORMID = Pre_Order.FORMID;
                    u.Update_On = DateTime.Now;
                    u.Update_By = userInfo.ID;
                });


                // SaveData receives both tables together, keyed by table name, plus the FORMID as
                // text. A result of 'ok' is the only one treated as success.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Proc_Pre_Order", Pre_Order);
                dic.Add("Proc_Pre_Order_DT", dtList);

                string result = PreOrderService.SaveData(operateType, dic, Pre_Order.FORMID.ToString());
                message = result == "ok" ? Enum_Message.Save_Success : Enum_Message.Save_Failed;
            }
            else
            {
                message = Enum_Message.NoFormEntity;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion


        #region 提交操作
        /// <summary>
        /// Follows the same save path as Post_SavePre_Order, but also sets the approver and moves
        /// the order to in-process.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 提交操作
        /// </summary>
        public string Post_SubmitPre_Order(dynamic obj)
        {

            EMSPR.Model.Proc_Pre_Order Pre_Order = JsonConvert.DeserializeObject<EMSPR.Model.Proc_Pre_Order>(obj.Pre_OrderInfo.ToString());

            List<EMSPR.Model.Proc_Pre_Order_DT> dtList = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_Pre_Order_DT>>(obj.dtInfo.ToString());

            string org1 = obj.Pre_OrderInfo.org1;
            string org2 = obj.Pre_OrderInfo.org2;
            V_User_Info userInfo = currentUserInfo.GetUserInfo();

            // The approver is one login for all orders, read from the Pre_Order_Approver system
            // parameter. If it is empty, nothing is saved and no other check runs.
            string appover = new EMSPR.Common.SPRClass().GetSysParameterValue("Pre_Order_Approver");
            if (string.IsNullOrEmpty(appover))
            {
                message = Enum_Message.No_Pre_Order_Approver;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // The date and Offer_No checks repeat those of the save action, in the same order and
            // with the same messages.
            if (Pre_Order.Est_Delivery_Date != null && Pre_Order.Est_OI_Date != null && Pre_Order.Est_Delivery_Date < Pre_Order.Est_OI_Date)
            {
                message = Enum_Message.Est_DateUnavailable;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            if (Pre_Order.Est_Delivery_Date == null || Pre_Order.Est_OI_Date == null)
            {
                message = Enum_Message.Create_Est_Date_Failed;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            if (string.IsNullOrEmpty(Pre_Order.Offer_No))
            {
                message = Enum_Message.OfferNoEmpty;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            SaveDataOperation operateType = 0;


            if (Pre_Order != null)
            {
                //添加新的更新时间和操作人ID
                Pre_Order.Update_On = DateTime.Now;
                Pre_Order.Update_By = userInfo.ID;
                // The approval action and the task list later match this login against the current
                // user.
                Pre_Order.Approver_Login_ID = appover;
                Pre_Order.Status = (int)SPR.WebAPI.Models.EnumPOStatus.InProcess;

                #region 添加数据

                // New orders are stamped with creation data and numbered here too, so an order
                // submitted without a prior save still gets a Pre_Order_NO.
                if (PreOrderService.FindEntityByNoTracking(u => u.FORMID == Pre_Order.FORMID) == null)
                {
                    //添加新的创建时间和操作人ID
                    Pre_Order.Created_On = DateTime.Now;
                    Pre_Order.Created_By = userInfo.ID;

                    dtList.ForEach(u =>
                    {
                        u.Created_On = DateTime.Now;
                        u.Created_By = userInfo.ID;
                    });

                    //---->流水号

                    var year = DateTime.Now > Convert.ToDateTime(DateTime.Now.Year + "-9-30") ? DateTime.Now.Year + 1 : DateTime.Now.Year;

                    // Uses the same fiscal-year rule as the save action: times after the start of
                    // 30 September count toward the next year.
                    Pre_Order.Pre_Order_NO = snl.Getnumcode("Pre_Order", "Pre-Order-", year.ToString(), "", 4);

                }
                else
                {
                    if (Pre_Order.Created_On == null || Pre_Order.Created_On == Convert.ToDateTime("0001-01-01 00:00:00.000"))
                    {
                        Pre_Order.Created_On = DateTime.Now;
                    }
                    // A resubmitted order is edited in place, so a rejected order can go back to
                    // in-process under the same FORMID.
                    operateType = SaveDataOperation.Edit;

                }
                #endregion

                // The lines are rebound to the header FORMID and stamped as updated before they
                // are saved with the header.
                dtList.ForEach(u =>
                {
                    u.FORMID = Pre_Order.FORMID;
                    u.Update_On = DateTime.Now;
                    u.Update_By = userInfo.ID;
                });

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Proc_Pre_Order", Pre_Order);
                dic.Add("Proc_Pre_Order_DT", dtList);

                string result = PreOrderService.SaveData(operateType, dic, Pre_Order.FORMID.ToString());
                if (result == "ok")
                {
                    message = Enum_Message.Submit_Success;
                }
                else
                {
                    message = Enum_Message.Submit_Failed;
                }
            }

            else
            {
                message = Enum_Message.NoFormEntity;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion


        #region 审批操作
        /// <summary>
        /// 审批操作
        /// </summary>
        [HttpPost]
        public string Post_ApprovalPre_Order(dynamic obj)
        {
            // Records the approver's decision on an order and, when the save succeeds, queues an
            // email notice to the order's creator.
            EMSPR.Model.Proc_Pre_Order Pre_Order = JsonConvert.DeserializeObject<EMSPR.Model.Proc_Pre_Order>(obj.Pre_OrderInfo.ToString());
            List<EMSPR.Model.Proc_Pre_Order_DT> UploadDataitem = JsonConvert.DeserializeObject<List<EMSPR.Model.Proc_Pre_Order_DT>>(obj.dtInfo.ToString());
            // Task fields such as ActionType and Comments are read from the same Pre_OrderInfo
            // JSON as the order itself.
            EMSPR.Model.TaskEntity taskinfo = JsonConvert.DeserializeObject<EMSPR.Model.TaskEntity>(obj.Pre_OrderInfo.ToString());

            if (Pre_Order != null)
            {
                var user = currentUserInfo.GetUserInfo();
                var current = PreOrderService.FindEntityByNoTracking(u => u.FORMID == Pre_Order.FORMID);
                bool isAdmin = currentUserInfo.GetAuthRoleOrg().Any(u => u.Role_Mark.ToLower() == "admin") || user.ID < 0;
                // Only the stored approver, with the login compared without regard to case, or an
                // admin may decide. An unknown FORMID is refused in the same way, with
                // Approval_FAIL.
                if (current == null || (!isAdmin && !string.Equals(current.Approver_Login_ID, user.Login_ID, StringComparison.OrdinalIgnoreCase)))
                {
                    message = Enum_Message.Approval_FAIL;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // The lines are rebound to the header FORMID and saved as sent, with any approval
                // quantities they carry.
                UploadDataitem.ForEach(u =>
                {
                    u.FORMID = Pre_Order.FORMID;
                });
                // ActionType '2' means reject; any other value, including null or empty, approves.
                if (taskinfo.ActionType == "2")
                {
                    Pre_Order.Status = (int)SPR.WebAPI.Models.EnumPOStatus.Rejected;
                }
                else
                {
                    Pre_Order.Status = (int)SPR.WebAPI.Models.EnumPOStatus.Approved;
                }
                // Approve_On is stamped on both outcomes, so the approval date filter in the
                // search list also finds rejected orders.
                Pre_Order.Approve_On = DateTime.Now;
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Proc_Pre_Order", Pre_Order);
                dic.Add("Proc_Pre_Order_DT", UploadDataitem);

                // The posted header and lines overwrite the stored ones, since the edit uses the
                // client's copy, which now carries the decided status.
                string result = PreOrderService.SaveData(SaveDataOperation.Edit, dic, Pre_Order.FORMID.ToString());

                if (result == "ok")
                {
                    var processName = "Pre_Order";
                    var incident = "0";
                    var tableName = "Proc_Pre_Order";
                    // The recipient is the login of the user whose ID is in the posted Created_By.
                    // A null result formats as empty text in RemindUserCode.
                    var requestUserCode = pc.ExecuteScalar(" select login_id from auth_user where id='" + Pre_Order.Created_By.ToString() + "' ");
                    var formid = Pre_Order.FORMID.ToString();
                    // message1 fills the Message column as Unicode text. The subject and body have
                    // their single quotes doubled so that offer numbers or comments holding quotes
                    // keep the insert valid. The row is queued with IsSend '0'.
                    var message1 = "审批结果";
                    string mail_subject = "";
                    string mail_body = "";
                    if (taskinfo.ActionType == "2")
                    {
                        message = Enum_Message.Approval_SuccessReject;

                        // The rejection mail quotes the approver's comment; the approval mail
                        // below quotes the Pre_Order_NO instead.
                        mail_subject = "Dear Sir,Pre-Order[" + Pre_Order.Offer_No + "] has been rejected";
                        mail_body = "Dear Sir,Pre-Order[" + Pre_Order.Offer_No + "] has been rejected. Reject comment is [" + taskinfo.Comments + "].";
                    }
                    else
                    {
                        mail_subject = "Dear Sir,Pre-Order[" + Pre_Order.Offer_No + "] has been approved";
                        mail_body = "Dear Sir,Pre-Order[" + Pre_Order.Offer_No + "] has been approved successfully. Pre-Order NO is [" + Pre_Order.Pre_Order_NO + "].";
                        message = Enum_Message.Approval_PASS;
                    }

                    //创建人邮件提示
                    pc.ExecuteNonQuery(string.Format(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body) values('{0}','{1}','{2}','{3}','0',N'{5}','{4}','{6}','{7}') ", processName, incident, tableName, requestUserCode, formid, message1, mail_subject.Replace("'", "''"), mail_body.Replace("'", "''")));
                }
                else if (taskinfo.ActionType == "2")
                {
                    // Failed saves are reported apart for reject and approve attempts, and no
                    // notice is queued for either.
                    message = Enum_Message.Approval_FailReject;
                }
                else
                {
                    message = Enum_Message.Approval_FAIL;
                }
            }
            else
            {
                message = Enum_Message.NoFormEntity;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion


        #region 获取Pre_Order的Formid的信息
        /// <summary>
        /// Returns one order's header view row and its line view rows for the given FORMID.
        /// </summary>
        [HttpGet]
        public string Get_GetPre_OrderDetils(string formid)
        {
            //根据Pre_Order的Formid获取基本信息
            Guid formId = new Guid(formid);
            // The Guid parse throws on a malformed string before either query runs.
            var table_Base = pc.ExecuteDataTable(" select * from V_Pre_Order_BaseInfo a " +
                " where a.formid='" + formId + "' ");
            //根据Pre_Order的Formid获取Pre_Order具体信息
            var table_Dt = pc.ExecuteDataTable(" select * from V_Pre_Order_DT where formid='" + formId + "' ");

            // The client reads the two tables under the keys tabel_Base and tableDt, spelled
            // exactly as here.
            datenew = new { data = new { tabel_Base = table_Base, tableDt = table_Dt } };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion


        /// <summary>
        /// 上传Excel
        /// </summary>
        [HttpPost]
        public string Post_Upload_MLFB_Data_Sales()
        {
            // Checks the uploaded Excel lines against the material master and returns them for
            // display; nothing is written. The outer try covers reading the request files, and
            // each file has its own try, so a file that fails sets Failed and the loop goes on to
            // the next one.
            try
            {
                HttpFileCollection files = HttpContext.Current.Request.Files;

                // With no files in the request it returns FileEmpty at once.
                if (files.Count <= 0)
                {
                    message = Enum_Message.FileEmpty;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                foreach (string key in files.AllKeys)
                {
                    HttpPostedFile file = files[key];

                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        try
                        {
                            ExcelHelper ch = new ExcelHelper();
                            string strError = "";
                            DataTable dataTable = ch.GetExcelData(file, 0, ref strError);
                            // Later checks read the cells through these four column names.
                            ch.RenameTable(dataTable, "MLFB,Request_Qty,List_Price,Total_List_Price");

                            if (dataTable.Rows.Count > 0)
                            {
                                Hashtable hs = new Hashtable();

                                for (int i = 0; i < dataTable.Rows.Count; i++)
                                {
                                    // The first row that lacks MLFB or Request_Qty stops the whole
                                    // upload with PreOrder_RowNull.
                                    if (dataTable.Rows[i]["MLFB"].ToString() == "" || dataTable.Rows[i]["Request_Qty"].ToString() == "")
                                    {
                                        message = Enum_Message.PreOrder_RowNull;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }

                                    // Quotes are doubled, and '-', '+' and '=' are removed before
                                    // the lookup, so 'AB-12+3' is matched as 'AB123' against
                                    // Mlfb_Sort_Option.
                                    string mlfb = dataTable.Rows[i]["MLFB"].ToString().Replace("'", "''").Replace("-", "").Replace("+", "").Replace("=", "");
                                   
                                    DataTable dt = pc.ExecuteDataTable(" select * from Base_MLFB where Mlfb_Sort_Option='" + mlfb + "'");

                                    // An unknown material ends the upload with
                                    // Verify_Pricing_System_NoMLFB, and rows that passed earlier
                                    // are not returned.
                                    if (dt == null || dt.Rows.Count == 0)
                                    {
                                        message = Enum_Message.Verify_Pricing_System_NoMLFB;
                                        return APIResult.ResponseJson(true, message, status, datenew); 
                                    }
                                }
                            }

                            // With several files, each file that passes replaces datenew, so the
                            // reply carries the last file's table.
                            datenew = new { data = dataTable };
                        }
                        catch (Exception ex)
                        {
                            message = Enum_Message.Failed;
                            LogHelper.WriteLog("Post_Upload_MLFB_Data_Sales:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = Enum_Message.Failed;
                LogHelper.WriteLog("Post_Upload_MLFB_Data_Sales1:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }



        #region 导出预订单匹配表
        /// <summary>
        /// 导出预订单匹配表
        /// </summary>
        [HttpGet]
        public System.Net.Http.HttpResponseMessage Get_PreOrderDTExcelOutput(string Formid)
        {
            // Streams one order's lines as an .xlsx download; the Guid parse throws before any
            // query on a malformed id.
            Guid formid = new Guid(Formid);

            var data = PreOrderDtService.IQueryable(u => u.FORMID == formid);

            DataTable dt = new DataTable();
            // The lines are projected to seven columns, and the anonymous type's property names,
            // Chinese captions included, become the DataTable column names.
            dt = EnumerableToDataTable.ConvertToDataTable(data.Select(u => new { 物料型号 = u.MLFB, 申请数量 = u.Request_Qty, 批复数量 = u.Approval_Qty, Vendor编号 = u.Vendor_NO, 物料类型 = u.MLFB_Type, 库存数量 = u.Inventory_Amount, Re_OrderPoint = u.Re_Order_Point }).AsEnumerable());

            string fileName = "PreOrderDT_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper ch = new ExcelHelper();
            // ExportExport returns a file path. The stream opened on it is handed to the response
            // content, which holds it from here.
            System.IO.FileStream file = new System.IO.FileStream(ch.ExportExport(fileName, dt), System.IO.FileMode.Open);
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StreamContent(file);
            // The file is sent as a generic binary attachment under the generated .xlsx name, so
            // browsers download it rather than show it.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return response;
        }
        #endregion


        #region 批量导入ERP编号
        /// <summary>
        /// Imports approval results for one order's existing lines from Excel and writes them back
        /// in a single SQL batch through a scratch table.
        /// </summary>
        [HttpPost]
        public string Post_Upload_MLFB_Data_Approve(string Formid)
        {
            try
            {
                Guid FormId = new Guid(Formid);
                HttpFileCollection files = HttpContext.Current.Request.Files;

                if (files.Count <= 0)
                {
                    message = Enum_Message.FileEmpty;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                foreach (string key in files.AllKeys)
                {
                    HttpPostedFile file = files[key];

                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        try
                        {
                            ExcelHelper ch = new ExcelHelper();
                            string strError = "";
                            DataTable dataTable = ch.GetExcelData(file, 0, ref strError);
                            // All seven columns are read by these names and must be present and
                            // filled on every row.
                            ch.RenameTable(dataTable, "MLFB,Request_Qty,Approval_Qty,Vendor_NO,MLFB_Type,Inventory_Amount,Re_Order_Point");
                            StringBuilder strSql = new StringBuilder();

                            // The scratch table name is built from the current time down to
                            // milliseconds.
                            string tmpTable = "TMP_Pre_Order_" + DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            // The drop text runs last in the batch, after the update has read the
                            // rows.
                            string sqlRemoveTable = string.Format(" if object_id('" + tmpTable + "') is not null Begin drop table " + tmpTable + " End;");
                            // Every value column is NVARCHAR, so the rows are held as text until
                            // the update copies them.
                            strSql.Append(" CREATE  TABLE " + tmpTable + @"
                                (
                                    [ID] [int] IDENTITY(1,1) NOT NULL,
                                    FORMID NVARCHAR(100),
                                    MLFB  NVARCHAR(100),
                                    Request_Qty NVARCHAR(100),
                                    Approval_Qty NVARCHAR(100),
                                    Vendor_NO NVARCHAR(100),
                                    MLFB_Type NVARCHAR(100),
                                    Inventory_Amount NVARCHAR(100),
                                    Re_Order_Point NVARCHAR(100)
                                );");

                            if (dataTable.Rows.Count > 0)
                            {
                                Hashtable hs = new Hashtable();

                                for (int i = 0; i < dataTable.Rows.Count; i++)
                                {
                                    // Any empty column in any row ends the import with
                                    // PreOrder_RowNull. Nothing is written, because the batch runs
                                    // only after the loop ends.
                                    if (dataTable.Rows[i]["MLFB"].ToString() == "" || dataTable.Rows[i]["Request_Qty"].ToString() == "" || dataTable.Rows[i]["Approval_Qty"].ToString() == "" || dataTable.Rows[i]["Vendor_NO"].ToString() == "" || dataTable.Rows[i]["MLFB_Type"].ToString() == "" || dataTable.Rows[i]["Inventory_Amount"].ToString() == "" || dataTable.Rows[i]["Re_Order_Point"].ToString() == "")
                                    {
                                        message = Enum_Message.PreOrder_RowNull;
                                        return APIResult.ResponseJson(true, message, status, datenew);  
                                    }
                                    string mlfb = dataTable.Rows[i]["MLFB"].ToString().Replace("'", "''");
                                    string Request_Qty = dataTable.Rows[i]["Request_Qty"].ToString();
                                    string Approval_Qty = dataTable.Rows[i]["Approval_Qty"].ToString();
                                    string Vendor_NO = dataTable.Rows[i]["Vendor_NO"].ToString().Replace("'", "''");
                                    string MLFB_Type = dataTable.Rows[i]["MLFB_Type"].ToString().Replace("'", "''");
                                    string Inventory_Amount = dataTable.Rows[i]["Inventory_Amount"].ToString().Replace("'", "''");
                                    string Re_Order_Point = dataTable.Rows[i]["Re_Order_Point"].ToString().Replace("'", "''");
                                    // The material must already be a line of this order, so a new
                                    // MLFB cannot be added this way.
                                    DataTable dt = pc.ExecuteDataTable(" select * from Proc_Pre_Order_DT where formid='" + FormId + "' and mlfb='" + mlfb + "'");

                                    if (dt == null || dt.Rows.Count == 0)
                                    {
                                        message = Enum_Message.NoMLFB;
                                        return APIResult.ResponseJson(true, message, status, datenew);  
                                    }

                                    // The approval quantity must lie between 0 and the requested
                                    // quantity, inclusive. With a request of 10, an approval of 12
                                    // or -1 fails and 10 or 0 passes. Text that is not a number
                                    // throws, and the catch below reports it as Failed.
                                    if (Convert.ToDecimal(Approval_Qty) > Convert.ToDecimal(Request_Qty) || Convert.ToDecimal(Approval_Qty) < 0)
                                    {
                                        message = Enum_Message.No_Approval_Qty;
                                        return APIResult.ResponseJson(true, message, status, datenew);  
                                    }
                                    // Each passing row adds one insert to the batch text, with its
                                    // values written as Unicode string literals.
                                    strSql.Append(string.Format(" insert into " + tmpTable + @" (FORMID,MLFB, Request_Qty, Approval_Qty, Vendor_NO, MLFB_Type, Inventory_Amount, Re_Order_Point) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', N'{7}'); ", FormId, mlfb, Request_Qty, Approval_Qty, Vendor_NO, MLFB_Type, Inventory_Amount, Re_Order_Point));
                                }
                            }

                            // The update matches on FORMID and MLFB together, so only lines of
                            // this order whose material appears in the sheet change.
                            string updSql = string.Format(@" update b set Request_Qty=a.Request_Qty,Approval_Qty=a.Approval_Qty,
                                Vendor_NO=a.Vendor_NO,MLFB_Type=a.MLFB_Type,Inventory_Amount=a.Inventory_Amount,Re_Order_Point=a.Re_Order_Point
				                from {0} a
				                inner join Proc_Pre_Order_DT b on a.FORMID=b.FORMID and a.MLFB=b.MLFB;", tmpTable);

                            // Create, inserts, update and drop are sent as one batch. An empty
                            // sheet still creates and drops the table, with nothing updated.
                            if (pc.ExecuteNonQuery(strSql + updSql + sqlRemoveTable) < 0)
                            {
                                message = Enum_Message.Save_Failed;
                            }
                            else
                            {
                                message = Enum_Message.Save_Success;
                            }
                        }
                        catch (Exception ex)
                        {
                            message = Enum_Message.Failed;
                            LogHelper.WriteLog("Post_Upload_MLFB_Data_Approve:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = Enum_Message.Failed;
                LogHelper.WriteLog("Post_Upload_MLFB_Data_Approve1:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
