/*
 * Searches offer history records for the paging grid and returns one page as a JSON string. The
 * request carries a PageParam object, read as paging and sort settings, and an ItemParam object of
 * optional filters. Each non-empty filter adds one " and ..." clause to a WHERE fragment and, in
 * most cases, its matching SqlParameter. The base SELECT is chosen by role, the ORDER BY text is
 * built separately, and all of it goes to one paged query call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;
using System.Text;
using EMSPR.Model;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        [HttpPost]
        public string Post_SearchView_His(dynamic obj)
        {
            // PageParam arrives as JSON text and becomes a PageInfo. Its sortItem and sortType
            // choose the ordering below, and the same object is passed to the paged query and
            // returned with the rows.
            PageInfo pageInfo = JsonConvert.DeserializeObject<EMSPR.Model.PageInfo>(obj.PageParam.ToString()); //分页

            StringBuilder strSql = new StringBuilder();
            StringBuilder strTemp = new StringBuilder();


            #region 主业务数据权限
            EMSPR.Model.V_User_Info v_User_Info = this.currentUserInfo.GetUserInfo(); //当前用户信息

            // Only the count of this list is used: a role whose Role_Mark equals "admin" in any
            // letter case opens the full query.
            List<Auth_Role> haveAdmin = (from Auth_Role u in currentUserInfo.GetAuthRoleOrg() where u.Role_Mark.ToLower() == "admin" select u).ToList();
            #endregion

            // Every filter is read as a string from the dynamic ItemParam. A null or empty value
            // leaves its clause out, so an empty ItemParam gives the unfiltered base query.
            string type = (string)obj.ItemParam.Offer_Type;
            string Project_Name = (string)obj.ItemParam.Project_Name;
            string Project_No = (string)obj.ItemParam.Project_No;
            string Offer_NO = (string)obj.ItemParam.Offer_No;
            string Branch = (string)obj.ItemParam.Branch;
            string Submit_start = (string)obj.ItemParam.Submit_Date_Start;
            string Submit_end = (string)obj.ItemParam.Submit_Date_End;
            string SPriceAPPNo = (string)obj.ItemParam.Special_Agreement_No;
            string FullText = (string)obj.ItemParam.FullText;

            string OrderRequestTypecondition = (string) obj.ItemParam.Order_Requet_Type;//订单类型
            string Application = (string) obj.ItemParam.Application_Type;//应用领域

            string Process_End_DateS = (string)obj.ItemParam.Process_End_Date_Start;
            string Process_End_Date = (string)obj.ItemParam.Process_End_Date_End;

            string Org1 = (string)obj.ItemParam.Org1;
            string Org2 = (string)obj.ItemParam.Org2;
            string Region = (string)obj.ItemParam.Region;
            string Office = (string)obj.ItemParam.Office;
            string Applicant = (string)obj.ItemParam.Sales_Name;
            string Customer_No = (string)obj.ItemParam.Customer_No;
            string Sold_To_Name_CN = (string)obj.ItemParam.Sold_To_Name_CN;
            string Status = (string)obj.ItemParam.Status;
            string Bidding_File_Status = (string)obj.ItemParam.Bidding_File_Status;
            string item = string.Empty;
            // This list grows in step with strSql, so each named placeholder in the WHERE fragment
            // has its value here.
            List < SqlParameter > parameters = new List<SqlParameter>();
            // A negative v_User_Info.ID is treated the same as holding an "admin" role mark;
            // either one selects the rows.
            if (haveAdmin.Count > 0 || v_User_Info.ID < 0)
            {
                // "where 1=1" lets every filter begin with " and". status!='0' removes drafts, so
                // a Status filter of 0 finds nothing even though the CASE has a Draft label. A
                // status outside 1, 2, 4, 0 and 7 gives a null OfferStatus. The join uses distinct
                // formid values, so one history row is not repeated, and Forecast is '1' only when
                // proc_forecast holds its formid.
                item = " select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）'  when status=7 then N'Close(关闭）'  end   OfferStatus,V_Offer_Info_His.*,case when forecast.FORMID is null then '0' else '1' end Forecast from V_Offer_Info_His left join (select distinct formid from proc_forecast ) forecast on V_Offer_Info_His.formid=forecast.formid where 1=1 and status!='0'   ";
            } 
            else
            {
                // Others get the same list with no rows.
                item = " select * from V_Offer_Info_His where 1=0 ";
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                strSql.Append(" and Org1=@org1");
                parameters.Add(new SqlParameter("@org1",Org1));
            }
            
            if (!string.IsNullOrEmpty(Org2))
            {
                strSql.Append(" and Org2=@org2");
                parameters.Add(new SqlParameter("@org2", Org2));
            }

            if (!string.IsNullOrEmpty(Process_End_DateS))
            {
                // The start and end bounds can each be given alone; both are inclusive.
                strSql.Append(" and Process_End_Date >= @Process_End_DateS ");
                parameters.Add(new SqlParameter("@Process_End_DateS", Process_End_DateS));
            }
            if (!string.IsNullOrEmpty(Process_End_Date))
            {
                strSql.Append(" and Process_End_Date <= @Process_End_Date ");
                parameters.Add(new SqlParameter("@Process_End_Date", Process_End_Date));
            }

            if (!string.IsNullOrEmpty(type))
            {
                strSql.Append(" and Category = @Offer_Type ");
                parameters.Add(new SqlParameter("@Offer_Type",  type ));
            }

            if (!string.IsNullOrEmpty(Project_Name))
            {
                // The value is wrapped as %value%, so it matches anywhere in the name: "Pump"
                // matches "Water Pump Station".
                strSql.Append(" and Project_Name like @Project_Name ");
                parameters.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                // The request field Project_No is compared with the column Project_Id, not with a
                // column of the same name.
                strSql.Append(" and Project_Id = @Project_No ");
                parameters.Add(new SqlParameter("@Project_No", Project_No));
            }
            if (!string.IsNullOrEmpty(Offer_NO))
            {
                strSql.Append(" and Offer_NO like @Offer_No ");
                parameters.Add(new SqlParameter("@Offer_No", "%" + Offer_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                // Branch filters the Level_4_Code column.
                strSql.Append(" and Level_4_Code = @Branch ");
                parameters.Add(new SqlParameter("@Branch", Branch));
            }
            if (!string.IsNullOrEmpty(Submit_start))
            {
                // Style 23 turns created_date into yyyy-mm-dd text, and the input is compared to
                // it as a string. The input must use the same form, and the time of day is
                // ignored.
                strSql.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                parameters.Add(new SqlParameter("@Submit_Date_Start", Submit_start));
            }
            if (!string.IsNullOrEmpty(Submit_end))
            {
                strSql.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                parameters.Add(new SqlParameter("@Submit_Date_End", Submit_end));
            }
            if (!string.IsNullOrEmpty(SPriceAPPNo))
            {
                strSql.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                parameters.Add(new SqlParameter("@Special_Agreement_No", SPriceAPPNo));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // FullTextSql is appended exactly as it is, and its @FullText placeholder gets a
                // value wrapped in % on both sides.
                strSql.Append(FullTextSql);
                parameters.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }
            if (!string.IsNullOrEmpty(OrderRequestTypecondition))
            {
                strSql.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                parameters.Add(new SqlParameter("@Order_Requet_Type", OrderRequestTypecondition));
            }
            if (!string.IsNullOrEmpty(Application))
            {
                strSql.Append(" and Application = @Application ");
                parameters.Add(new SqlParameter("@Application", Application));
            }
            
            //增加区域、办事处、销售、客户号、客户名称、审批状态
            if (!string.IsNullOrEmpty(Region))
            {
                // The request fields match columns with other names: Region to region_id, Office
                // to main_office_Id, and Sales_Name to Applicant.
                strSql.Append(" and region_id = @Region ");
                parameters.Add(new SqlParameter("@Region", Region));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                strSql.Append(" and main_office_Id = @Office ");
                parameters.Add(new SqlParameter("@Office", Office));
            }
            if (!string.IsNullOrEmpty(Applicant))
            {
                strSql.Append(" and Applicant = @Sales_Name ");
                parameters.Add(new SqlParameter("@Sales_Name", Applicant));
            }
            if (!string.IsNullOrEmpty(Customer_No))
            {
                strSql.Append(" and Customer_No = @Customer_No ");
                parameters.Add(new SqlParameter("@Customer_No", Customer_No));
            }
            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                strSql.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                parameters.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                strSql.Append(" and Status = @Status ");
                parameters.Add(new SqlParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(Bidding_File_Status))
            {
                // The special value is "Wait" after trailing spaces are trimmed, matched with
                // case. It selects won offers that have no bidding file status, and it adds no
                // parameter. Any other value is matched exactly.
                if (Bidding_File_Status.TrimEnd() != "Wait")
                {
                    strSql.Append(" and Bidding_File_Status = @Bidding_File_Status ");
                    parameters.Add(new SqlParameter("@Bidding_File_Status", Bidding_File_Status));
                }
                    
                else
                    strSql.Append(" and ( Bidding_File_Status is null or Bidding_File_Status='' ) and win_Status='Win' ");
            }
                

            if (string.IsNullOrEmpty(pageInfo.sortItem))
            {
                // With no sort field, the newest ids come first.
                strTemp.Append(" order by id desc ");
            }
            else
            {
                EMSPR.Model.Proc_Offer proc_Offer = new EMSPR.Model.Proc_Offer();
                // A sortItem that names no public Proc_Offer property leaves strTemp empty, so no
                // ORDER BY text is passed. The property match ignores case, but sortItem is put
                // into the SQL as it was sent.
                if (proc_Offer.GetType().GetProperty(pageInfo.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance) != null)// 检查pageInfo.sortItem是否为Proc_Offer的属性，做字段检查，避免注入
                {
                    // Only "asc", in any letter case, sorts ascending. Any other sortType sorts
                    // descending.
                    if (pageInfo.sortType.ToLower() == "asc")
                    {
                        strTemp.Append(" order by " + pageInfo.sortItem + " ");
                    }
                    else
                    {
                        strTemp.Append(" order by " + pageInfo.sortItem + " desc ");
                    }
                }
            }
            // Only the admin path builds a query that returns rows.
            DataTable huiDT = pc.ExecuteSkipDataTable(item + strSql.ToString(), strTemp.ToString(), pageInfo, "", parameters.ToArray());
            datenew = new h<DataTable, EMSPR.Model.PageInfo>(huiDT, pageInfo);

            // The success flag is always true here; a search with no matches still returns an
            // empty table and its pageInfo.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
