/*
 * Returns one page of offer workflow rows that match the filters posted by the client. The body
 * carries PageParam for paging and sorting and ItemParam for filters. A base query over
 * V_Offer_WorkFlow is chosen first: it is limited to rows assigned to the caller unless the caller
 * has an admin role or a negative user ID. Each non-empty filter then adds its own AND term with a
 * matching named parameter. A sort clause is accepted only for names that match a property of
 * Proc_Offer. The query, sort clause, page info and parameters go to pc.ExecuteSkipDataTable, and
 * the resulting table is returned together with PageParam through APIResult.ResponseJson.
 */
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        [HttpPost]
        public string Post_MyWorkflow(dynamic obj)
        {
            // PageParam is read from the dynamic body as a string and then deserialized into
            // PageInfo. The same instance is later passed to the paging call and sent back in the
            // response.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(Convert.ToString(obj.PageParam));
            StringBuilder term = new StringBuilder();
            string sortpage = "";

            // Every filter is read with Convert.ToString. A value that comes out null or empty is
            // treated as not set by the checks below, so it adds nothing to the query.
            string Offer_Type = Convert.ToString(obj.ItemParam.Offer_Type);
            string Project_Name = Convert.ToString(obj.ItemParam.Project_Name);
            string Project_No = Convert.ToString(obj.ItemParam.Project_No);
            string Office = Convert.ToString(obj.ItemParam.Office);
            string Offer_No = Convert.ToString(obj.ItemParam.Offer_No);
            string Branch = Convert.ToString(obj.ItemParam.Branch);
            string Submit_Date_Start = Convert.ToString(obj.ItemParam.Submit_Date_Start);
            string Submit_Date_End = Convert.ToString(obj.ItemParam.Submit_Date_End);
            string Sales_Type = Convert.ToString(obj.ItemParam.Sales_Type);
            string Special_Agreement_No = Convert.ToString(obj.ItemParam.Special_Agreement_No);
            string FullText = Convert.ToString(obj.ItemParam.FullText);
            string Process_End_Date_Start = Convert.ToString(obj.ItemParam.Process_End_Date_Start);
            string Process_End_Date_End = Convert.ToString(obj.ItemParam.Process_End_Date_End);
            string Order_Requet_Type = Convert.ToString(obj.ItemParam.Order_Requet_Type);
            // The request member Application_Type is used to filter the Application column.
            string Application = Convert.ToString(obj.ItemParam.Application_Type);
            string Region = Convert.ToString(obj.ItemParam.Region);
            string Sales_Name = Convert.ToString(obj.ItemParam.Sales_Name);
            string Customer_No = Convert.ToString(obj.ItemParam.Customer_No);
            string Sold_To_Name_CN = Convert.ToString(obj.ItemParam.Sold_To_Name_CN);
            string Status = Convert.ToString(obj.ItemParam.Status);
            string Org1 = Convert.ToString(obj.ItemParam.Org1);
            string Org2 = Convert.ToString(obj.ItemParam.Org2);

            V_User_Info v_user_info = currentUserInfo.GetUserInfo();
            // Only roles whose Role_Mark equals "admin", ignoring case, are kept. A non-empty list
            // lifts the assignee restriction.
            List<Auth_Role> roleList = (from u in currentUserInfo.GetAuthRoleOrg()
                                        where u.Role_Mark.ToLower() == "admin"
                                        select u).ToList();
            // By default the caller sees only workflow rows whose ASSIGNEDTOUSER is the caller.
            string SelectSql = " select * from [V_Offer_WorkFlow]  where ASSIGNEDTOUSER=@ASSIGNEDTOUSER  ";
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (roleList.Count > 0 || v_user_info.ID < 0)
            {
                // "where 1=1" lets every later filter start with " and " whether or not another
                // condition comes before it.
                SelectSql = " select * from V_Offer_WorkFlow  where 1=1 ";
            }
            else
            {
                // The assignee value is the login ID with "ULTIMUS/" in front, so login "abc"
                // matches ASSIGNEDTOUSER "ULTIMUS/abc". This parameter is added only on this
                // branch, because only the restricted query refers to it.
                sqlParams.Add(new SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + v_user_info.Login_ID));
            }

            // Each filter adds an SQL term and a parameter with the same name. User values
            // therefore go in as parameters and never appear in the SQL text.
            if (!string.IsNullOrEmpty(Org1))
            {
                term.Append(" and Org1 = @Org1 ");
                sqlParams.Add(new SqlParameter("@Org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                term.Append(" and Org2 = @Org2 ");
                sqlParams.Add(new SqlParameter("@Org2", Org2));
            }
            // Both bounds are inclusive. The start bound uses @Process_End_DateS so it does not
            // clash with the end bound's parameter when both are set.
            if (!string.IsNullOrEmpty(Process_End_Date_Start))
            {
                term.Append(" and Process_End_Date >= @Process_End_DateS ");
                sqlParams.Add(new SqlParameter("@Process_End_DateS", Process_End_Date_Start));
            }
            if (!string.IsNullOrEmpty(Process_End_Date_End))
            {
                term.Append(" and Process_End_Date <= @Process_End_Date ");
                sqlParams.Add(new SqlParameter("@Process_End_Date", Process_End_Date_End));
            }
            if (!string.IsNullOrEmpty(Offer_Type))
            {
                term.Append(" and Category = @Offer_Type ");
                sqlParams.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                term.Append(" and Project_Name like @Project_Name ");
                // LIKE filters wrap the input in %, so "Tower" becomes "%Tower%" and matches
                // anywhere in the name. A % or _ typed by the user still acts as a wildcard.
                sqlParams.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                term.Append(" and Project_Id = @Project_No ");
                sqlParams.Add(new SqlParameter("@Project_No", Project_No));
            }
            if (!string.IsNullOrEmpty(Offer_No))
            {
                term.Append(" and Offer_NO like @Offer_No ");
                sqlParams.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                term.Append(" and Level_4_Code = @Branch ");
                sqlParams.Add(new SqlParameter("@Branch", Branch));
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into yyyy-mm-dd text with no time part. The compare
                // is therefore a string compare, so inputs must use the same form, and the end
                // bound takes in the whole of its day.
                term.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                sqlParams.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                term.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                sqlParams.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                term.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                sqlParams.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // The text in FullTextSql must refer to @FullText, which is given the %-wrapped
                // search value here.
                term.Append(FullTextSql);
                sqlParams.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }

            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                term.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                sqlParams.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(Application))
            {
                term.Append(" and Application = @Application ");
                sqlParams.Add(new SqlParameter("@Application", Application));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                term.Append(" and region_id = @Region ");
                sqlParams.Add(new SqlParameter("@Region", Region));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                term.Append(" and main_office_Id = @Office ");
                sqlParams.Add(new SqlParameter("@Office", Office));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                term.Append(" and Applicant = @Sales_Name ");
                sqlParams.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }
            if (!string.IsNullOrEmpty(Customer_No))
            {
                term.Append(" and Customer_No = @Customer_No ");
                sqlParams.Add(new SqlParameter("@Customer_No", Customer_No));
            }
            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                term.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                sqlParams.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                term.Append(" and Status = @Status ");
                sqlParams.Add(new SqlParameter("@Status", Status));
            }
            // With no sort item, rows are ordered by id, newest first.
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                sortpage = " order by id desc ";
            }
            else
            {
                Proc_Offer oModel = new Proc_Offer();
                var ofType = oModel.GetType();
                // sortItem is joined straight into the SQL. It is used only when it names a public
                // instance property of Proc_Offer, ignoring case. Any other name leaves sortpage
                // empty.
                if (ofType.GetProperty(PageParam.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) != null)
                {
                    // Only "asc", in any case, sorts ascending. Any other sortType sorts
                    // descending.
                    if (PageParam.sortType.ToLower() == "asc")
                    {
                        sortpage = " order by " + PageParam.sortItem + " ";
                    }
                    else
                    {
                        sortpage = " order by " + PageParam.sortItem + " desc ";
                    }
                }
            }

            // The filtered query and the sort clause are passed separately, so the paging call can
            // place the ordering itself. The parameter array holds exactly the parameters named in
            // the combined SQL.
            DataTable result = pc.ExecuteSkipDataTable(SelectSql + term?.ToString(), sortpage, PageParam, "", sqlParams.ToArray());
            // The response data pairs the page of rows with PageParam, so the client gets its
            // paging state back with the data.
            datenew = new { data = result, page = PageParam };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
