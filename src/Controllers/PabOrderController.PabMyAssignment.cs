/*
 * Runs a paged search over the V_PabOrder_Info view for the current user. PageParam supplies
 * paging and sorting, and ItemParam supplies optional filters; each non-empty filter appends one
 * clause and one matching SqlParameter, so the two stay in step. Non-admin users see only their
 * own PAB_NO, while admins and users with a negative ID see all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json;
using EMSPR.Common;
using EMSPR.Model;
using System.Data.SqlClient;
using System.Data;
using Excel = Spire.Xls;
using SPR.WebAPI.Models;

using Newtonsoft.Json.Linq;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using System.Transactions;

using CsvHelper;



namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// PAB订单分页查询。
        /// </summary>
        [HttpPost]
        public string Post_Pab_SearchMyAssignment(dynamic obj)
        {
            // Paging settings arrive as a nested JSON object, so they are turned into text and
            // parsed into PageInfo.
            PageInfo pc = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            
            StringBuilder DateWhere = new StringBuilder();
            StringBuilder SortStr = new StringBuilder();
            var currentUser = currentUserInfo.GetUserInfo();
            // Role marks are lower-cased before comparing, so Admin in any casing counts.
            var roleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            /** 动态查询查询条件 */
            String Project_Name = obj.ItemParam.Project_Name;
            String Req_NO = obj.ItemParam.Req_NO;
            String Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            String Submit_Date_End = obj.ItemParam.Submit_Date_End;
            String Status = obj.ItemParam.Status;
            String Dis_Name = obj.ItemParam.Dis_Name;
            String Pab_Name = obj.ItemParam.Pab_Name;
            String FullText = obj.ItemParam.FullText;
            List<SqlParameter> list = new List<SqlParameter>();

            // Ordinary users get only their own PAB_NO rows with status 0, 2, 9 or 5, or a
            // Ship_Batch above zero.
            string sql = @" select * from V_PabOrder_Info  where PAB_NO=@PAB_NO and (status in (0,2,9,5) or Ship_Batch>0) ";

            // The admin query keeps the status condition but has no @PAB_NO placeholder, which is
            // why that parameter is added only in the else branch.
            if (roleList.Count>0||currentUser.ID<0)
            {
                sql = @" select * from V_PabOrder_Info  where 1=1 and (status in (0,2,9,5) or Ship_Batch>0)  ";
                
            }
            else
            {
                list.Add(new SqlParameter("@PAB_NO", currentUser.PAB_NO));
            }

            if (!string.IsNullOrEmpty(Project_Name))
            {
                DateWhere.Append(" and Project_Name like @Project_Name ");
                // Text filters are wrapped in %, so "abc" becomes "%abc%" and matches anywhere in
                // the column.
                list.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Req_NO))
            {
                DateWhere.Append(" and Req_NO like @Req_NO ");
                list.Add(new SqlParameter("@Req_NO", "%" + Req_NO + "%"));
            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 renders Created_Date as yyyy-mm-dd text, so the bounds are compared as
                // strings and include the whole end day; inputs need the same format.
                DateWhere.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                list.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }

            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                DateWhere.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                list.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }

            if (!string.IsNullOrEmpty(Status))
            {
                // Matches the display column StatusName exactly, not the numeric status above.
                DateWhere.Append(" and StatusName = @Status ");
                list.Add(new SqlParameter("@Status", Status));
            }

            if (!string.IsNullOrEmpty(Dis_Name))
            {
                DateWhere.Append(" and Dis_Name like @Dis_Name ");
                list.Add(new SqlParameter("@Dis_Name", "%" + Dis_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Pab_Name))
            {
                DateWhere.Append(" and Pab_Name like @Pab_Name ");
                list.Add(new SqlParameter("@Pab_Name", "%" + Pab_Name + "%"));
            }
            /** 排序设置 */
            if (string.IsNullOrEmpty(pc.sortItem))
            {
                SortStr.Append(" order by Top_Date_Pab DESC, Modified_Date desc ");
            }
            else
            {
                var v = new Proc_Pab_Order();
                // The column name is spliced into the SQL text, so it is used only if it names a
                // public instance property of Proc_Pab_Order, ignoring case; otherwise no order
                // clause is added.
                if (v.GetType().GetProperty(pc.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // Any casing of "asc" sorts ascending; every other value sorts descending.
                    if (pc.sortType.ToLower() == "asc")
                    {
                        SortStr.Append(" order by " + pc.sortItem + " ");
                    }
                    else
                    {
                        SortStr.Append(" order by " + pc.sortItem + " desc ");
                    }
                }
            }
            // Filter clauses follow the base WHERE, so each starts with "and".
            DataTable dataTable = this.pc.ExecuteSkipDataTable(sql + DateWhere, SortStr.ToString(), pc, "", list.ToArray());

            datenew = new h<DataTable, PageInfo>(dataTable, pc);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
