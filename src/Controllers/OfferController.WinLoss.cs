/*
 * Lists a caller's offers whose win/loss outcome is overdue and returns one page of them as JSON.
 * An offer qualifies if it was approved, its approval ended more than the configured number of
 * days ago, and its win status is still empty or 'Bidding'; an offer also qualifies if its bidding
 * file was rejected and its win/loss record was last updated more than that many days ago. Admins,
 * and users with a negative ID, see every creator's offers under a fixed 90-day window. Optional
 * filters from ItemParam become parameterized conditions, and the sort column comes from
 * PageParam.
 */
using CsvHelper;
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using Spire.Xls;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;


namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        [HttpPost]
        public string Post_SalesWinLossList(dynamic obj)
        {
            // PageParam carries paging and sort settings, and ItemParam carries the filter values;
            // an empty or missing filter value adds no condition.
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder WhereBudr = new StringBuilder();
            StringBuilder WhereOrderby = new StringBuilder();
            var UserInfo = currentUserInfo.GetUserInfo();
            // Any role whose Role_Mark equals "admin", ignoring case, switches to the unrestricted
            // query below.
            List<Auth_Role> deReRoleListadm = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            string queryOffer_Type = obj.ItemParam.Offer_Type;
            string queryProject_Name = obj.ItemParam.Project_Name;
            string queryProject_No = obj.ItemParam.Project_No;
            string queryOffice = obj.ItemParam.Office;
            string queryOffer_No = obj.ItemParam.Offer_No;
            string queryBranch = obj.ItemParam.Branch;
            string querySubmit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string querySubmit_Date_End = obj.ItemParam.Submit_Date_End;
            string querySpecial_Agreement_No = obj.ItemParam.Special_Agreement_No;
            string queryOrder_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string queryApplication = obj.ItemParam.Application_Type;
            string queryRegion = obj.ItemParam.Region;
            string queryApplicant = obj.ItemParam.Sales_Name;
            string queryCustomerNo = obj.ItemParam.Customer_No;

            // Base_Sys_Parameter is joined without a key and narrowed to the single
            // 'Offer_Win_Period' row, so Para_Value is the overdue window in days; with a value of
            // 30, an approved offer whose process ended 40 days ago is listed. Status values other
            // than 1, 2 or 4 give a null OfferStatus.
            string sql_a = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）' end  OfferStatus,a.* from V_Offer_Info a,Base_Sys_Parameter b where " +
                "  b.para_Name='Offer_Win_Period'" +
                " and Created_By=@Created_By" +
                //审批接受才会超时
                " and  (" +
                "(status=2" +
                " and dateadd(dd,convert(smallint,b.Para_Value),process_end_date)<GETDATE()" +
                " and (isnull(win_status,'')='' or win_status='Bidding' )" +
                " )" +
                "or (dateadd(dd, convert(smallint,b.Para_Value),WinLossUpdatedOn) < getdate() and a.Bidding_File_Status = 'Rejected')" +
                ") ";

            List<SqlParameter> SqlParem = new List<SqlParameter>();

            // This query drops the Created_By filter and the rejected-bidding-file case, and uses
            // a literal 90 days instead of Para_Value.
            if (deReRoleListadm.Count > 0 || UserInfo.ID < 0)
            {
                sql_a = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）' end  OfferStatus,a.* from V_Offer_Info a,Base_Sys_Parameter b where " +
                "b.para_Name='Offer_Win_Period' and  status=2 " +
                " and dateadd(dd,90,process_end_date)<GETDATE() " +
                " and (isnull(win_status,'')='' or win_status='Bidding' )"
                ;
            }
            else
            {


                // @Created_By is added only here, where the query text references it.
                SqlParem.Add(new SqlParameter("@Created_By", UserInfo.ID));
            }
            if (!string.IsNullOrEmpty(queryOffer_Type))
            {
                WhereBudr.Append(" and Category = @Offer_Type ");
                SqlParem.Add(new SqlParameter("@Offer_Type", queryOffer_Type));
            }


            if (!string.IsNullOrEmpty(queryProject_Name))
            {
                WhereBudr.Append(" and Project_Name like @Project_Name ");
                // Wrapping the value in % matches it anywhere in the name, so "abc" becomes
                // "%abc%".
                SqlParem.Add(new SqlParameter("@Project_Name", "%" + queryProject_Name + "%"));
            }
            if (!string.IsNullOrEmpty(queryProject_No))
            {
                WhereBudr.Append(" and Project_Id = @Project_No ");
                SqlParem.Add(new SqlParameter("@Project_No", queryProject_No));
            }

            if (!string.IsNullOrEmpty(queryOffer_No))
            {
                WhereBudr.Append(" and Offer_NO = @Offer_No ");
                SqlParem.Add(new SqlParameter("@Offer_No", queryOffer_No));
            }

            if (!string.IsNullOrEmpty(queryBranch))
            {
                WhereBudr.Append(" and Level_4_Code = @Branch ");
                SqlParem.Add(new SqlParameter("@Branch", queryBranch));
            }

            if (!string.IsNullOrEmpty(querySubmit_Date_Start))
            {

                // Style 23 renders created_date as yyyy-mm-dd text, so this string comparison
                // keeps date order only when the input uses that same format; the time of day is
                // dropped, so the end bound includes its whole day.
                WhereBudr.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                SqlParem.Add(new SqlParameter("@Submit_Date_Start", querySubmit_Date_Start));
            }

            if (!string.IsNullOrEmpty(querySubmit_Date_End))
            {
                WhereBudr.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                SqlParem.Add(new SqlParameter("@Submit_Date_End", querySubmit_Date_End));
            }

            if (!string.IsNullOrEmpty(querySpecial_Agreement_No))
            {
                WhereBudr.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                SqlParem.Add(new SqlParameter("@Special_Agreement_No", querySpecial_Agreement_No));
            }
            if (!string.IsNullOrEmpty(queryOrder_Requet_Type))
            {
                WhereBudr.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                SqlParem.Add(new SqlParameter("@Order_Requet_Type", queryOrder_Requet_Type));
            }
            if (!string.IsNullOrEmpty(queryApplication))
            {
                WhereBudr.Append(" and Application = @Application ");
                SqlParem.Add(new SqlParameter("@Application", queryApplication));
            }
            if (!string.IsNullOrEmpty(queryRegion))
            {
                WhereBudr.Append(" and region_id = @Region ");
                SqlParem.Add(new SqlParameter("@Region", queryRegion));
            }
            if (!string.IsNullOrEmpty(queryOffice))
            {
                WhereBudr.Append(" and main_office_Id = @Office ");
                SqlParem.Add(new SqlParameter("@Office", queryOffice));
            }
            if (!string.IsNullOrEmpty(queryApplicant))
            {
                WhereBudr.Append(" and Applicant = @Sales_Name ");
                SqlParem.Add(new SqlParameter("@Sales_Name", queryApplicant));
            }

            if (!string.IsNullOrEmpty(queryCustomerNo))
            {
                WhereBudr.Append(" and Customer_No = @Customer_No ");
                SqlParem.Add(new SqlParameter("@Customer_No", queryCustomerNo));
            }

            // With no sort item given, the newest ids come first.
            if (string.IsNullOrEmpty(pageinfo.sortItem))
            {
                WhereOrderby.Append(" order by id desc ");
            }
            else
            {
                EMSPR.Model.Proc_Offer m_gop = new EMSPR.Model.Proc_Offer();
                // The sort name is matched, ignoring case, against a public property of
                // Proc_Offer; if no property matches, no order clause is built at all.
                System.Reflection.PropertyInfo info = m_gop.GetType().GetProperty(pageinfo.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                //检测是否有此属性，有此属性才去进行排序。预防Sql注入。
                if (info != null)
                {
                    // Any sort type other than "asc", ignoring case, sorts descending.
                    if (pageinfo.sortType.ToLower() == "asc")
                    {
                        // The caller's spelling of the name is inserted into the SQL as given, not
                        // the property's declared casing.
                        WhereOrderby.Append(" order by " + pageinfo.sortItem + " ");
                    }
                    else
                    {
                        WhereOrderby.Append(" order by " + pageinfo.sortItem + " desc ");
                    }
                }
            }

            // The filters are appended after the base WHERE clause, and the order clause is passed
            // as its own argument together with the page info and every parameter collected above.
            DataTable dt = pc.ExecuteSkipDataTable(sql_a + WhereBudr, WhereOrderby.ToString(), pageinfo, "", SqlParem.ToArray());
            datenew = new h<DataTable, PageInfo>(dt, pageinfo);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
