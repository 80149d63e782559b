/*
 * Lists order tasks from the V_Order_Task view for the "my assignment" search. The request body
 * carries paging data and filter fields, and the current user's rows are picked unless the user
 * has an admin role or a negative ID. Each non-empty filter adds one AND clause and one matching
 * SqlParameter. A sort clause is then chosen from the page info. The query, sort, page info and
 * parameters go to pc.ExecuteSkipDataTable, and the table is returned with the page info as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SPR.WebAPI.Models;
using System.Data;
using EMSPR.Model;
using System.Text;
using System.Data.SqlClient;
using EMSPR.Common;
using EMSPR.IBLL;



namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {

        /// <summary>
        /// The body needs PageParam, which becomes a PageInfo, and ItemParam, which holds the
        /// filter values read as strings below.
        /// </summary>
        [HttpPost]
        public string Post_SearchMyAssignment(dynamic obj)
        {
            //需要特殊处理枚举参数类型时，用此方法传入，否则无法转换枚举
            PageInfo pg = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            // Only the optional filter clauses go in sbsql, and it is appended after the base
            // select, so each clause must start with " and ".
            StringBuilder sbsql = new StringBuilder();
            string SortString = "";
            // A null or empty value leaves its filter off, because each check below uses
            // string.IsNullOrEmpty.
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
            // Some locals do not match their JSON keys: Process_End_Date_Start fills
            // Process_End_DateS, Process_End_Date_End fills Process_End_Date, and Application_Type
            // fills Application.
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

            //非管理员只能过滤掉本人数据**********************
            var currentUser = currentUserInfo.GetUserInfo();
            // Keeps only the user's roles whose Role_Mark equals "admin", ignoring case, so a
            // non-empty list means the user is an admin.
            List<Auth_Role> lst = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // The default scope matches four cases: tasks assigned to the user with no delegate,
            // tasks delegated to the user with invitedid 0, tasks where the user is invited, and
            // tasks the user created that still have status 0. All three @ASSIGNEDTOUSER uses
            // share one parameter.
            string sqlwhere = " select * from [V_Order_Task]  where ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and DelegatePerson is null) or (DelegatePerson=@ASSIGNEDTOUSER and invitedid=0) or Invited=@ASSIGNEDTOUSER  or (Created_By='" + currentUser.ID.ToString() + "' and status=0 )) ";
            List<SqlParameter> paralst = new List<SqlParameter>();
            // Admins and users with a negative ID get the unscoped query, so @ASSIGNEDTOUSER is
            // added only in the else branch, where the base query uses it.
            if (lst.Count > 0 || currentUser.ID < 0)
            {
                // "1=1" keeps the query valid when the appended clauses start with "and".
                sqlwhere = " select * from V_Order_Task  where 1=1 ";
            }
            else
            {
                // The value is the fixed prefix in the literal followed by the user's Login_ID.
                paralst.Add(new SqlParameter("@ASSIGNEDTOUSER", SqlDbType.NVarChar, -1) { Value = "ULTIMUS/" + currentUser.Login_ID + "" });
            }

            // Both end-date bounds are inclusive and are passed as nvarchar text.
            if (!string.IsNullOrEmpty(Process_End_DateS))
            {
                sbsql.Append(" and Process_End_Date >= @Process_End_DateS ");
                paralst.Add(new SqlParameter("@Process_End_DateS", SqlDbType.NVarChar, -1) { Value = Process_End_DateS });
            }
            if (!string.IsNullOrEmpty(Process_End_Date))
            {
                sbsql.Append(" and Process_End_Date <= @Process_End_Date ");
                paralst.Add(new SqlParameter("@Process_End_Date", SqlDbType.NVarChar, -1) { Value = Process_End_Date });
            }
            if (!string.IsNullOrEmpty(Offer_Type))
            {
                sbsql.Append(" and Category = @Offer_Type ");
                paralst.Add(new SqlParameter("@Offer_Type", SqlDbType.NVarChar, -1) { Value = Offer_Type });
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                // Wrapping the value in % makes this a contains match, so "abc" becomes "%abc%".
                sbsql.Append(" and Project_Name like @Project_Name ");
                paralst.Add(new SqlParameter("@Project_Name", SqlDbType.NVarChar, -1) { Value = "%" + Project_Name + "%" });
            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                sbsql.Append(" and Project_Id = @Project_No ");
                paralst.Add(new SqlParameter("@Project_No", SqlDbType.NVarChar, -1) { Value = Project_No });
            }
            if (!string.IsNullOrEmpty(Offer_No))
            {
                sbsql.Append(" and Order_NO like @Offer_No ");
                paralst.Add(new SqlParameter("@Offer_No", SqlDbType.NVarChar, -1) { Value = "%" + Offer_No + "%" });
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                sbsql.Append(" and Level_4_Code = @Branch ");
                paralst.Add(new SqlParameter("@Branch", SqlDbType.NVarChar, -1) { Value = Branch });
            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into yyyy-mm-dd text with no time part. An end bound
                // on a day therefore includes that whole day. Inputs must use the same format for
                // the text comparison to order correctly.
                sbsql.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                paralst.Add(new SqlParameter("@Submit_Date_Start", SqlDbType.NVarChar, -1) { Value = Submit_Date_Start });
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                sbsql.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                paralst.Add(new SqlParameter("@Submit_Date_End", SqlDbType.NVarChar, -1) { Value = Submit_Date_End });
            }

            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                sbsql.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                paralst.Add(new SqlParameter("@Special_Agreement_No", SqlDbType.NVarChar, -1) { Value = Special_Agreement_No });
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // The clause taken from FullTextSql is paired with @FullText, which is wrapped in
                // % for a contains match.
                sbsql.Append(FullTextSql);
                paralst.Add(new SqlParameter("@FullText", SqlDbType.NVarChar, -1) { Value = "%" + FullText + "%" });
            }
            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                sbsql.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                paralst.Add(new SqlParameter("@Order_Requet_Type", SqlDbType.NVarChar, -1) { Value = Order_Requet_Type });
            }
            if (!string.IsNullOrEmpty(Application))
            {
                sbsql.Append(" and Application = @Application ");
                paralst.Add(new SqlParameter("@Application", SqlDbType.NVarChar, -1) { Value = Application });
            }
            if (!string.IsNullOrEmpty(Region))
            {
                // Region and Office match the region_id and main_office_Id columns exactly.
                sbsql.Append(" and region_id = @Region ");
                paralst.Add(new SqlParameter("@Region", SqlDbType.NVarChar, -1) { Value = Region });
            }
            if (!string.IsNullOrEmpty(Office))
            {
                sbsql.Append(" and main_office_Id = @Office ");
                paralst.Add(new SqlParameter("@Office", SqlDbType.NVarChar, -1) { Value = Office });
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                // Sales_Name is matched exactly against the Applicant column, not with LIKE.
                sbsql.Append(" and Applicant = @Sales_Name ");
                paralst.Add(new SqlParameter("@Sales_Name", SqlDbType.NVarChar, -1) { Value = Sales_Name });
            }

            if (!string.IsNullOrEmpty(Customer_No))
            {
                sbsql.Append(" and Customer_No = @Customer_No ");
                paralst.Add(new SqlParameter("@Customer_No", SqlDbType.NVarChar, -1) { Value = Customer_No });
            }
            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                sbsql.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                paralst.Add(new SqlParameter("@Sold_To_Name_CN", SqlDbType.NVarChar, -1) { Value = "%" + Sold_To_Name_CN + "%" });
            }
            if (!string.IsNullOrEmpty(Status))
            {
                sbsql.Append(" and Status = @Status ");
                paralst.Add(new SqlParameter("@Status", SqlDbType.NVarChar, -1) { Value = Status });
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                sbsql.Append(" and Org1 = @Org1 ");
                paralst.Add(new SqlParameter("@Org1", SqlDbType.NVarChar, -1) { Value = Org1 });
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                sbsql.Append(" and Org2 = @Org2 ");
                paralst.Add(new SqlParameter("@Org2", SqlDbType.NVarChar, -1) { Value = Org2 });
            }

            // With no sort item, the newest ids come first.
            if (string.IsNullOrEmpty(pg.sortItem))
            {
                SortString = " order by id desc ";
            }
            else
            {
                EMSPR.Model.Proc_Order eq = new EMSPR.Model.Proc_Order();
                // sortItem is used only if Proc_Order has a public instance property of that name,
                // ignoring case. Otherwise SortString stays empty.
                if (eq.GetType().GetProperty(pg.sortItem, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // A sortType of "asc", in any case, sorts ascending, and any other value sorts
                    // descending. sortType must be non-null whenever a valid sortItem is given.
                    if (pg.sortType.ToLower() == "asc") SortString = " order by " + pg.sortItem + " ";
                    else SortString = " order by " + pg.sortItem + " desc ";

                }
            }

            // The filter clauses are joined to the base query, and the sort is passed separately
            // with pg, an empty string and the parameter array.
            DataTable dt = pc.ExecuteSkipDataTable(sqlwhere + sbsql, SortString, pg, "", paralst.ToArray());
            // The result table and the same pg are paired into datenew, which goes to ResponseJson
            // with the success flag true.
            datenew = new h<DataTable, PageInfo>(dt, pg);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
