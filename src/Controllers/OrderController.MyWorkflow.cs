/*
 * Returns one page of workflow rows from the V_Order_WorkFlow view, filtered by the caller's
 * search fields and sorted as requested. Post_MyWorkflow reads paging from PageParam and filters
 * from ItemParam, then builds a parameterised condition string and a matching SqlParameter list.
 * It passes the query, the sort clause, the paging info and the parameters to
 * pc.ExecuteSkipDataTable. The rows and the paging object are wrapped in datenew and returned
 * through APIResult.ResponseJson with the class's message and status values. Users without an
 * admin role see only rows assigned to their own workflow account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using EMSPR.IBLL;
using SPR.WebAPI.Models;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EMSPR.Common;
using EMSPR.Model;
using System.Data.SqlClient;
using System.Text;
using CsvHelper;
using System.Data.Entity;
using log4net;
using Spire.Xls;
using Spire.Xls.Core;
using System.Reflection;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {

        #region WorkFlow
        /// <summary>
        /// 获取工作流列表页
        /// </summary>
        [HttpPost]
        public string Post_MyWorkflow(dynamic obj)
        {

            // PageParam is turned back into JSON text and read as a PageInfo; the same object is
            // sent to the paging query and returned to the client as pageInfo.
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sWhere = new StringBuilder();
            string sOrder = "";

            // Each filter value is read as a string; when one is null or empty, its condition
            // below is skipped. Process_End_Date holds the end bound of that range, and
            // Application comes from Application_Type.
            string Offer_Type = obj.ItemParam.Offer_Type;
            string Project_Name = obj.ItemParam.Project_Name;
            string Project_No = obj.ItemParam.Project_No;
            string Office = obj.ItemParam.Office;
            string Offer_No = obj.ItemParam.Offer_No;
            string Branch = obj.ItemParam.Branch;
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Sales_Type = obj.ItemParam.Sales_Type;
            string Special_Agreement_No = obj.ItemParam.Special_Agreement_No;
            string FullText = obj.ItemParam.FullText;
            string Process_End_DateS = obj.ItemParam.Process_End_Date_Start;
            string Process_End_Date = obj.ItemParam.Process_End_Date_End;
            string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string Application = obj.ItemParam.Application_Type;
            string Region = obj.ItemParam.Region;
            string Sales_Name = obj.ItemParam.Sales_Name;
            string Customer_No = obj.ItemParam.Customer_No;
            string Sold_To_Name_CN = obj.ItemParam.Sold_To_Name_CN;
            string Status = obj.ItemParam.Status;
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            V_User_Info user = currentUserInfo.GetUserInfo();
            // Only roles whose Role_Mark equals "admin", ignoring case, are kept; holding any one
            // of them grants access to every row.
            List<Auth_Role> authroles = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin")
               .ToList();

            // The default query limits rows to the current user's assignments; it is replaced
            // below for admins, so @ASSIGNEDTOUSER is only added when this query is kept.
            string Sql = " select * from [V_Order_WorkFlow]  where ASSIGNEDTOUSER=@ASSIGNEDTOUSER  ";
            List<SqlParameter> sqlparaList = new List<SqlParameter>();
            // A negative user ID is handled the same as an admin role.
            if (authroles.Count > 0 || user.ID < 0)
            {
                //administrator 管理员账户，拥有全部数据
                Sql = " select * from V_Order_WorkFlow  where 1=1 ";


            }
            else
            {
                // The assignee value is the login with a prefix; for a Login_ID of "abc" the
                // parameter is "ULTIMUS/abc".
                sqlparaList.Add(new SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + user.Login_ID));
            }
            // Every filter starts with " and ", so it must follow a WHERE clause; both base
            // queries end in one, with "1=1" in the admin case so the chain still parses.
            if (!string.IsNullOrEmpty(Org1))
            {
                sWhere.Append(" and Org1 = @Org1 ");
                sqlparaList.Add(new SqlParameter("@Org1", Org1));
            }

            if (!string.IsNullOrEmpty(Org2))
            {
                sWhere.Append(" and Org2 = @Org2 ");
                sqlparaList.Add(new SqlParameter("@Org2", Org2));
            }

            if (!string.IsNullOrEmpty(Offer_Type))
            {
                sWhere.Append(" and Category = @Offer_Type ");
                sqlparaList.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }

            if (!string.IsNullOrEmpty(Project_Name))
            {
                sWhere.Append(" and Project_Name like @Project_Name ");
                // The value is wrapped in % on both sides, so "Tower" becomes "%Tower%" and
                // matches any name containing it.
                sqlparaList.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));

            }

            if (!string.IsNullOrEmpty(Project_No))
            {
                sWhere.Append(" and Project_Id = @Project_No ");
                sqlparaList.Add(new SqlParameter("@Project_No", Project_No));

            }

            if (!string.IsNullOrEmpty(Offer_No))
            {
                // Order numbers are also matched as substrings, unlike Project_No, which must
                // match Project_Id exactly.
                sWhere.Append(" and Order_NO like @Offer_No ");
                sqlparaList.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));

            }

            if (!string.IsNullOrEmpty(Branch))
            {
                sWhere.Append(" and Level_4_Code = @Branch ");
                sqlparaList.Add(new SqlParameter("@Branch", Branch));

            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 renders created_date as yyyy-mm-dd text, so the bounds are compared as
                // strings and must use that form; an end date then includes its whole day.
                sWhere.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                sqlparaList.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));

            }

            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                sWhere.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                sqlparaList.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));

            }

            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                sWhere.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                sqlparaList.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));

            }

            if (!string.IsNullOrEmpty(FullText))
            {
                // FullTextSql is appended as is; its text uses the @FullText parameter, which gets
                // % on both sides like the other substring filters.
                sWhere.Append(FullTextSql);
                sqlparaList.Add(new SqlParameter("@FullText", "%" + FullText + "%"));



            }

            if (!string.IsNullOrEmpty(Process_End_DateS))
            {
                // Process_End_Date is compared without conversion, unlike created_date, so the
                // bound is converted to the column's type by the server.
                sWhere.Append(" and Process_End_Date >= @Process_End_DateS ");
                sqlparaList.Add(new SqlParameter("@Process_End_DateS", Process_End_DateS));

            }

            if (!string.IsNullOrEmpty(Process_End_Date))
            {
                sWhere.Append(" and Process_End_Date <= @Process_End_Date ");
                sqlparaList.Add(new SqlParameter("@Process_End_Date", Process_End_Date));

            }

            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                sWhere.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                sqlparaList.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }

            if (!string.IsNullOrEmpty(Application))
            {
                sWhere.Append(" and Application = @Application ");
                sqlparaList.Add(new SqlParameter("@Application", Application));

            }

            if (!string.IsNullOrEmpty(Region))
            {
                sWhere.Append(" and region_id = @Region ");
                sqlparaList.Add(new SqlParameter("@Region", Region));

            }

            if (!string.IsNullOrEmpty(Office))
            {
                sWhere.Append(" and main_office_Id = @Office ");
                sqlparaList.Add(new SqlParameter("@Office", Office));

            }

            if (!string.IsNullOrEmpty(Sales_Name))
            {
                sWhere.Append(" and Applicant = @Sales_Name ");
                sqlparaList.Add(new SqlParameter("@Sales_Name", Sales_Name));

            }

            if (!string.IsNullOrEmpty(Customer_No))
            {
                sWhere.Append(" and Customer_No = @Customer_No ");
                sqlparaList.Add(new SqlParameter("@Customer_No", Customer_No));

            }

            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                sWhere.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                sqlparaList.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));

            }

            if (!string.IsNullOrEmpty(Status))
            {
                sWhere.Append(" and Status = @Status ");
                sqlparaList.Add(new SqlParameter("@Status", Status));

            }

            // With no sort item the newest rows come first, by descending id.
            if (string.IsNullOrEmpty(pageinfo.sortItem))
            {
                sOrder = " order by id desc ";
            }
            else
            {
                Proc_Order model = new Proc_Order();
                // The sort item is put into the SQL text only when Proc_Order has a public
                // instance property of that name, ignoring case; otherwise sOrder stays empty and
                // no order is passed.
                if (model.GetType().GetProperty(pageinfo.sortItem, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public) != null)
                {
                    // Only "asc", ignoring case, sorts upward; any other value sorts downward.
                    // sortType must not be null whenever sortItem is set, since it is lowered
                    // first.
                    if (pageinfo.sortType.ToLower() == "asc")
                    {
                        sOrder = " order by " + pageinfo.sortItem + " ";
                    }
                    else
                    {
                        sOrder = " order by " + pageinfo.sortItem + " desc ";
                    }
                }
            }
            // The conditions are joined to the base query here, while the order clause is passed
            // separately to the paging call.
            DataTable listnow = pc.ExecuteSkipDataTable(Sql + sWhere, sOrder.ToString(), pageinfo, "", sqlparaList.ToArray());
            // datenew holds the page of rows together with the paging object for the response.
            datenew = new { Rows = listnow, pageInfo = pageinfo };
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        #endregion
    }
}
