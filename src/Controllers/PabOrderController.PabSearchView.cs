/*
 * Searches orders: paging and filter values are read from the dynamic request body, a SQL text
 * over V_PabOrder_Info is built with one named parameter per filled filter, and a sort order is
 * chosen. The query, sort clause, page info and parameters go to pc.ExecuteSkipDataTable, and the
 * table is returned with the same PageInfo as JSON. Users with an admin role mark, or a negative
 * ID, see all rows; others see only their own PAB_NO with Status not 0.
 */
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Mvc;
using EMSPR.Common;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        [HttpPost]
        public string Post_Pab_SearchView(dynamic obj)
        {
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            StringBuilder strWhere = new StringBuilder();
            StringBuilder strOrder = new StringBuilder();

            V_User_Info userinfo = currentUserInfo.GetUserInfo();
            // Role_Mark is lowercased, so "Admin" also counts; a non-empty list lifts the PAB_NO
            // restriction.
            List<Auth_Role> roleInfo = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string project_Name = obj.ItemParam.Project_Name;
            string req_No = obj.ItemParam.Req_NO;
            string submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string submit_Date_End = obj.ItemParam.Submit_Date_End;
            string statusName = obj.ItemParam.Status;
            string disName = obj.ItemParam.Dis_Name;
            string pabName = obj.ItemParam.Pab_Name;
            string fullText = obj.ItemParam.FullText;

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // @PAB_NO is added to sqlParams only in the else branch below, so the two must stay
            // paired.
            string strWhere1 = " select * from V_PabOrder_Info  where Status!=0 and PAB_NO=@PAB_NO";
            //项目管理员
            if (roleInfo.Count > 0 || userinfo.ID < 0)
            {
                // "where 1=1" lets each filter below start with " and " whichever base query is
                // used.
                strWhere1 = " select * from V_PabOrder_Info  where 1=1  ";
            }
            else
            {
                sqlParams.Add(new SqlParameter("@PAB_NO", userinfo.PAB_NO));
            }

            if (!string.IsNullOrEmpty(project_Name))
            {
                strWhere.Append(" and Project_Name like @Project_Name ");
                // Text filters match substrings: "abc" becomes the parameter "%abc%".
                sqlParams.Add(new SqlParameter("@Project_Name", "%" + project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(req_No))
            {
                strWhere.Append(" and Req_NO like @Req_NO ");
                sqlParams.Add(new SqlParameter("@Req_NO", "%" + req_No + "%"));
            }
            if (!string.IsNullOrEmpty(submit_Date_Start))
            {
                // Style 23 renders Created_Date as yyyy-mm-dd, so the bound is compared as text
                // and must be sent in that form; time of day is dropped, so both bounds include
                // whole days.
                strWhere.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                sqlParams.Add(new SqlParameter("@Submit_Date_Start", submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(submit_Date_End))
            {
                strWhere.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                sqlParams.Add(new SqlParameter("@Submit_Date_End", submit_Date_End));
            }
            if (!string.IsNullOrEmpty(statusName))
            {
                strWhere.Append(" and StatusName = @Status ");
                sqlParams.Add(new SqlParameter("@Status", statusName));
            }
            if (!string.IsNullOrEmpty(disName))
            {
                strWhere.Append(" and Dis_Name like @Dis_Name ");
                sqlParams.Add(new SqlParameter("@Dis_Name", "%" + disName + "%"));
            }
            if (!string.IsNullOrEmpty(pabName))
            {
                strWhere.Append(" and Pab_Name like @Pab_Name ");
                sqlParams.Add(new SqlParameter("@Pab_Name", "%" + pabName + "%"));
            }
            if (string.IsNullOrEmpty(page.sortItem))
            {
                strOrder.Append(" order by Top_Date_Pab DESC, Modified_Date desc ");
            }
            else
            {
                Type t2 = new Proc_Pab_Order().GetType();
                // sortItem is concatenated into SQL, so it is used only when it names a public
                // instance property of Proc_Pab_Order, matched ignoring case; otherwise strOrder
                // stays empty.
                if (t2.GetProperty(page.sortItem, BindingFlags.Public | BindingFlags.IgnoreCase |
                                                  BindingFlags.Instance) != null)
                {
                    // Any sortType other than "asc", in any case, sorts descending.
                    if (page.sortType.ToLower() == "asc")
                    {
                        strOrder.Append(" order by " + page.sortItem + " ");
                    }
                    else
                    {
                        strOrder.Append(" order by " + page.sortItem + " desc ");
                    }
                }
            }

            // Filter text and order clause are passed separately, with page carrying the paging
            // values.
            DataTable dt = pc.ExecuteSkipDataTable(strWhere1 + strWhere, strOrder.ToString(), page, "", sqlParams.ToArray());

            datenew = new h<DataTable, PageInfo>(dt, page);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
