/*
 * Runs a filtered, sorted order search for a POST request and returns the rows with the paging
 * settings as JSON. The request body has two parts: PageParam, read as a PageInfo, and ItemParam,
 * which holds the filter values. Each non-empty filter adds one AND condition and its matching SQL
 * parameter, so the conditions and the parameter list stay in step. The sort column is checked
 * against the properties of Proc_Order before it is put into the SQL text, and then the query,
 * order clause, paging info and parameters go to pc.ExecuteSkipDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        
        [HttpPost]
        public string Post_AllView(dynamic obj)
        {
            // The paging info supplies sortItem and sortType for the order clause below, and it is
            // returned to the caller along with the rows.
            PageInfo pg = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder pagWhere = new StringBuilder();
            StringBuilder pagOrder = new StringBuilder();
            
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
            string Process_End_Date_Start = obj.ItemParam.Process_End_Date_Start;
            string Process_End_Date_End = obj.ItemParam.Process_End_Date_End;
            string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            // The request key is Application_Type, but the filter it drives uses the Application
            // column.
            string Application = obj.ItemParam.Application_Type;
            string Region = obj.ItemParam.Region;
            string Sales_Name = obj.ItemParam.Sales_Name;
            string Customer_No = obj.ItemParam.Customer_No;
            string Status = obj.ItemParam.Status;


            // Every placeholder appended to pagWhere gets its value here, so filter values are
            // never joined into the SQL text.
            List<SqlParameter> parameterList = new List<SqlParameter>();

            // The CASE turns status codes 1, 2, 4 and 0 into bilingual labels in OrderStatus, and
            // any other code gives NULL. Drafts (status 0) are always left out, so a Status filter
            // of 0 returns no rows.
            string WhereSql = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end   OrderStatus,* from V_Order_Info  where 1=1 and status!='0' ";
              


            #region Where条件

            // A filter is skipped when its value is null or empty, so sending "" has the same
            // effect as leaving the key out.
            if (!string.IsNullOrEmpty(Offer_Type))
            {
                pagWhere.Append(" and Category = @Offer_Type ");
                parameterList.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                pagWhere.Append(" and Project_Name like @Project_Name ");
                // The value is wrapped in % wildcards, so "abc" becomes "%abc%" and matches any
                // name that contains it.
                parameterList.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                pagWhere.Append(" and Project_Id = @Project_No ");
                parameterList.Add(new SqlParameter("@Project_No", Project_No));
            }
            if (!string.IsNullOrEmpty(Offer_No))
            {
                pagWhere.Append(" and Order_NO like @Offer_No ");
                parameterList.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                pagWhere.Append(" and Level_4_Code = @Branch ");
                parameterList.Add(new SqlParameter("@Branch", Branch));
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into year-month-day text, which drops the time of
                // day. The input is compared as a string, so it must use that same form for the
                // bounds to order correctly. Both bounds are inclusive, so a start and end on the
                // same day return that whole day.
                pagWhere.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                parameterList.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                pagWhere.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                parameterList.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                pagWhere.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                parameterList.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // The FullTextSql fragment is appended as it stands and uses @FullText, which
                // holds the search text wrapped in % wildcards.
                pagWhere.Append(FullTextSql);
                parameterList.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }
            if (!string.IsNullOrEmpty(Process_End_Date_Start))
            {
                // Unlike the submit dates, Process_End_Date is compared without conversion, and
                // the start and end bounds use different parameter names.
                pagWhere.Append(" and Process_End_Date >= @Process_End_DateS ");
                parameterList.Add(new SqlParameter("@Process_End_DateS", Process_End_Date_Start));
            }
            if (!string.IsNullOrEmpty(Process_End_Date_End))
            {
                pagWhere.Append(" and Process_End_Date <= @Process_End_Date ");
                parameterList.Add(new SqlParameter("@Process_End_Date", Process_End_Date_End));
            }
            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                pagWhere.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                parameterList.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(Application))
            {
                pagWhere.Append(" and Application = @Application ");
                parameterList.Add(new SqlParameter("@Application", Application));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                pagWhere.Append(" and region_id = @Region ");
                parameterList.Add(new SqlParameter("@Region", Region));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                pagWhere.Append(" and main_office_Id = @Office ");
                parameterList.Add(new SqlParameter("@Office", Office));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                pagWhere.Append(" and Applicant = @Sales_Name ");
                parameterList.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }
            if (!string.IsNullOrEmpty(Customer_No))
            {
                pagWhere.Append(" and Customer_No = @Customer_No ");
                parameterList.Add(new SqlParameter("@Customer_No", Customer_No));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                pagWhere.Append(" and Status = @Status ");
                parameterList.Add(new SqlParameter("@Status", Status));
            }
            #endregion
            #region order条件

            // With no sort column given, the newest ids come first.
            if (string.IsNullOrEmpty(pg.sortItem))
            {
                pagOrder.Append(" order by id desc ");
            }
            else
            {
                Proc_Order proc_Model = new Proc_Order();
                // sortItem is placed into the SQL text directly, so it is used only when it names
                // a public instance property of Proc_Order, ignoring case. If no property matches,
                // pagOrder stays empty and no order clause is sent.
                if (proc_Model.GetType().GetProperty(pg.sortItem, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // Only "asc" in any letter case gives an ascending sort, and any other
                    // sortType sorts descending.
                    if (pg.sortType.ToLower() == "asc")
                    {
                        pagOrder.Append(" order by " + pg.sortItem + " ");
                    }
                    else
                    {
                        pagOrder.Append(" order by " + pg.sortItem + " desc ");
                    }
                }
            }


            #endregion
            // The WHERE text goes in as the base query plus the appended filters, and the order
            // clause and page info are passed separately.
            DataTable dt = pc.ExecuteSkipDataTable(WhereSql + pagWhere?.ToString(), pagOrder.ToString(), pg, "", parameterList.ToArray());
            // The response data holds the rows as dt and the paging info as pager.
            datenew = new { dt = dt, pager = pg };
            return APIResult.ResponseJson(true, message, status, datenew);
        }




    }
}
