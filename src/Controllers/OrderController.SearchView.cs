/*
 * Runs a paged order search: it reads paging and filter values from the posted JSON, builds one
 * parameterized SQL query over V_Order_Info, and returns a page of rows plus the paging info as a
 * JSON result. Visibility is decided first. Admins, and users whose ID is negative, see every
 * order. Everyone else sees orders tied to them by creator, customer, key account, role lists or
 * their Base_View_Management scope, with drafts left out. Optional filters are then ANDed on and a
 * sort column is chosen, and BuildViewScopeInList puts scope parameters into the same list the
 * query runs with.
 */
using EMSPR.Common;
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
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        /// <summary>
        /// PageParam becomes a PageInfo and the filters come from ItemParam. A filter that is null
        /// or empty adds no condition, so an empty ItemParam returns every visible order. Order_No
        /// is read from ItemParam.Offer_No.
        /// </summary>
        [HttpPost]
        public string Post_SearchView(dynamic obj)
        {
            PageInfo p = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder strWhere = new StringBuilder();
            StringBuilder sortType = new StringBuilder();
            var userInfo = currentUserInfo.GetUserInfo();
            // A user counts as admin when any auth role's Role_Mark equals "admin" ignoring case;
            // only the count is used below.
            var AdminRole = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            string Offer_Type = obj.ItemParam.Offer_Type;
            string Project_Name = obj.ItemParam.Project_Name;
            string Project_No = obj.ItemParam.Project_No;
            string Office = obj.ItemParam.Office;
            string Order_No = obj.ItemParam.Offer_No;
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
            string Org1= obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            // SelectParams gathers every parameter for the final query, from the scope and from
            // the filters, so all names must be distinct.
            List<SqlParameter> SelectParams = new List<SqlParameter>();
            //如果登录人是admin角色，具有全部权限
            var sql = " select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end  OrderStatus,a.* from V_Order_Info a left join (select ka_no,OfferSales from Base_KeyAccount with (nolock)) b on a.Key_Account_Name=b.KA_No  where ((Created_By=@Created_By or (customer_no=@Customer_NO and applicantType=2) or b.OfferSales=@OfferSales) or ','+Coordinator+',' like @Coordinator or ','+CoC+',' like @CoC or ','+BDM+',' like @BDM or ','+BD_TL+',' like @BD_TL or ','+SM+',' like @SM or ','+GM+',' like @GM or ','+ApplicantManager+',' like @ApplicantManager ";
            // The non-admin query above leaves one parenthesis of its WHERE open so the scope
            // block can add an OR branch before closing it. The admin query uses where 1=1 so
            // filters append the same way. Its CASE labels status 0, 1, 2 and 4; any other status
            // gives a NULL OrderStatus.
            if (AdminRole.Count > 0 || userInfo.ID < 0)
            {
                sql = " select case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end   OrderStatus,* from V_Order_Info  where 1=1  ";
            }
            else
            {
                // These bind the three direct matches: creator ID, customer number when
                // applicantType is 2, and the OfferSales of the key account joined from
                // Base_KeyAccount, with a null login bound as an empty string.
                SelectParams.Add(new SqlParameter("@Created_By", userInfo.ID));
                SelectParams.Add(new SqlParameter("@Customer_NO", userInfo.Customer_NO));
                SelectParams.Add(new SqlParameter("@OfferSales", userInfo.Login_ID ?? ""));
                // The role columns are matched as comma-separated lists: a column matches only when
                // one of its entries equals the login; an empty login matches none.
                object rolePattern = string.IsNullOrEmpty(userInfo.Login_ID) ? (object)DBNull.Value : "%," + userInfo.Login_ID + ",%";
                SelectParams.Add(new SqlParameter("@Coordinator", rolePattern));
                SelectParams.Add(new SqlParameter("@CoC", rolePattern));
                SelectParams.Add(new SqlParameter("@BDM", rolePattern));
                SelectParams.Add(new SqlParameter("@BD_TL", rolePattern));
                SelectParams.Add(new SqlParameter("@SM", rolePattern));
                SelectParams.Add(new SqlParameter("@GM", rolePattern));
                SelectParams.Add(new SqlParameter("@ApplicantManager", rolePattern));
            }
            StringBuilder totalwhere = new StringBuilder();
            // Only non-admins get a scope; this is the admin test above inverted. The user_id
            // literal is formatted in with single quotes doubled.
            if (AdminRole.Count <= 0 && userInfo.ID >= 0)
            {
                //查看该用户是否存在
                List<EMSPR.Model.Base_View_Management> vbms = pc.ExecuteList<EMSPR.Model.Base_View_Management>(string.Format(" select * from Base_View_Management  where user_id= '{0}' ", (userInfo.Login_ID ?? "").Replace("'", "''")));
                // With no Base_View_Management rows, totalwhere stays empty and only the direct
                // matches apply.
                if (vbms.Count > 0)
                {
                    //查询是否存在1P  大类单类
                    string[] spr = string.Join(",", vbms.Select(m => m.SPR_Type).Distinct().ToList()).Split(',');
                    //区域
                    string[] region = string.Join(",", vbms.Select(m => m.Region).Distinct().ToList()).Split(',');
                    //办事处
                    string[] office = string.Join(",", vbms.Select(m => m.Main_Office).Distinct().ToList()).Split(',');
                    //组织
                    string[] branch = string.Join(",", vbms.Select(m => m.Branch).Distinct().ToList()).Split(',');
                    //KA
                    string[] soldto = string.Join(",", vbms.Select(m => m.Sold_To).Distinct().ToList()).Split(',');

                    // Each dimension's distinct values are joined with commas and split again. One
                    // row with "A,B" and another with "B" give ["A","B","B"], and duplicates are
                    // harmless inside IN. A lone null or empty value yields [""], which adds no
                    // condition. Split never returns an empty array, so the Length tests always
                    // pass.
                    if (spr.Length > 0)
                    {
                        // Category values get a plain substring rewrite, "0008" to "0003" and
                        // "0009" to "0005", before binding. spr is still passed as the source, so
                        // the empty check sees the raw values.
                        string[] category = spr.Select(s => s.Replace("0008", "0003").Replace("0009", "0005")).ToArray();
                        string strsprid = BuildViewScopeInList(spr, category, "vmCategory", SelectParams);
                        if (strsprid != "")
                        {
                            // Conditions from different dimensions are ANDed, so a scoped row must
                            // satisfy every dimension at once, for example both an allowed region
                            // and an allowed office.
                            totalwhere.Append(" and Category in ( " + strsprid + " ) ");
                        }
                    }
                    if (region.Length > 0)
                    {
                        string strsprid = BuildViewScopeInList(region, region, "vmRegion", SelectParams);
                        if (strsprid != "")
                        {
                            totalwhere.Append(" and region_id in ( " + strsprid + " ) ");
                        }
                    }
                    if (office.Length > 0)
                    {
                        string strsprid = BuildViewScopeInList(office, office, "vmOffice", SelectParams);
                        if (strsprid != "")
                        {
                            totalwhere.Append(" and main_office_Id in ( " + strsprid + " ) ");
                        }
                    }
                    if (branch.Length > 0)
                    {
                        string strsprid = BuildViewScopeInList(branch, branch, "vmBranch", SelectParams);
                        if (strsprid != "")
                        {
                            totalwhere.Append(" and Level_4_Code in ( " + strsprid + " ) ");
                        }
                    }
                    if (soldto.Length > 0)
                    {
                        string strsprid = BuildViewScopeInList(soldto, soldto, "vmSoldTo", SelectParams);
                        if (strsprid != "")
                        {
                            totalwhere.Append(" and Customer_No in ( " + strsprid + " ) ");
                        }
                    }
                }
                // The scope is ORed with the direct matches, then the outer parenthesis closes and
                // status '0' rows are excluded. Admins keep those rows unless a Status filter
                // removes them.
                if (!string.IsNullOrEmpty(totalwhere.ToString()))
                {
                    sql = sql + " or (1=1 " + totalwhere + ")) and status!='0'";
                }
                else
                {
                    sql = sql + ") and status!='0'";
                }
            }
            // Each filter below ANDs one condition onto strWhere. strWhere follows the visibility
            // clause, so it narrows admin and non-admin results alike.
            if (!string.IsNullOrEmpty(Org1))
            {
                strWhere.Append(" and Org1=@org1");
                SelectParams.Add(new SqlParameter("@org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                strWhere.Append(" and Org2=@org2");
                SelectParams.Add(new SqlParameter("@org2", Org2));
            }
            if (!string.IsNullOrEmpty(Offer_Type))
            {
                strWhere.Append(" and Category = @Offer_Type ");
                SelectParams.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                // LIKE filters wrap the value in % for a contains match. Any % or _ the user types
                // keeps its LIKE meaning.
                strWhere.Append(" and Project_Name like @Project_Name ");
                SelectParams.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Project_No))
            {
                strWhere.Append(" and Project_Id = @Project_No ");
                SelectParams.Add(new SqlParameter("@Project_No", Project_No ));
            }
            if (!string.IsNullOrEmpty(Order_No))
            {
                strWhere.Append(" and Order_NO like @Order_No ");
                SelectParams.Add(new SqlParameter("@Order_No", "%" + Order_No + "%"));
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                strWhere.Append(" and Level_4_Code = @Branch ");
                SelectParams.Add(new SqlParameter("@Branch", Branch));
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // created_date is turned into yyyy-mm-dd text by style 23 and compared as a
                // string, so the bound value orders correctly only in that same zero-padded
                // year-month-day form.
                strWhere.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                SelectParams.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                strWhere.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                SelectParams.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                strWhere.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                SelectParams.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // FullTextSql is appended unchanged; the @FullText parameter it can refer to holds
                // the text wrapped in %.
                strWhere.Append(FullTextSql);
                SelectParams.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }
            //结案日期  
            if (!string.IsNullOrEmpty(Process_End_DateS))
            {
                // Unlike the submit dates, these bounds compare against the column itself rather
                // than a converted text form.
                strWhere.Append(" and Process_End_Date >= @Process_End_DateS ");
                SelectParams.Add(new SqlParameter("@Process_End_DateS", Process_End_DateS));
            }
            if (!string.IsNullOrEmpty(Process_End_Date))
            {
                strWhere.Append(" and Process_End_Date <= @Process_End_Date ");
                SelectParams.Add(new SqlParameter("@Process_End_Date", Process_End_Date));
            }
            //需求类型
            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                strWhere.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                SelectParams.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(Application))
            {
                strWhere.Append(" and Application = @Application ");
                SelectParams.Add(new SqlParameter("@Application", Application));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                strWhere.Append(" and region_id = @Region ");
                SelectParams.Add(new SqlParameter("@Region",Region ));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                strWhere.Append(" and main_office_Id = @Office ");
                SelectParams.Add(new SqlParameter("@Office", Office));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                strWhere.Append(" and Applicant = @Sales_Name ");
                SelectParams.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }
            if (!string.IsNullOrEmpty(Customer_No))
            {
                strWhere.Append(" and Customer_No = @Customer_No ");
                SelectParams.Add(new SqlParameter("@Customer_No", Customer_No));
            }
            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                strWhere.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                SelectParams.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                strWhere.Append(" and Status = @Status ");
                SelectParams.Add(new SqlParameter("@Status", Status));
            }
            //判断是否部门管理员
            if (userInfo.IsGroup!=null)
            {
                // When IsGroup is set and its text is "false" in any case, results are further
                // limited to orders whose applicant is the login, on top of all other conditions.
                // A null IsGroup adds nothing.
                if (userInfo.IsGroup.ToString().ToLower().Equals("false"))
                {
                    strWhere.Append(" and applicant=@Login_Applicant ");
                    SelectParams.Add(new SqlParameter("@Login_Applicant", userInfo.Login_ID ?? ""));
                }
            }
            
            //默认初始按id排序
            if (string.IsNullOrEmpty(p.sortItem))
            {
                // With no sort item given, the newest id comes first.
                sortType.Append(" order by id desc ");
            }
            else
            {
                Proc_Order model = new Proc_Order();
                // A sort column is used only if Proc_Order has a public instance property of that
                // name, matched ignoring case, so only property names reach ORDER BY. With no
                // match, sortType stays empty.
                if (model.GetType().GetProperty(p.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // Only "asc", in any case, sorts ascending; every other value sorts
                    // descending.
                    if (p.sortType.ToLower() == "asc")
                    {
                        sortType.Append(" order by " + p.sortItem + " ");
                    }
                    else
                    {
                        sortType.Append(" order by " + p.sortItem + " desc ");
                    }
                }
            }
            // The stored procedure Sync_OrderTechStatus runs on every search, before the page is
            // read.
            pc.ExecuteNonQuery("exec Sync_OrderTechStatus");
            // The visibility SQL and filters go in as one text with the ORDER BY passed
            // separately, and the PageInfo tells ExecuteSkipDataTable which page to read.
            DataTable dt = pc.ExecuteSkipDataTable(sql + strWhere, sortType.ToString(), p, "", SelectParams.ToArray());

            // The page of rows and its PageInfo are paired in datenew and returned with the
            // class's message and status values.
            datenew = new h<DataTable, PageInfo>(dt, p);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        private static string BuildViewScopeInList(string[] source, string[] values, string prefix, List<SqlParameter> parameters)
        {
            // [""] is what Split gives for an empty join, meaning the dimension has no value, so
            // "" is returned and nothing is bound. Longer arrays are bound whole, empty entries
            // included.
            if (source.Length == 1 && source[0] == "")
            {
                return "";
            }
            List<string> names = new List<string>();
            for (int i = 0; i < values.Length; i++)
            {
                string name = "@" + prefix + i;
                names.Add(name);
                parameters.Add(new SqlParameter(name, values[i]));
            }
            return string.Join(",", names);
        }
    }
}
