/*
 * Serves a POST search over the V_Offer_Task view for the current user's assignments.
 * Post_SearchMyAssignment reads paging and sort settings from obj.PageParam and filter values from
 * obj.ItemParam. It picks a base query limited to the user's own tasks, unless they hold an admin
 * role or have a negative ID, then appends one parameterized AND clause per non-empty filter. The
 * sort clause is built separately, and both go with the collected SqlParameters to
 * pc.ExecuteSkipDataTable; the resulting table and the page info are returned as a JSON response.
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
using System.Text;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController: BaseApiController
    {
        [HttpPost]
        public string Post_SearchMyAssignment(dynamic obj)
        {

            // PageParam arrives as JSON text; the same pageParam object is later passed to the
            // query call and returned alongside the table.
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            // Holds only the appended filter clauses; the base query stays in sql because it may
            // be swapped out below before the two are joined.
            StringBuilder strSql = new StringBuilder();

            string strOrder = "";

            // Creator_AD holds the Offer_Type value from the request and is matched against the
            // Category column further down.
            string Creator_AD = obj.ItemParam.Offer_Type;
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
            string Process_End_Date_Start = obj.ItemParam.Process_End_Date_Start;
            string Process_End_Date_End = obj.ItemParam.Process_End_Date_End;
            string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string Application = obj.ItemParam.Application_Type;
            string Region = obj.ItemParam.Region;
            string Sales_Name = obj.ItemParam.Sales_Name;
            string Customer_No = obj.ItemParam.Customer_No;
            string Sold_To_Name_CN = obj.ItemParam.Sold_To_Name_CN;
            string Status = obj.ItemParam.Status;
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;


            ///当前用户
            var user = currentUserInfo.GetUserInfo();


            
            // Only roles whose Role_Mark equals "admin", ignoring case, are kept; a non-empty list
            // lifts the per-user restriction below.
            var role = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();//角色
            // Non-admin rows match if assigned to the user with no delegate, delegated to the user
            // with invitedid 0, invited the user, or created by the user with status 0.
            string sql = " select * from [V_Offer_Task]  where ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and DelegatePerson is null) or (DelegatePerson=@ASSIGNEDTOUSER and invitedid=0) or Invited=@ASSIGNEDTOUSER "
                         + " or (Created_By='"+user.ID.ToString()+"' and status=0 )) ";
            var parms = new List<SqlParameter>();
            // Admins and users with a negative ID get the unrestricted query; "where 1=1" lets
            // every later filter start with " and ".
            if (role.Count > 0 || user.ID < 0)
            {
                sql = " select * from V_Offer_Task  where 1=1 ";
            }
            else
            {
                // Added only on the restricted path, because the unrestricted query has no
                // @ASSIGNEDTOUSER placeholder; for Login_ID "abc" the value is "ULTIMUS/abc".
                parms.Add(new SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + user.Login_ID));
            }

            ///截至时间范围
            if (!string.IsNullOrEmpty(Process_End_Date_Start))
            {
                // Each filter appends its clause and its parameter together, so placeholders and
                // parameters stay paired; null or empty inputs add neither.
                strSql.Append(" and Process_End_Date >= @Process_End_DateS ");

                parms.Add(new SqlParameter("@Process_End_DateS", Process_End_Date_Start));
            }

            if (!string.IsNullOrEmpty(Process_End_Date_End))
            {
                strSql.Append(" and Process_End_Date <= @Process_End_Date ");

                parms.Add(new SqlParameter("@Process_End_Date", Process_End_Date_End));
            }



            if (!string.IsNullOrEmpty(Creator_AD))
            {
                strSql.Append(" and Category = @Offer_Type ");

                parms.Add(new SqlParameter("@Offer_Type", Creator_AD));
            }

            if (!string.IsNullOrEmpty(Project_Name))
            {
                strSql.Append(" and Project_Name like @Project_Name ");

                // Wrapping in % makes LIKE a substring match: "abc" becomes "%abc%" and matches
                // any name containing abc.
                parms.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Project_No))
            {
                strSql.Append(" and Project_Id = @Project_No ");

                parms.Add(new SqlParameter("@Project_No", Project_No));
            }


            if (!string.IsNullOrEmpty(Offer_No))
            {
                strSql.Append(" and Offer_NO like @Offer_No ");

                parms.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));
            }

            if (!string.IsNullOrEmpty(Branch))
            {
                strSql.Append(" and Level_4_Code = @Branch ");

                parms.Add(new SqlParameter("@Branch", Branch));
            }


            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into yyyy-mm-dd text, so the comparison is by day as
                // strings; a start given in the same format includes that whole day.
                strSql.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");

                parms.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }

            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                // Because the time is dropped, an end bound of a given day still includes rows
                // created late on that day.
                strSql.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");

                parms.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }

            

            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                strSql.Append(" and Special_Agreement_No = @Special_Agreement_No ");

                parms.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
            }

            if (!string.IsNullOrEmpty(FullText))
            {
                // FullTextSql is appended as it stands, and @FullText is bound with % on both
                // sides for a contains match.
                strSql.Append(FullTextSql);

                parms.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }


            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                strSql.Append(" and Order_Requet_Type = @Order_Requet_Type ");

                parms.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }

            if (!string.IsNullOrEmpty(Application))
            {
                strSql.Append(" and Application = @Application ");

                parms.Add(new SqlParameter("@Application", Application));
            }

            if (!string.IsNullOrEmpty(Region))
            {
                strSql.Append(" and region_id = @Region ");

                parms.Add(new SqlParameter("@Region", Region));
            }

            if (!string.IsNullOrEmpty(Office))
            {
                strSql.Append(" and main_office_Id = @Office ");

                parms.Add(new SqlParameter("@Office", Office));
            }
            
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                strSql.Append(" and Applicant = @Sales_Name ");

                parms.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }


            if (!string.IsNullOrEmpty(Customer_No))
            {
                strSql.Append(" and Customer_No = @Customer_No ");

                parms.Add(new SqlParameter("@Customer_No", Customer_No));
            }


            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                strSql.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");

                parms.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));
            }


            if (!string.IsNullOrEmpty(Status))
            {
                strSql.Append(" and Status = @Status ");

                parms.Add(new SqlParameter("@Status", Status));
            }

           

            if (!string.IsNullOrEmpty(Org1))
            {
                strSql.Append(" and Org1 = @Org1 ");

                parms.Add(new SqlParameter("@Org1", Org1));
            }


            if (!string.IsNullOrEmpty(Org2))
            {
                strSql.Append(" and Org2 = @Org2 ");

                parms.Add(new SqlParameter("@Org2", Org2));
            }


            // With no sort column given, newest ids come first.
            if (string.IsNullOrEmpty(pageParam.sortItem))
            {
                strOrder = " order by id desc ";
            }
            else
            {
                Proc_Offer model = new Proc_Offer();
                // The requested column is accepted only if it matches a public instance property
                // of Proc_Offer, ignoring case; otherwise strOrder stays empty.
                var name = model.GetType().GetProperty(pageParam.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (name != null)
                {
                    // Only "asc", in any case, sorts ascending; any other sortType gives
                    // descending order.
                    if (pageParam.sortType.ToLower() == "asc")
                    {
                        strOrder = " order by " + pageParam.sortItem + " ";
                    }
                    else
                    {
                        strOrder = " order by " + pageParam.sortItem + " desc ";
                    }
                }
            }

            // The combined filter query, the separate order clause, pageParam and all collected
            // parameters go together in one call; parms is turned into an array here, after every
            // filter has been added.
            var trdh = pc.ExecuteSkipDataTable(sql + strSql, strOrder, pageParam, "", parms.ToArray());


            // The result table and pageParam are stored together in datenew, which is the payload
            // of the response.
            datenew = new h<DataTable, PageInfo>(trdh, pageParam);

            // The success flag passed here is always true; message and status are read from
            // members outside this method.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
