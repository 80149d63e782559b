/*
 * Searches order history from a POST body and returns one page of matching rows as JSON. The
 * body's PageParam is turned into paging and sort settings, and each non-empty ItemParam value
 * adds an " and ..." condition with a matching SqlParameter. Users holding a role marked admin, or
 * with a negative ID, query V_Order_Info_His without drafts and get a readable OrderStatus column;
 * everyone else gets a query whose "where 1=0" returns no rows. Users whose IsGroup is false see
 * only rows where they are the applicant. The stored procedure Sync_OrderTechStatus is executed
 * before the paged select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Transactions;
using System.Web;
using System.Web.Http;
using EMSPR.Common;


using EMSPR.Model;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using SPR.WebAPI.Models;
using EMSPR.IBLL;
using System.Text;
using System.Web.Http.Results;
using CsvHelper;
using EMSPR.DALFactory;

namespace SPR.WebAPI.Controllers
{
public partial class OrderController : BaseApiController
    {

        /// <summary>
        /// 订单查询HISTORY
        /// </summary>
        [HttpPost]
        public string Post_SearchViewHis(dynamic obj)
        {

            // PageParam carries sortItem and sortType for the ORDER BY below, and the same object
            // is passed to the paged query and returned with the rows.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());


            StringBuilder strSql = new StringBuilder();
            StringBuilder sortSql = new StringBuilder();
            V_User_Info admin = currentUserInfo.GetUserInfo();
            // The role match lower-cases Role_Mark, so "Admin" and "ADMIN" both count as admin.
            List<Auth_Role> authrole = (from u in currentUserInfo.GetAuthRoleOrg() where u.Role_Mark.ToLower()=="admin" select u).ToList();

            //query param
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

            List<SqlParameter> sqlParmeter = new List<SqlParameter>();
            string strStates = string.Empty;

            // A negative user ID gets the same full view as an admin-role holder, even with no
            // role rows.
            if (authrole.Count>0 || admin.ID<0)
            {
                // The CASE maps status codes 1, 2, 4 and 0 to labels and gives NULL for any other
                // code. "where 1=1" lets every later condition start with " and" and chain on
                // unchanged.
                strStates = " select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end   OrderStatus,* from V_Order_Info_His  where 1=1 and  status!='0' ";
            }
            else
            {
                // Others get the same list with no rows.
                strStates = " select * from V_Order_Info_His where 1=0 ";
            }

            // Every filter follows one rule: it is added only when its value is non-null and
            // non-empty, and it always adds its SQL text and its parameter together, so names in
            // the text and the list stay in step.
            if (!string.IsNullOrEmpty(Org1))
            {
                strSql.Append(" and Org1=@org1");
                sqlParmeter.Add(new SqlParameter("@org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                strSql.Append(" and Org2=@org2");
                sqlParmeter.Add(new SqlParameter("@org2", Org2));
            }

            if (!string.IsNullOrEmpty(Offer_Type))
            {
                strSql.Append(" and Category = @Offer_Type ");
                sqlParmeter.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }

            if (!string.IsNullOrEmpty(Project_Name))
            {
                strSql.Append(" and Project_Name like @Project_Name ");
                // The value is wrapped for substring matching, so "abc" becomes "%abc%" and
                // matches any Project_Name containing abc.
                sqlParmeter.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));

            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                strSql.Append(" and Project_Id = @Project_No ");
                sqlParmeter.Add(new SqlParameter("@Project_No", Project_No));

            }

            if (!string.IsNullOrEmpty(Offer_No))
            {
                strSql.Append(" and Order_NO like @Offer_No ");
                sqlParmeter.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));

            }

            if (!string.IsNullOrEmpty(Branch))
            {
                strSql.Append(" and Level_4_Code = @Branch ");
                sqlParmeter.Add(new SqlParameter("@Branch", Branch));

            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into yyyy-mm-dd text, so the bound must be in that
                // form for the text comparison to hold. Dropping the time makes both bounds cover
                // whole days: equal start and end values match every row created on that day.
                strSql.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                sqlParmeter.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));

            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                strSql.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                sqlParmeter.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));

            }
           

            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                strSql.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                sqlParmeter.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));

            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // The FullTextSql fragment is appended as is, and @FullText is supplied with the
                // value wrapped in % for substring matching.
                strSql.Append(FullTextSql);
                sqlParmeter.Add(new SqlParameter("@FullText", "%" + FullText + "%"));

            }

          

            if (!string.IsNullOrEmpty(Process_End_DateS))
            {
                // Unlike the submit dates, Process_End_Date is compared as stored, with no
                // conversion to a day.
                strSql.Append(" and Process_End_Date >= @Process_End_DateS ");
                sqlParmeter.Add(new SqlParameter("@Process_End_DateS", Process_End_DateS));

            }
            if (!string.IsNullOrEmpty(Process_End_Date))
            {
                strSql.Append(" and Process_End_Date <= @Process_End_Date ");
                sqlParmeter.Add(new SqlParameter("@Process_End_Date", Process_End_Date));

            }
            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                strSql.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                sqlParmeter.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));

            }
            if (!string.IsNullOrEmpty(Application))
            {
                strSql.Append(" and Application = @Application ");
                sqlParmeter.Add(new SqlParameter("@Application", Application));

            }
            if (!string.IsNullOrEmpty(Region))
            {
                strSql.Append(" and region_id = @Region ");
                sqlParmeter.Add(new SqlParameter("@Region", Region));

            }
            if (!string.IsNullOrEmpty(Office))
            {
                strSql.Append(" and main_office_Id = @Office ");
                sqlParmeter.Add(new SqlParameter("@Office", Office));

            }

            if (!string.IsNullOrEmpty(Sales_Name))
            {
                strSql.Append(" and Applicant = @Sales_Name ");
                sqlParmeter.Add(new SqlParameter("@Sales_Name", Sales_Name));

            }

            if (!string.IsNullOrEmpty(Customer_No))
            {
                strSql.Append(" and Customer_No = @Customer_No ");
                sqlParmeter.Add(new SqlParameter("@Customer_No", Customer_No));

            }

            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                strSql.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                sqlParmeter.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));

            }
            // This narrows within the rows the base query already allows; for admins, status '0'
            // is excluded before this filter applies.
            if (!string.IsNullOrEmpty(Status))
            {
                strSql.Append(" and Status = @Status ");
                sqlParmeter.Add(new SqlParameter("@Status", Status));

            }
           

            // Only an IsGroup that is present and false adds the applicant restriction; a null or
            // true IsGroup leaves the rows unrestricted.
            if (admin.IsGroup.HasValue)
            {
                if (admin.IsGroup.ToString().ToLower().Equals("false"))
                {
                    strSql.Append(" and applicant=@Login_ID ");
                    // A null Login_ID is replaced by an empty string, so the parameter always
                    // carries a value.
                    sqlParmeter.Add(new SqlParameter("@Login_ID", (object)admin.Login_ID ?? string.Empty));
                }
            }

            if (string.IsNullOrEmpty(PageParam.sortItem))

            {
                // With no sort requested, the newest ids come first.
                sortSql.Append(" order by id desc ");
            }
            else
            {
                Proc_Order pro_order = new Proc_Order();
                // The sort column must match a public instance property of Proc_Order, ignoring
                // case. For example, "project_name" passes if Proc_Order has Project_Name, and the
                // text is then used as typed. A name with no matching property leaves sortSql
                // empty.
                if (pro_order.GetType().GetProperty(PageParam.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance) == null)
                {

                }
                else
                {
                    // Only "asc", in any case, sorts ascending; any other sortType sorts
                    // descending.
                    if (PageParam.sortType.ToLower() == "asc")
                    {
                        sortSql.Append(" order by " + PageParam.sortItem + " ");
                    }
                    else
                    {
                        sortSql.Append(" order by " + PageParam.sortItem + " desc ");
                    }
                }
                
            }


            pc.ExecuteNonQuery("exec Sync_OrderTechStatus");

            // The select text and the sort text are passed separately with PageParam and the
            // collected parameters. In the "where 1=0" case the appended filters still bind their
            // parameters, but no row can match.
            DataTable dt = pc.ExecuteSkipDataTable(strStates + strSql.ToString(), sortSql.ToString(), PageParam, "", sqlParmeter.ToArray());

            datenew = new h<DataTable, PageInfo>(dt, PageParam);

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        }
        }
