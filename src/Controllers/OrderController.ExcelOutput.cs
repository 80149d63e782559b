/*
 * Exports the order list to an Excel file for download. Filter values come from obj.ItemParam and
 * sort settings from obj.PageParam. The caller's roles pick one of three base SELECT statements.
 * Unless the caller is an admin or has a negative ID, the organisation scopes stored for their
 * login widen the match. Each non-empty filter then appends an " and ..." clause, with its
 * SqlParameter collected in varsList. The resulting table is written to disk by ExcelHelper and
 * streamed back as an attachment.
 */
using CsvHelper;
using EMSPR.Common;
using EMSPR.Model;
using log4net;
using Newtonsoft.Json;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {

        /// <summary>
        /// Excel导出
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public System.Net.Http.HttpResponseMessage Post_OrderExcelOutput(dynamic obj)
        {
            // PageParam is only read for sortItem and sortType here.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            StringBuilder strSql = new StringBuilder();

            StringBuilder orderbyStr = new StringBuilder();

            // The admin test compares Role_Mark case-insensitively, so "Admin" or "ADMIN" also
            // counts.
            var user = currentUserInfo.GetUserInfo();
            List<Auth_Role> gsa = currentUserInfo.GetAuthRoleOrg();
            var adminList = gsa.Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string v_OfferType = obj.ItemParam.Offer_Type;
            string v_Project_Name = obj.ItemParam.Project_Name;
            string v_Project_No = obj.ItemParam.Project_No;
            string v_Office = obj.ItemParam.Office;
            string v_SONo = obj.ItemParam.Offer_No;
            string v_Branch = obj.ItemParam.Branch;
            string v_SubmitDateS = obj.ItemParam.Submit_Date_Start;
            string v_SubmitDateE = obj.ItemParam.Submit_Date_End;
            string v_SpecialAgreeNo = obj.ItemParam.Special_Agreement_No;
            string v_FullText = obj.ItemParam.FullText;
            string v_ProcessEndDateS = obj.ItemParam.Process_End_Date_Start;
            string v_ProcessEndDate = obj.ItemParam.Process_End_Date_End;
            string v_Requester_Type = obj.ItemParam.Order_Requet_Type;
            string v_Application = obj.ItemParam.Application_Type;
            string v_Region = obj.ItemParam.Region;
            string v_Sales_Name = obj.ItemParam.Sales_Name;
            string v_Customer_No = obj.ItemParam.Customer_No;
            string v_Sold_To_Name_CN = obj.ItemParam.Sold_To_Name_CN;
            string v_Status = obj.ItemParam.Status;
            string v_Org1 = obj.ItemParam.Org1;
            string v_Org2 = obj.ItemParam.Org2;

            // This is the default query for ordinary users. It returns an order if the user
            // created it or if their login appears in any of the comma-separated role columns. The
            // WHERE clause opens a parenthesis that the organisation-scope section below must
            // close. DISTINCT is applied over the listed columns. The CASE gives status codes
            // other than 0, 1, 2 and 4 a NULL OrderStatus.
            string wheresql = @" select DISTINCT Order_Requet_Type_Name,Category_Name, 
            ApplicationName,SO_No,Order_NO,Offer_No
            ,Project_Id,Project_Name,User_Name_CN,Region_Name,Main_Office_Name,Pab_Name,Customer_No,
            Sold_To_Name_CN,End_User_Name_CN,Currency,Requested_Discount_Off,Final_Discount_Off,Total_Net_Price
            ,Created_Date,
            case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end  OrderStatus
            ,Process_End_Date,Valid_Date from V_Order_Info  where (Created_By=@Created_By or ','+Coordinator+',' like @Coordinator or ','+CoC+',' like @CoC or ','+BDM+',' like @BDM or ','+BD_TL+',' like @BD_TL or ','+SM+',' like @SM or ','+GM+',' like @GM or ','+ApplicantManager+',' like @ApplicantManager ";
            List<SqlParameter> varsList = new List<SqlParameter>();

            // Admins and callers with a negative ID get an unrestricted "where 1=1" with no open
            // parenthesis. The organisation section's guard is the exact inverse of this test, so
            // nothing is left to close.
            if (adminList.Count > 0 || user.ID < 0)
                wheresql = @" select DISTINCT Order_Requet_Type_Name,Category_Name, 
            ApplicationName,SO_No,Order_NO,Offer_No
            ,Project_Id,Project_Name,User_Name_CN,Region_Name,Main_Office_Name,Pab_Name,Customer_No,
            Sold_To_Name_CN,End_User_Name_CN,Currency,Requested_Discount_Off,Final_Discount_Off,Total_Net_Price
            ,Created_Date,
            case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end  OrderStatus
            ,Process_End_Date,Valid_Date from V_Order_Info  where 1=1 ";
            else if (gsa.ToList().Where(u => u.Role_Mark.ToUpper() == "BDM").ToList().Count > 0)
            {
                // BDM users read v_Order_Info_VBZE, which adds SO and OI dates and three sets of
                // sales-split columns. The view is matched on BDM by plain equality rather than as
                // a list, and the parenthesis opened here is also closed by the organisation
                // section.
                StringBuilder bdmsql = new StringBuilder();
                bdmsql.AppendLine("select  DISTINCT Order_Requet_Type_Name,Category_Name, ApplicationName, SO_No, Order_NO, Offer_No, Project_Id, Project_Name, User_Name_CN, Region_Name, Main_Office_Name, Pab_Name, Customer_No,");
                bdmsql.AppendLine("        Sold_To_Name_CN, End_User_Name_CN, Currency, Requested_Discount_Off, Final_Discount_Off, Total_Net_Price, Created_Date, OrderStatus, Process_End_Date, Valid_Date,SO_Date, OI_DATE,销售1区域,");
                bdmsql.AppendLine("        销售1办事处, 销售1VBEZ, 销售1姓名, 销售1比例, 销售2区域, 销售2办事处, 销售2VBEZ, 销售2姓名, 销售2比例, 销售3区域, 销售3办事处, 销售3VBEZ, 销售3姓名, 销售3比例");
                bdmsql.AppendLine("from    v_Order_Info_VBZE");
                bdmsql.AppendLine("where   (BDM=@BDM ");

                wheresql = bdmsql.ToString();
                varsList.Add(new SqlParameter("@BDM", user.Login_ID));
            }
            else {
                // Every role column except Created_By is matched as a comma-separated list: it
                // matches only when one of its entries equals the login ID; an empty login
                // matches none.
                varsList.Add(new SqlParameter("@Created_By", user.ID));
                // For login "u2", Coordinator "u1,u2" becomes ",u1,u2," and matches "%,u2,%".
                // Login "u" would not match, because the pattern needs a comma on both sides.
                object rolePattern = string.IsNullOrEmpty(user.Login_ID) ? (object)DBNull.Value : "%," + user.Login_ID + ",%";
                varsList.Add(new SqlParameter("@Coordinator", rolePattern));
                varsList.Add(new SqlParameter("@CoC", rolePattern));
                varsList.Add(new SqlParameter("@BDM", rolePattern));
                varsList.Add(new SqlParameter("@BD_TL", rolePattern));
                varsList.Add(new SqlParameter("@SM", rolePattern));
                varsList.Add(new SqlParameter("@GM", rolePattern));
                varsList.Add(new SqlParameter("@ApplicantManager", rolePattern));
            }

            #region 根据bdm标示查询出相应的组织机构列表进行授权    组合语句
            // This collects extra visibility rules from Base_View_Management, one "and ... in
            // (...)" clause per scope dimension.
            StringBuilder orgwheresql = new StringBuilder();
            if (adminList.Count <= 0 && user.ID >= 0)
            {
                // Apostrophes in the login are doubled, so the value stays inside the quoted SQL
                // literal.
                var orgbuildlist = pc.ExecuteList<Base_View_Management>(string.Format(" select * from Base_View_Management  where user_id= '{0}' ", (user.Login_ID ?? string.Empty).Replace("'", "''")));
                if (orgbuildlist.Count > 0)
                {
                    //SPRTYPE品类Category code类型PART料件,SERVICE服务
                    //REGION销售区域region_id
                    //MAIN OFFICE办事处main_office_Id
                    //Branch 已覆盖网点cost_center
                    //SOLD TO售达方Customer_No
                    var cs = string.Join(",", orgbuildlist.Select(m => m.SPR_Type).ToList().Distinct().ToList()).Split(',');
                    var qy = string.Join(",", orgbuildlist.Select(m => m.Region).ToList().Distinct().ToList()).Split(',');
                    var bsc = string.Join(",", orgbuildlist.Select(m => m.Main_Office).ToList().Distinct().ToList()).Split(',');
                    var lgw = string.Join(",", orgbuildlist.Select(m => m.Branch).ToList().Distinct().ToList()).Split(',');
                    var dfs = string.Join(",", orgbuildlist.Select(m => m.Sold_To).ToList().Distinct().ToList()).Split(',');

                    // A scope value may itself hold several comma-separated codes, so distinct
                    // values are joined and re-split. For example, rows "A,B" and "B" give
                    // ["A","B","B"]. A repeated code is harmless inside IN.
                    if (cs.Length > 0)
                    {
                        // For three codes the placeholder list becomes "@cs0,@cs1,@cs2", matching
                        // the parameters bound below.
                        var tmp = "";
                        for (int i = 0; i < cs.Length; i++)
                        {
                            tmp += "@cs" + i + ",";
                        }
                        tmp = tmp.TrimEnd(',');
                        // Split always returns at least one element, so this is the real emptiness
                        // check. If every row's value is null or empty, the join gives "" and no
                        // clause is added. An empty entry mixed with real ones, such as "A,", is
                        // still bound as an empty string.
                        if (!(cs.Length == 1 && cs[0] == ""))
                        {
                            for (int i = 0; i < cs.Length; i++)
                            {
                                varsList.Add(new SqlParameter("@cs" + i, cs[i].Replace("0008", "0003")));
                            }

                            // Clauses from different dimensions are ANDed, so a scoped row must
                            // satisfy every dimension that has values.
                            orgwheresql.Append(" and Category in ( " + tmp + " ) ");

                        }

                    }
                    if (qy.Length > 0)
                    {

                        var tmp = "";
                        for (int i = 0; i < qy.Length; i++)
                        {
                            tmp += "@qy" + i + ",";
                        }
                        tmp = tmp.TrimEnd(',');
                        if (!(qy.Length == 1 && qy[0] == ""))
                        {
                            for (int i = 0; i < qy.Length; i++)
                            {
                                varsList.Add(new SqlParameter("@qy" + i, qy[i]));
                            }
                            orgwheresql.Append(" and region_id in ( " + tmp + " ) ");

                        }

                    }
                    if (bsc.Length > 0)
                    {

                        var tmp = "";
                        for (int i = 0; i < bsc.Length; i++)
                        {
                            tmp += "@bsc" + i + ",";
                        }
                        tmp = tmp.TrimEnd(',');
                        if (!(bsc.Length == 1 && bsc[0] == ""))
                        {
                            for (int i = 0; i < bsc.Length; i++)
                            {
                                varsList.Add(new SqlParameter("@bsc" + i, bsc[i]));
                            }
                            orgwheresql.Append(" and main_office_Id in ( " + tmp + " ) ");

                        }
                    }
                    if (lgw.Length > 0)
                    {

                        var tmp = "";
                        for (int i = 0; i < lgw.Length; i++)
                        {
                            tmp += "@lgw" + i + ",";
                        }
                        tmp = tmp.TrimEnd(',');
                        if (!(lgw.Length == 1 && lgw[0] == ""))
                        {
                            for (int i = 0; i < lgw.Length; i++)
                            {
                                varsList.Add(new SqlParameter("@lgw" + i, lgw[i]));
                            }
                            orgwheresql.Append(" and Level_4_Code in ( " + tmp + " ) ");

                        }

                    }
                    if (dfs.Length > 0)
                    {

                        var tmp = "";
                        for (int i = 0; i < dfs.Length; i++)
                        {
                            tmp += "@dfs" + i + ",";
                        }
                        tmp = tmp.TrimEnd(',');
                        if (!(dfs.Length == 1 && dfs[0] == ""))
                        {
                            for (int i = 0; i < dfs.Length; i++)
                            {
                                varsList.Add(new SqlParameter("@dfs" + i, dfs[i]));
                            }
                            orgwheresql.Append(" and Customer_No in ( " + tmp + " ) ");

                        }

                    }

                }
                // Scope rows are offered as an alternative to the role-based match, then the open
                // parenthesis is closed. Drafts are excluded either way. Example: "... or
                // ','+GM+',' like @GM ... or (1=1 and region_id in (@qy0))) and status!='0'".
                if (!string.IsNullOrEmpty(orgwheresql.ToString()))
                {
                    wheresql = wheresql + " or (1=1 " + orgwheresql + ")) and status!='0'";
                }
                else
                {
                    // Without any scope clause, only the parenthesis is closed and drafts are
                    // still excluded.
                    wheresql = wheresql + ") and status!='0'";
                }
            }

            #endregion


            #region 组合 查询语句


            // These filters come after the closed parenthesis, so they narrow the result in all
            // three branches. Each is added only when its input is non-empty.
            if (!string.IsNullOrEmpty(v_Org1))
            {
                strSql.Append(" and Org1=@org1");
                varsList.Add(new SqlParameter("@org1", v_Org1));
            }
            if (!string.IsNullOrEmpty(v_Org2))
            {
                strSql.Append(" and Org2=@org2");
                varsList.Add(new SqlParameter("@org2", v_Org2));
            }

            if (!string.IsNullOrEmpty(v_OfferType))
            {
                strSql.Append(" and Category = @Offer_Type ");
                varsList.Add(new SqlParameter("@Offer_Type", v_OfferType));
            }

            if (!string.IsNullOrEmpty(v_Project_Name))
            {
                strSql.Append(" and Project_Name like @Project_Name ");
                // The value is wrapped in % for a substring match. Any % or _ typed by the user
                // also act as LIKE wildcards.
                varsList.Add(new SqlParameter("@Project_Name", "%" + v_Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(v_Project_No))
            {
                strSql.Append(" and Project_Id = @Project_No ");
                varsList.Add(new SqlParameter("@Project_No", v_Project_No));
            }

            if (!string.IsNullOrEmpty(v_SONo))
            {
                strSql.Append(" and Order_NO like @Order_NO ");
                varsList.Add(new SqlParameter("@Order_NO", "%" + v_SONo + "%"));
            }

            if (!string.IsNullOrEmpty(v_Branch))
            {
                strSql.Append(" and Level_4_Code = @Branch ");
                varsList.Add(new SqlParameter("@Branch", v_Branch));
            }

            if (!string.IsNullOrEmpty(v_SubmitDateS))
            {
                // Style 23 formats created_date as yyyy-mm-dd and the comparison is between
                // strings. The start and end inputs must use that same zero-padded form for string
                // order to match date order.
                strSql.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                varsList.Add(new SqlParameter("@Submit_Date_Start", v_SubmitDateS));
            }

            if (!string.IsNullOrEmpty(v_SubmitDateE))
            {
                strSql.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                varsList.Add(new SqlParameter("@Submit_Date_End", v_SubmitDateE));
            }

            if (!string.IsNullOrEmpty(v_SpecialAgreeNo))
            {
                strSql.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                varsList.Add(new SqlParameter("@Special_Agreement_No", v_SpecialAgreeNo));
            }

            if (!string.IsNullOrEmpty(v_FullText))
            {
                // The @FullText parameter bound here, wrapped in % for substring matching, belongs
                // to the clause held in FullTextSql.
                strSql.Append(FullTextSql);
                varsList.Add(new SqlParameter("@FullText", "%" + v_FullText + "%"));
            }

            if (!string.IsNullOrEmpty(v_ProcessEndDateS))
            {
                // Process_End_Date is compared as its own column type, and SQL Server converts the
                // string parameter to match.
                strSql.Append(" and Process_End_Date >= @Process_End_DateS ");
                varsList.Add(new SqlParameter("@Process_End_DateS", v_ProcessEndDateS));
            }

            if (!string.IsNullOrEmpty(v_ProcessEndDate))
            {
                strSql.Append(" and Process_End_Date <= @Process_End_Date ");
                varsList.Add(new SqlParameter("@Process_End_Date", v_ProcessEndDate));
            }

            if (!string.IsNullOrEmpty(v_Requester_Type))
            {
                strSql.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                varsList.Add(new SqlParameter("@Order_Requet_Type", v_Requester_Type));
            }

            if (!string.IsNullOrEmpty(v_Application))
            {
                strSql.Append(" and Application = @Application ");
                varsList.Add(new SqlParameter("@Application", v_Application));
            }

            if (!string.IsNullOrEmpty(v_Region))
            {
                strSql.Append(" and region_id = @Region ");
                varsList.Add(new SqlParameter("@Region", v_Region));
            }

            if (!string.IsNullOrEmpty(v_Office))
            {
                strSql.Append(" and main_office_Id = @Office ");
                varsList.Add(new SqlParameter("@Office", v_Office));
            }

            if (!string.IsNullOrEmpty(v_Sales_Name))
            {
                strSql.Append(" and Applicant = @Sales_Name ");
                varsList.Add(new SqlParameter("@Sales_Name", v_Sales_Name));
            }

            if (!string.IsNullOrEmpty(v_Customer_No))
            {
                strSql.Append(" and Customer_No = @Customer_No ");
                varsList.Add(new SqlParameter("@Customer_No", v_Customer_No));
            }

            if (!string.IsNullOrEmpty(v_Sold_To_Name_CN))
            {
                strSql.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                varsList.Add(new SqlParameter("@Sold_To_Name_CN", "%" + v_Sold_To_Name_CN + "%"));
            }

            if (!string.IsNullOrEmpty(v_Status))
            {
                strSql.Append(" and Status = @Status ");
                varsList.Add(new SqlParameter("@Status", v_Status));
            }

            // A user whose IsGroup is explicitly false sees only orders where they are the
            // applicant. A null IsGroup adds no restriction.
            if (user.IsGroup.HasValue)
            {
                if (user.IsGroup.ToString().ToLower().Equals("false"))
                {
                    strSql.Append(" and applicant=@applicant ");
                    // With a null Login_ID the parameter is DBNull, and applicant=NULL matches no
                    // rows.
                    varsList.Add(new SqlParameter("@applicant", (object)user.Login_ID ?? DBNull.Value));
                }
            }
            #endregion

            #region 排序
            // With no sort column requested, ordering falls back to id descending.
            if (string.IsNullOrEmpty(pageInfo.sortItem))
            {
                orderbyStr.Append(" order by id desc ");
            }
            else
            {
                Proc_Order model = new Proc_Order();
                Type t_type = model.GetType();
                // The requested column is accepted only if it names a public instance property of
                // Proc_Order, ignoring case. Any other name adds no ORDER BY text, and this check
                // keeps arbitrary text out of the clause.
                if (t_type.GetProperty(pageInfo.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) != null)
                {
                    // Only "asc", in any letter case, sorts ascending; every other sortType value
                    // sorts descending.
                    if (pageInfo.sortType.ToLower() == "asc")
                    {
                        orderbyStr.Append(" order by " + pageInfo.sortItem + " ");
                    }
                    else
                    {
                        orderbyStr.Append(" order by " + pageInfo.sortItem + " desc ");
                    }

                }
            }
            #endregion

            // The role clause and the filters are concatenated, and varsList supplies every
            // placeholder either of them used.
            DataTable dt = pc.ExecuteDataTable(wheresql + strSql, varsList.ToArray());

            // The name carries a timestamp down to the second. The same name is used for the file
            // on disk and for the download.
            string fileName = "OrderView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelHelper = new ExcelHelper();
            string path = excelHelper.ExportExport(fileName, dt);

            // The file that ExportExport returned is opened by path, so it must exist there. Its
            // stream becomes the response body through StreamContent.
            FileStream fileStream = new FileStream(path, FileMode.Open);

            HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new StreamContent(fileStream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The attachment disposition makes the client save the body under fileName rather than
            // display it.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
            return result;
        }

    }
}
