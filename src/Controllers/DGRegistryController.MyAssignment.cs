/*
 * Handles a POST that lists project registration tasks visible to the current user, with optional
 * filters, paging and sorting. Paging and sort settings come from PageParam and filter values from
 * ItemParam. A base query is chosen by the user's role, and each non-empty filter appends a
 * parameterized condition. A sort column is used only if reflection finds it on a model type. The
 * query runs through a paging call, and the rows are returned as JSON together with the page info.
 */
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

using System.Text;
using System.Transactions;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 项目登记流程
    /// </summary>
    /// <remarks>
    /// 项目登记流程
    /// </remarks>
    public partial class DGRegistryController : BaseApiController
    {
        #region 项目登记 列表

        /// <summary>
        /// 项目登记 列表
        /// </summary>      
        [HttpPost]
        public string Post_SearchMyAssignment(dynamic obj)
        {
            // PageParam is turned back into text and parsed into the paging model; its sortItem
            // and sortType drive the order clause, and the object is returned with the rows.
            EMSPR.Model.PageInfo pageInfo = JsonConvert.DeserializeObject<EMSPR.Model.PageInfo>(obj.PageParam.ToString()); //页面查询参数
            StringBuilder str_where = new StringBuilder();
            string str_order = "";
            //查询条件
            string Project_Name = obj.ItemParam.Project_Name;
            string Project_NO = obj.ItemParam.Project_NO;
            string Province_Code = obj.ItemParam.Province_Code; //省份代码
            string City_Code = obj.ItemParam.City_Code; //城市代码  
            string Main_Office_ID = obj.ItemParam.Main_Office_ID;
            string OI_Date_Start = obj.ItemParam.OI_Date_Start; //开始日期 意向书开始日期 
            string OI_Date_End = obj.ItemParam.OI_Date_End; //结束日期 意向书结束日期
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start; //报审开始日期 登记日期开始
            string Submit_Date_End = obj.ItemParam.Submit_Date_End; //报审结束日期 登记日期结束   
            string Applicant_Name = obj.ItemParam.Applicant_Name; //登记人姓名
            EMSPR.Model.V_User_Info varUserInfo = currentUserInfo.GetUserInfo();
            //得到管理员
            List<EMSPR.Model.Auth_Role> listRoleAdmin = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // Default scope for ordinary users: rows assigned to their workflow account, plus rows
            // they created that still have status 0.
            string str_sql = @" select * from [V_DGProjectTask]  where (ASSIGNEDTOUSER=@ASSIGNEDTOUSER  or (Created_By=@Created_By and status=0 )) ";
            List<System.Data.SqlClient.SqlParameter> listSqlParmeter = new List<System.Data.SqlClient.SqlParameter>(); //查询参数
            // A user with any role marked "admin" (compared in lower case), or with a negative ID,
            // sees every row with status 0 or 1; the two user parameters are then not added, since
            // that query no longer references them.
            if (listRoleAdmin.Count > 0 || varUserInfo.ID < 0)
            {
                str_sql = @" select * from V_DGProjectTask  where 1=1 and status in (0,1) ";
            }
            else
            {
                // Assigned-user values carry a "ULTIMUS/" prefix, so login "u1" is matched as
                // "ULTIMUS/u1".
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + varUserInfo.Login_ID));
                // A null login is sent as DBNull, because a parameter whose Value is null is
                // treated by ADO.NET as not supplied.
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Created_By", (object)varUserInfo.Login_ID ?? DBNull.Value));
            }
            // Each filter applies only when its input is non-empty, and each clause begins with
            // "and" so it chains after the base where clause.
            if (!string.IsNullOrEmpty(Project_NO))
            {
                str_where.Append(" and Project_NO like @Project_NO ");
                // The value is wrapped in wildcards for a contains match: "12" becomes "%12%".
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Project_NO", "%" + Project_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                str_where.Append(" and Project_Name_CN like @Project_Name ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Province_Code))
            {
                // One parameter is tested against both province columns, so a row matches on
                // either.
                str_where.Append(" and (Province_Code = @Province_Code or Province_Code_EPC = @Province_Code ) ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Province_Code", Province_Code));
            }
            if (!string.IsNullOrEmpty(City_Code))
            {
                str_where.Append(" and (City_Code = @City_Code or City_Code_EPC = @City_Code) ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@City_Code", City_Code));
            }
            if (!string.IsNullOrEmpty(Main_Office_ID))
            {
                str_where.Append(" and Main_Office_ID = @Main_Office_ID ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Main_Office_ID", Main_Office_ID));
            }
            if (!string.IsNullOrEmpty(OI_Date_Start))
            {
                // Date bounds are inclusive and sent as strings, leaving the conversion to SQL
                // Server.
                str_where.Append(" and OI_Date >= @OI_Date_Start ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@OI_Date_Start", OI_Date_Start));//开始日期
            }
            if (!string.IsNullOrEmpty(OI_Date_End))
            {
                str_where.Append(" and OI_Date <= @OI_Date_End ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@OI_Date_End", OI_Date_End));//结束日期
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                str_where.Append(" and Created_Date >= @Submit_Date_Start ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_Start", Submit_Date_Start));//登记开始日期
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                str_where.Append(" and Created_Date <= @Submit_Date_End ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_End", Submit_Date_End));//登记结束日期
            }
            if (!string.IsNullOrEmpty(Applicant_Name))
            {
                // Applicant name must match exactly, unlike the wildcard matches on project number
                // and name.
                str_where.Append(" and Applicant_Name = @Applicant_Name ");
                listSqlParmeter.Add(new System.Data.SqlClient.SqlParameter("@Applicant_Name", Applicant_Name));
            }
            if (string.IsNullOrEmpty(pageInfo.sortItem))
            {
                // With no sort item, rows are ordered by Created_Date ascending, then
                // Modified_Date descending.
                str_order = " order by Created_Date,Modified_Date desc ";
            }
            else
            {
                EMSPR.Model.Proc_DG_Project_Registry var_Proc_DG_Project = new EMSPR.Model.Proc_DG_Project_Registry();
                // The sort item is accepted only if it names a public instance property of this
                // model, ignoring case; otherwise str_order stays empty.
                if (var_Proc_DG_Project.GetType().GetProperty(pageInfo.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance) != null)
                {
                    // Any sortType other than "asc", in any case, gives a descending sort.
                    if (pageInfo.sortType.ToLower() == "asc")
                    {
                        str_order = " order by " + pageInfo.sortItem + " ";
                    }
                    else
                    {
                        str_order = " order by " + pageInfo.sortItem + " desc ";
                    }
                }
            }
            // Base query and filters are concatenated, while the order clause, page info and
            // parameters are passed separately to the paging call.
            System.Data.DataTable var_datatable = pc.ExecuteSkipDataTable(str_sql + str_where, str_order, pageInfo, "", listSqlParmeter.ToArray());
            // The rows and the same pageInfo are combined into datenew, which is what the response
            // carries.
            datenew = new EMSPR.Model.h<System.Data.DataTable, EMSPR.Model.PageInfo>(var_datatable, pageInfo);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
