/*
 * Runs the paged Offer search. It reads paging settings and filter fields from a dynamic request
 * and picks one of three base queries from the caller's rights. Admins, and users with a negative
 * ID, see every offer. Other users see offers they created or are listed on. If they have
 * view-management rows, they also see non-draft offers that match those rows. Each filter that is
 * filled in adds a parameterized AND clause. The combined SQL, the sort clause and the PageInfo go
 * to one paged query, and the table and PageInfo are returned as JSON.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using log4net.Core;
namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {

        /// <summary>
        /// Offer查詢及分頁
        /// OfferController Post_SearchView
        /// </summary>
        [HttpPost]
        public string Post_SearchView(dynamic obj)
        {
            #region 實例化參數
            // The same PageInfo instance is used later for the sort clause, passed to the paged
            // query and returned in the response. Any paging values the query sets on it therefore
            // reach the caller.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strOrderby = new StringBuilder();
            // The user record supplies the ID bound to @Created_By and the login used for
            // participant matching and for the view-management lookup.
            V_User_Info userinfo = this.currentUserInfo.GetUserInfo();
            // Only roles whose mark equals "admin", ignoring case, are kept. An empty list means
            // the caller is treated as a normal user.
            List<Auth_Role> roleList = this.currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            #endregion

            #region 解析參數
            // Each dynamic field is read into a string. A missing or null field gives null, and
            // string.IsNullOrEmpty below treats that the same as an empty entry.
            string condition_offerType = obj.ItemParam.Offer_Type;
            string condition_projectName = obj.ItemParam.Project_Name;
            string condition_project_No = obj.ItemParam.Project_No;
            string condition_Office = obj.ItemParam.Office;
            string condition_offer_No = obj.ItemParam.Offer_No;
            string condition_branch = obj.ItemParam.Branch;
            string condition_submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string condition_submit_Date_End = obj.ItemParam.Submit_Date_End;
            string condition_special_Agreement_No = obj.ItemParam.Special_Agreement_No;
            string condition_fullText = obj.ItemParam.FullText;
            string condition_Process_End_Date_Start = obj.ItemParam.Process_End_Date_Start;
            string condition_Process_End_Date_End = obj.ItemParam.Process_End_Date_End;
            string condition_Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string condition_Application = obj.ItemParam.Application_Type;
            string condition_Region = obj.ItemParam.Region;
            string condition_Sales_Name = obj.ItemParam.Sales_Name;
            string condition_Customer_No = obj.ItemParam.Customer_No;
            string condition_Sold_To_Name_CN = obj.ItemParam.Sold_To_Name_CN;
            string condition_Status = obj.ItemParam.Status;
            string condition_Bidding_File_Status = obj.ItemParam.Bidding_File_Status;

            string condition_org1 = obj.ItemParam.Org1;
            string condition_org2 = obj.ItemParam.Org2;
            #endregion

            #region 查詢條件
            // Default non-admin query. The CASE turns the status codes into labels; other codes
            // give a null OfferStatus. Forecast is '1' when proc_forecast has the formid. The
            // subquery uses distinct so each offer row joins at most once. The OR group limits
            // rows to the creator or a login listed in a participant column.
            string strSql = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）'  when status=7 then N'Close(关闭）' end  OfferStatus,V_Offer_Info.*,case when forecast.FORMID is null then '0' else '1' end Forecast from V_Offer_Info left join (select distinct formid from proc_forecast ) forecast on v_offer_info.formid=forecast.formid where (Created_By=@Created_By or ','+Coordinator+',' like @Coordinator or ','+CoC+',' like @CoC or ','+BDM+',' like @BDM or ','+BD_TL+',' like @BD_TL or ','+SM+',' like @SM or ','+GM+',' like @GM ) ";
            StringBuilder strBDM_Filter = new StringBuilder();

            // This test is the exact opposite of the one at the parameter step. So the
            // view-management rules are only loaded for callers who also get the participant
            // parameters.
            if (roleList.Count <= 0 && userinfo.ID >= 0)
            {
                // The login is embedded as a quoted literal with single quotes doubled. A null
                // login becomes an empty string.
                List<Base_View_Management> qeury_filter = pc.ExecuteList<Base_View_Management>(string.Format(" select * from Base_View_Management  where user_id= '{0}' ", (userinfo.Login_ID ?? "").Replace("'", "''")));
                //过滤条件
                if (qeury_filter.Count > 0)
                {
                    // Distinct values of each column across the user's rows are joined and then
                    // split, so a cell holding a comma list adds each entry. Example: Region cells
                    // "R1,R2" and "R1" give "R1,R2,R1", which splits into R1, R2, R1. A repeated
                    // entry only repeats inside the IN list.
                    string[] Category = string.Join(",", qeury_filter.Select(m => m.SPR_Type).Distinct().ToList()).Split(',');
                    string[] Region = string.Join(",", qeury_filter.Select(m => m.Region).Distinct().ToList()).Split(',');
                    string[] Main_Office = string.Join(",", qeury_filter.Select(m => m.Main_Office).Distinct().ToList()).Split(',');
                    string[] Branch = string.Join(",", qeury_filter.Select(m => m.Branch).Distinct().ToList()).Split(',');
                    string[] Sold_To = string.Join(",", qeury_filter.Select(m => m.Sold_To).Distinct().ToList()).Split(',');

                    // Split always returns at least one element. The check that actually skips the
                    // filter is the later test against "''", which is the result when every value
                    // is empty. Example: a single empty Category gives "''" and no clause. Cells
                    // "" and "X" give "'','X'", and that filter is applied.
                    if (Category.Length > 0)
                    {
                        string category = "";
                        for (int i = 0; i < Category.Length; i++)
                        {
                            // Each entry is wrapped in single quotes with embedded quotes doubled,
                            // then comma-terminated. The trailing comma is trimmed after the loop.
                            category += "'" + Category[i].Replace("'", "''") + "',";
                        }
                        category = category.TrimEnd(',');
                        if (category != "''")
                        {
                            category = category.Replace("0009", "0005");   //PRE 划归 SP类型
                            strBDM_Filter.Append(" and Category in ( " + category + " ) ");
                        }
                    }

                    if (Region.Length > 0)
                    {
                        string region = "";
                        for (int i = 0; i < Region.Length; i++)
                        {
                            region += "'" + Region[i].Replace("'", "''") + "',";
                        }
                        region = region.TrimEnd(',');
                        if (region != "''")
                        {
                            // Region, main office, branch and sold-to lists follow the same
                            // pattern as Category, each against its own column. All clauses are
                            // ANDed together, so a row must satisfy every configured dimension.
                            strBDM_Filter.Append(" and region_id in ( " + region + " ) ");
                        }
                    }

                    if (Main_Office.Length > 0)
                    {
                        string main_office = "";
                        for (int i = 0; i < Main_Office.Length; i++)
                        {
                            main_office += "'" + Main_Office[i].Replace("'", "''") + "',";
                        }
                        main_office = main_office.TrimEnd(',');
                        if (main_office != "''")
                        {
                            strBDM_Filter.Append(" and main_office_Id in ( " + main_office + " ) ");
                        }
                    }

                    if (Branch.Length > 0)
                    {
                        string branch = "";
                        for (int i = 0; i < Branch.Length; i++)
                        {
                            branch += "'" + Branch[i].Replace("'", "''") + "',";
                        }
                        branch = branch.TrimEnd(',');
                        if (branch != "''")
                        {
                            strBDM_Filter.Append(" and Level_4_Code in ( " + branch + " ) ");
                        }
                    }

                    if (Sold_To.Length > 0)
                    {
                        string sold_to = "";
                        for (int i = 0; i < Sold_To.Length; i++)
                        {
                            sold_to += "'" + Sold_To[i].Replace("'", "''") + "',";
                        }
                        sold_to = sold_to.TrimEnd(',');
                        if (sold_to != "''")
                        {
                            strBDM_Filter.Append(" and Customer_No in ( " + sold_to + " ) ");
                        }
                    }
                    // The view-management clauses become one more OR branch beside the participant
                    // checks. The trailing status!='0' applies to the whole result, so drafts
                    // disappear even for their creator. If every list produced no clause, the
                    // branch reduces to (1=1) and matches every non-draft row. Users without
                    // view-management rows keep the default query, drafts included.
                    strSql = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）'  when status=7 then N'Close(关闭）' end  OfferStatus,v_offer_info.*,case when forecast.FORMID is null then '0' else '1' end Forecast from V_Offer_Info left join (select distinct formid from proc_forecast ) forecast on v_offer_info.formid=forecast.formid  where (Created_By=@Created_By or ','+Coordinator+',' like @Coordinator or ','+CoC+',' like @CoC or ','+BDM+',' like @BDM or ','+BD_TL+',' like @BD_TL or ','+SM+',' like @SM or ','+GM+',' like @GM or (1=1 " + strBDM_Filter + ")  ) and status!='0'";
                }
            }
            #endregion

            List<SqlParameter> paraList = new List<SqlParameter>();
            if (roleList.Count > 0 || userinfo.ID < 0)
            {
                // The unrestricted query ends in "where 1=1". Like the other two variants it ends
                // inside a WHERE clause, so every filter below can start with " and ".
                strSql = @" select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）'  when status=7 then N'Close(关闭）'  end   OfferStatus,v_offer_info.*,case when forecast.FORMID is null then '0' else '1' end Forecast from V_Offer_Info left join (select distinct formid from proc_forecast ) forecast on v_offer_info.formid=forecast.formid where 1=1    ";
            }
            else
            {
                // Only this branch declares the seven participant parameters that the non-admin
                // queries reference. The admin query uses none of them.
                paraList.Add(new SqlParameter("@Created_By", userinfo.ID));
                // The participant columns are matched as comma-separated lists. A column value
                // matches only when one of its entries equals the login; an empty login matches none.
                string loginPattern = string.IsNullOrEmpty(userinfo.Login_ID) ? null : "%," + userinfo.Login_ID + ",%";
                // All six participant columns share one pattern. A DBNull value makes each LIKE
                // evaluate to unknown, so only the Created_By test can match.
                paraList.Add(new SqlParameter("@Coordinator", (object)loginPattern ?? DBNull.Value));
                paraList.Add(new SqlParameter("@CoC", (object)loginPattern ?? DBNull.Value));
                paraList.Add(new SqlParameter("@BDM", (object)loginPattern ?? DBNull.Value));
                paraList.Add(new SqlParameter("@BD_TL", (object)loginPattern ?? DBNull.Value));
                paraList.Add(new SqlParameter("@SM", (object)loginPattern ?? DBNull.Value));
                paraList.Add(new SqlParameter("@GM", (object)loginPattern ?? DBNull.Value));
            }

            if (!string.IsNullOrEmpty(condition_org1))
            {
                // Each filter below is added only when its field is non-empty. It pairs one " and"
                // clause with its named parameter, so the clause order does not affect the result.
                strWhere.Append(" and Org1=@org1");
                paraList.Add(new SqlParameter("@org1", condition_org1));
            }
            if (!string.IsNullOrEmpty(condition_org2))
            {
                strWhere.Append(" and Org2=@org2");
                paraList.Add(new SqlParameter("@org2", condition_org2));
            }
            if (!string.IsNullOrEmpty(condition_Process_End_Date_Start))
            {
                // Process_End_Date start is compared directly; the end bound is compared by date
                // only, so an end value given as a bare date covers that whole day.
                strWhere.Append(" and Process_End_Date >= @Process_End_DateS ");
                paraList.Add(new SqlParameter("@Process_End_DateS", condition_Process_End_Date_Start));
            }
            if (!string.IsNullOrEmpty(condition_Process_End_Date_End))
            {
                // Converting Process_End_Date to date drops the time part before comparing. The
                // start bound compares the full value.
                strWhere.Append(" and convert(date,Process_End_Date) <= @Process_End_Date ");
                paraList.Add(new SqlParameter("@Process_End_Date", condition_Process_End_Date_End));
            }

            if (!string.IsNullOrEmpty(condition_offerType))
            {
                strWhere.Append(" and Category = @Offer_Type ");
                paraList.Add(new SqlParameter("@Offer_Type", condition_offerType));
            }
            if (!string.IsNullOrEmpty(condition_projectName))
            {
                // Wrapping in % makes this a contains match. Any % or _ typed by the user still
                // acts as a LIKE wildcard.
                strWhere.Append(" and Project_Name like @Project_Name ");
                paraList.Add(new SqlParameter("@Project_Name", "%" + condition_projectName + "%"));
            }
            if (!string.IsNullOrEmpty(condition_project_No))
            {
                strWhere.Append(" and Project_Id = @Project_No ");
                paraList.Add(new SqlParameter("@Project_No", condition_project_No));
            }
            if (!string.IsNullOrEmpty(condition_offer_No))
            {
                strWhere.Append(" and Offer_NO like @Offer_No ");
                paraList.Add(new SqlParameter("@Offer_No", "%" + condition_offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(condition_branch))
            {
                strWhere.Append(" and Level_4_Code = @Branch ");
                paraList.Add(new SqlParameter("@Branch", condition_branch));
            }
            if (!string.IsNullOrEmpty(condition_submit_Date_Start))
            {
                // Style 23 renders created_date as yyyy-mm-dd text, so the bounds are compared as
                // strings. They must use the same zero-padded form. Both ends are inclusive for
                // whole days.
                strWhere.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                paraList.Add(new SqlParameter("@Submit_Date_Start", condition_submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(condition_submit_Date_End))
            {
                strWhere.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                paraList.Add(new SqlParameter("@Submit_Date_End", condition_submit_Date_End));
            }
            if (!string.IsNullOrEmpty(condition_special_Agreement_No))
            {
                strWhere.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                paraList.Add(new SqlParameter("@Special_Agreement_No", condition_special_Agreement_No));
            }
            if (!string.IsNullOrEmpty(condition_fullText))
            {
                // The clause text comes from FullTextSql and is paired with @FullText, which is
                // bound as a contains pattern in the same way as the name filters.
                strWhere.Append(FullTextSql);
                paraList.Add(new SqlParameter("@FullText", "%" + condition_fullText + "%"));
            }
            if (!string.IsNullOrEmpty(condition_Order_Requet_Type))
            {
                strWhere.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                paraList.Add(new SqlParameter("@Order_Requet_Type", condition_Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(condition_Application))
            {
                strWhere.Append(" and Application = @Application ");
                paraList.Add(new SqlParameter("@Application", condition_Application));
            }
            if (!string.IsNullOrEmpty(condition_Region))
            {
                // Region and office filters use the same id columns as the view-management lists,
                // so both conditions apply together.
                strWhere.Append(" and region_id = @Region ");
                paraList.Add(new SqlParameter("@Region", condition_Region));
            }
            if (!string.IsNullOrEmpty(condition_Office))
            {
                strWhere.Append(" and main_office_Id = @Office ");
                paraList.Add(new SqlParameter("@Office", condition_Office));
            }
            if (!string.IsNullOrEmpty(condition_Sales_Name))
            {
                strWhere.Append(" and Applicant = @Sales_Name ");
                paraList.Add(new SqlParameter("@Sales_Name", condition_Sales_Name));
            }
            if (!string.IsNullOrEmpty(condition_Customer_No))
            {
                strWhere.Append(" and Customer_No = @Customer_No ");
                paraList.Add(new SqlParameter("@Customer_No", condition_Customer_No));
            }
            if (!string.IsNullOrEmpty(condition_Sold_To_Name_CN))
            {
                strWhere.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                paraList.Add(new SqlParameter("@Sold_To_Name_CN", "%" + condition_Sold_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(condition_Status))
            {
                strWhere.Append(" and Status = @Status ");
                paraList.Add(new SqlParameter("@Status", condition_Status));
            }
            if (!string.IsNullOrEmpty(condition_Bidding_File_Status))
            {
                // "Wait", after trailing spaces are trimmed, is a keyword and not a stored value.
                // It selects won offers whose bidding-file status is null or empty. Any other
                // value is matched exactly and bound untrimmed.
                if (condition_Bidding_File_Status.TrimEnd() != "Wait")
                {
                    strWhere.Append(" and Bidding_File_Status = @Bidding_File_Status ");
                    paraList.Add(new SqlParameter("@Bidding_File_Status", condition_Bidding_File_Status));
                }
                else
                {
                    strWhere.Append(" and ( Bidding_File_Status is null or Bidding_File_Status='' ) and win_Status='Win' ");
                }
            }

            if (string.IsNullOrEmpty(pageInfo.sortItem))
            {
                // With no sort item, the newest ids come first.
                strOrderby.Append(" order by id desc ");
            }
            else
            {
                Proc_Offer model = new Proc_Offer();
                // A sort item is accepted only if Proc_Offer has a public instance property with
                // that name, ignoring case. Otherwise strOrderby stays empty and no ORDER BY
                // clause is built here.
                if (model.GetType().GetProperty(pageInfo.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) != null)
                {
                    // Only "asc", in any case, gives ascending order. Any other sortType sorts
                    // descending.
                    if (pageInfo.sortType.ToLower() == "asc")
                    {
                        strOrderby.Append(" order by " + pageInfo.sortItem + " ");
                    }
                    else
                    {
                        strOrderby.Append(" order by " + pageInfo.sortItem + " desc ");
                    }
                }
            }
            // The full filter text and the ORDER BY clause are passed separately to the paged
            // query, together with the PageInfo and the collected parameters.
            DataTable oldData = pc.ExecuteSkipDataTable(strSql + strWhere, strOrderby.ToString(), pageInfo, "", paraList.ToArray());
            // datenew, message and status are controller members, not locals. The payload holds
            // the result table under oldData and the PageInfo under pageInfo.
            datenew = new { oldData, pageInfo };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
