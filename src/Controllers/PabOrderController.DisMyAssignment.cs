/*
 * Handles a POST search over V_PabOrder_Info and returns one page of rows as JSON. The user's
 * roles decide the base query: admins, and users whose ID is below zero, see rows with status 1, 3
 * or 4. Everyone else is limited by the fragment from DisAssignmentSQL. Each optional ItemParam
 * filter then adds a parameterized condition, and a validated sort clause is built. Query, order
 * and PageInfo all go to pc.ExecuteSkipDataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;
using SPR.WebAPI;
using EMSPR.Model;
using EMSPR.Common;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace SPR.WebAPI.Controllers
{
	public partial class PabOrderController : BaseApiController
	{
		// POST: api/Dis_SearchMyAssignment
		[System.Web.Mvc.HttpPost]
		public string Post_Dis_SearchMyAssignment(dynamic obj)
		{
			// PageParam arrives as JSON text. The same PageInfo instance drives paging in
			// ExecuteSkipDataTable and is returned with the rows.
			PageInfo pmt = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

			StringBuilder wheresql = new StringBuilder();
			StringBuilder orderstr = new StringBuilder();
			V_User_Info userinfo = currentUserInfo.GetUserInfo();

			List<Auth_Role> authroelOrgList = currentUserInfo.GetAuthRoleOrg();
			// Role_Mark is lower-cased, so "Admin" or "ADMIN" also grants the unscoped view.
			bool isAdmin = authroelOrgList.FindAll(u => u.Role_Mark.ToLower() == "admin").ToList().Count > 0;

			string ProjectName = obj.ItemParam.Project_Name;
			string ReqNo = obj.ItemParam.Req_NO;
			string SubmitStart = obj.ItemParam.Submit_Date_Start;
			string SubmitEnd = obj.ItemParam.Submit_Date_End;
			string statusName = obj.ItemParam.Status;
			string disName = obj.ItemParam.Dis_Name;
			string pabName = obj.ItemParam.Pab_Name;
			string fullText = obj.ItemParam.FullText;

			List<SqlParameter> pmList = new List<SqlParameter>();

			string wheresql_temp = "select * from V_PabOrder_Info  where 1=1";
			if (isAdmin || userinfo.ID < 0)
			{
				wheresql_temp = " select * from V_PabOrder_Info  where 1=1 and status in (1,3,4) ";
			}
			else
			{
				// @Dis_NO is always added in this branch. @Sold_To_Branch_Code is added only when
				// the fragment references it, and a null or empty branch code is sent as "".
				pmList.Add(new SqlParameter("@Dis_NO", userinfo.Customer_NO));
				wheresql_temp += DisAssignmentSQL(authroelOrgList, userinfo);
				if (wheresql_temp.Contains("@Sold_To_Branch_Code"))
				{
					pmList.Add(new SqlParameter("@Sold_To_Branch_Code", string.IsNullOrEmpty(userinfo.Sold_To_Branch_Code) ? "" : userinfo.Sold_To_Branch_Code));
				}
			}

			if (!string.IsNullOrEmpty(ProjectName))
			{
				wheresql.Append(" and Project_Name like @Project_Name ");
				// Wrapped in % for a contains match: "ABC" matches any Project_Name with ABC
				// anywhere.
				pmList.Add(new SqlParameter("@Project_Name", "%" + ProjectName + "%"));
			}

			if (!string.IsNullOrEmpty(ReqNo))
			{
				wheresql.Append(" and Req_NO like @Req_NO ");
				pmList.Add(new SqlParameter("@Req_NO", "%" + ReqNo + "%"));
			}

			if (!string.IsNullOrEmpty(SubmitStart))
			{
				// Style 23 turns Created_Date into yyyy-mm-dd text, so this is a string comparison
				// and the input must use that form. Comparing whole days makes the end bound
				// include the entire end date.
				wheresql.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
				pmList.Add(new SqlParameter("@Submit_Date_Start", SubmitStart));
			}

			if (!string.IsNullOrEmpty(SubmitEnd))
			{
				wheresql.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
				pmList.Add(new SqlParameter("@Submit_Date_End", SubmitEnd));
			}

			if (!string.IsNullOrEmpty(statusName))
			{
				// Status is an exact match on StatusName, unlike the LIKE filters.
				wheresql.Append(" and StatusName = @Status ");
				pmList.Add(new SqlParameter("@Status", statusName));
			}

			if (!string.IsNullOrEmpty(disName))
			{
				wheresql.Append(" and Dis_Name like @Dis_Name ");
				pmList.Add(new SqlParameter("@Dis_Name", "%" + disName + "%"));
			}

			if (!string.IsNullOrEmpty(pabName))
			{
				wheresql.Append(" and Pab_Name like @Pab_Name ");
				pmList.Add(new SqlParameter("@Pab_Name", "%" + pabName + "%"));
			}
			if (string.IsNullOrEmpty(pmt.sortItem))
			{
				orderstr.Append(" order by Top_Date_Dis DESC, Modified_Date desc ");
			}
			else
			{
				Proc_Pab_Order model = new Proc_Pab_Order();
				Type t = model.GetType();
				// A sort column is used only if it names a public instance property of
				// Proc_Pab_Order, ignoring case. Otherwise orderstr stays empty.
				if (t.GetProperty(pmt.sortItem, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public) != null)
				{
					// Any sortType other than "asc" sorts descending.
					if (pmt.sortType.ToLower() == "asc")
					{
						orderstr.Append(" order by " + pmt.sortItem + " ");
					}
					else
					{
						orderstr.Append(" order by " + pmt.sortItem + " desc ");
					}
				}
			}

			// Filters are appended after the base query's conditions. The order clause is passed
			// separately so paging can apply it.
			var rows = pc.ExecuteSkipDataTable(wheresql_temp + wheresql, orderstr.ToString(), pmt, "", pmList.ToArray());

			// datenew, message and status are controller members, not locals.
			datenew = new SPR.WebAPI.Models.dataList<DataTable, PageInfo>(rows, pmt);
			return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
		}
	}
}
