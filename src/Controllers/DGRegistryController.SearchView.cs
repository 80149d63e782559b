/*
 * Handles the advanced project-registry search by building a parameterized SQL query over
 * V_DGProject from the posted filter and paging values. The request carries two parts: ItemParam
 * holds the search fields, and PageParam holds the paging and sort settings. Non-admin users see
 * only rows they created or where their login appears in the approver or RBD lists. Each non-empty
 * filter adds one condition, and the sort column is checked against a known property list before
 * use. The resulting table and the page settings are returned together as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json;
using EMSPR.Model;
using EMSPR.Common;
using System.Data.SqlClient;
using System.Text;
using SPR.WebAPI.Models;


namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 工程登记 Controller
    /// </summary>
    public partial class DGRegistryController : BaseApiController
    {
        /// <summary>
        /// 高级查询
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchView(dynamic obj)
        {
            // PageParam is deserialized into PageInfo, which supplies sortItem and sortType below.
            // The same object is passed to the query call and echoed back in the response.
            PageInfo datenew = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            StringBuilder strWhere = new StringBuilder();
            StringBuilder strOrderBy = new StringBuilder();

            V_User_Info user = currentUserInfo.GetUserInfo();
            // Any role marked "admin" (case-insensitive) lifts the ownership restriction applied
            // by the default query.
            var roleAdmins = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string Project_Name = obj.ItemParam.Project_Name;
            string Project_NO = obj.ItemParam.Project_NO;
            string Province_Code = obj.ItemParam.Province_Code;
            string City_Code = obj.ItemParam.City_Code;
            string Main_Office_ID = obj.ItemParam.Main_Office_ID;
            string OI_Date_Start = obj.ItemParam.OI_Date_Start;
            string OI_Date_End = obj.ItemParam.OI_Date_End;
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Applicant_Name = obj.ItemParam.Applicant_Name;


            // Rows with status 0 are excluded for every user; this default query also limits rows
            // to the caller's own or assigned projects.
            string strSql = @" select * from  V_DGProject where (Created_By=@Created_By or ','+Office_Approver+',' like @OM or ','+RBD+',' like @RBD )  and status!= 0 ";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // For admins, or a user whose ID is negative, the query drops its three parameters, so
            // none are added for them.
            if (roleAdmins.Count > 0 || user.ID<0)
            {
                strSql = @" select  * from V_DGProject where 1=1 and status!= 0 ";
            }
            else
            {
                //传入PMC LOGIN ID
                parameters.Add(new SqlParameter("@Created_By", user.Login_ID));
                // Office_Approver and RBD are matched as comma-separated lists: for Login_ID "abc",
                // a value matches only when one of its entries is "abc".
                parameters.Add(new SqlParameter("@OM", "%," + user.Login_ID + ",%"));
                parameters.Add(new SqlParameter("@RBD", "%," + user.Login_ID + ",%"));
            }

            // Each filter below starts with " and ", which is valid because both base queries
            // already end in a WHERE clause. An empty or null value adds no condition.
            if (!string.IsNullOrEmpty(Project_NO))
            {
                strWhere.Append(@" and Project_NO like @Project_NO ");
                // Substring match, e.g. "A12" becomes "%A12%" and matches "PA123".
                parameters.Add(new SqlParameter("@Project_NO", "%" + Project_NO + "%"));
            }


            if (!string.IsNullOrEmpty(Project_Name))
            {
                strWhere.Append(@" and Project_Name_CN like @Project_Name ");
                parameters.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Province_Code))
            {
                // One province value is tested against both the project and the EPC province
                // columns.
                strWhere.Append(@" and (Province_Code = @Province_Code or Province_Code_EPC = @Province_Code ) ");
                parameters.Add(new SqlParameter("@Province_Code", Province_Code));
            }

            if (!string.IsNullOrEmpty(City_Code))
            {
                strWhere.Append(@" and (City_Code = @City_Code or City_Code_EPC = @City_Code) ");
                parameters.Add(new SqlParameter("@City_Code", City_Code));
            }

            if (!string.IsNullOrEmpty(Main_Office_ID))
            {
                strWhere.Append(@" and Main_Office_ID = @Main_Office_ID ");
                parameters.Add(new SqlParameter("@Main_Office_ID", Main_Office_ID));
            }

            if (!string.IsNullOrEmpty(OI_Date_Start))
            {
                // Date bounds are passed as the strings received, without parsing here.
                strWhere.Append(@" and OI_Date >= @OI_Date_Start ");
                parameters.Add(new SqlParameter("@OI_Date_Start", OI_Date_Start));
            }

            if (!string.IsNullOrEmpty(OI_Date_End))
            {
                strWhere.Append(@" and OI_Date <= @OI_Date_End ");
                parameters.Add(new SqlParameter("@OI_Date_End", OI_Date_End));
            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // The submit-date range filters Created_Date.
                strWhere.Append(@" and Created_Date >= @Submit_Date_Start ");
                parameters.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                // Both ends of each range are inclusive.
                strWhere.Append(@" and Created_Date <= @Submit_Date_End ");
                parameters.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Applicant_Name))
            {
                // Applicant name must match exactly, unlike the substring matches on number and
                // name.
                strWhere.Append(@" and Applicant_Name = @Applicant_Name ");
                parameters.Add(new SqlParameter("@Applicant_Name", Applicant_Name));
            }


            //构造排序条件
            if (string.IsNullOrEmpty(datenew.sortItem))
            {
                // With no sort column given, the newest-modified rows come first.
                strOrderBy.Append(" order by Modified_Date desc ");
            }
            else
            {
                var pro = new Proc_DG_Project_Registry();
                // The sort name is accepted only if it matches a public instance property of
                // Proc_DG_Project_Registry, ignoring case. Otherwise no ORDER BY is added at all.
                var p = pro.GetType().GetProperty(datenew.sortItem,System.Reflection.BindingFlags.IgnoreCase|System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public);
                if (p != null)
                {
                    // Only "asc" in any case gives ascending order; any other value sorts
                    // descending.
                    if (datenew.sortType.ToLower() == "asc")
                    {
                        strOrderBy.Append(" order by " + datenew.sortItem + " ");
                    }
                    else
                    {
                        strOrderBy.Append(" order by " + datenew.sortItem + " desc ");
                    }
                }
            }

            // The filtered query and the ORDER BY text are passed as separate arguments, along
            // with the page info and all collected parameters.
            DataTable table = pc.ExecuteSkipDataTable(strSql + strWhere, strOrderBy.ToString(), datenew, "", parameters.ToArray());
            var data = new { table, datenew };
            return APIResult.ResponseJson(true, message, status, data);
        }
    }
}
