/*
 * Serves a POST endpoint that lists distribution quotation orders from V_PabOrder_Info and returns
 * them as JSON. It reads paging info and search fields from the dynamic request and picks a base
 * query by the caller's role. It then appends optional filters, each with a matching SQL
 * parameter, builds an order clause, and passes query, order and page info to
 * pc.ExecuteSkipDataTable.
 */
using EMSPR.Model;
using Newtonsoft.Json;
using Spire.Xls;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// 获取分销报价单列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_Dis_SearchView(dynamic obj)
        {

            #region 数据存储

            // PageParam arrives as JSON text and is deserialized into PageInfo; the search fields
            // are read from ItemParam by dynamic member access.
            PageInfo pagelist = JsonConvert.DeserializeObject<PageInfo>(Convert.ToString(obj.PageParam));
            string Project_Name = Convert.ToString(obj.ItemParam.Project_Name);
            string Req_NO = Convert.ToString(obj.ItemParam.Req_NO);
            string Submit_Date_Start = Convert.ToString(obj.ItemParam.Submit_Date_Start);
            string Submit_Date_End = Convert.ToString(obj.ItemParam.Submit_Date_End);
            string Status = Convert.ToString(obj.ItemParam.Status);

            string Dis_Name = Convert.ToString(obj.ItemParam.Dis_Name);
            string Pab_Name = Convert.ToString(obj.ItemParam.Pab_Name);

            string FullText = Convert.ToString(obj.ItemParam.FullText);

            //sql生成动态语句
            StringBuilder strWhereSql = new StringBuilder();
            StringBuilder strOrderSql = new StringBuilder();

            List<System.Data.SqlClient.SqlParameter> listSql = new List<System.Data.SqlClient.SqlParameter>();

            #endregion

            #region 当前服务用户

            /*根据用户id查询是否是admin账号
             * 是放开权限 不是加上分销商权限
            */

            V_User_Info cur_user = currentUserInfo.GetUserInfo();
            // The caller counts as admin when any of their roles has a Role_Mark equal to "admin",
            // ignoring case.
            List<Auth_Role> authRoleInfo = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // Non-admins only see their own dealer number and branch code, and never orders with
            // Status 0.
            string strSql = "select * from V_PabOrder_Info  where Status!=0 and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code";

            //如果是admin账户或 id小于0 可以查看所有分销商的订单
            if (authRoleInfo.Count > 0 || cur_user.ID < 0)
            {
                // Admins and users with a negative ID get every order, including Status 0 rows,
                // and no parameters are added.
                strSql = " select * from V_PabOrder_Info  where 1=1  ";

            }
            else
            {

                listSql.Add(new System.Data.SqlClient.SqlParameter("@Dis_NO", cur_user.Customer_NO));
                //如果是分公司 只能看自己分公司的订单
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Sold_To_Branch_Code", string.IsNullOrEmpty(cur_user.Sold_To_Branch_Code) ? "" : cur_user.Sold_To_Branch_Code));
                // Users who are not a group are further limited to their own sub-customer name, or
                // "" when it is null.
                if (cur_user.IsGroup == false)
                {
                    strSql += " and Company_Name =@Company_Name";
                    listSql.Add(new System.Data.SqlClient.SqlParameter("@Company_Name", (object)cur_user.Sub_Customer_Name ?? ""));
                }
            }
            #endregion



            // Every filter fragment starts with " and ", so each one depends on the base query
            // already having a where clause. LIKE filters wrap the input in %, so "abc" becomes
            // "%abc%" and matches any substring.
            if (!string.IsNullOrEmpty(Project_Name))
            {

                strWhereSql.Append(" and Project_Name like @Project_Name ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Req_NO))
            {
                strWhereSql.Append(" and Req_NO like @Req_NO ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Req_NO", "%" + Req_NO + "%"));
            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 renders Created_Date as year-month-day text, so the bounds compare as
                // strings, and a bound in the same form includes that whole day.
                strWhereSql.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                strWhereSql.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_End", Submit_Date_End));
            }

            if (!string.IsNullOrEmpty(Status))
            {
                // Status is matched exactly against the display name StatusName, not the numeric
                // Status column.
                strWhereSql.Append(" and StatusName = @Status ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Status", Status));
            }

            if (!string.IsNullOrEmpty(Dis_Name))
            {
                strWhereSql.Append(" and Dis_Name like @Dis_Name ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Dis_Name", "%" + Dis_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Pab_Name))
            {

                strWhereSql.Append(" and Pab_Name like @Pab_Name ");
                listSql.Add(new System.Data.SqlClient.SqlParameter("@Pab_Name", "%" + Pab_Name + "%"));

            }

            // Without a sort field, orders sort by Top_Date_Dis, then by Modified_Date, both
            // descending.
            if (string.IsNullOrEmpty(pagelist.sortItem))
            {
                //按置顶时间、修改时间排倒序
                strOrderSql.Append(" order by Top_Date_Dis DESC, Modified_Date desc ");
            }
            else
            {
                //验证是否包含此字段  反射判断
                Proc_Pab_Order mod = new Proc_Pab_Order();
                // sortItem is inserted into the SQL text only when it names a public instance
                // property of Proc_Pab_Order, ignoring case; otherwise no order clause is added at
                // all.
                if (mod.GetType().GetProperty(pagelist.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) != null)
                {
                    // Any sortType other than "asc", in any case, sorts descending.
                    if (pagelist.sortType.ToLower() == "asc")
                    {
                        //升序
                        strOrderSql.Append(" order by " + pagelist.sortItem + " ");
                    }
                    else
                    {
                        //降序
                        strOrderSql.Append(" order by " + pagelist.sortItem + " desc ");
                    }
                }
            }

            // The filters go in the query text and the order clause goes in its own argument;
            // every parameter collected above is passed as one array.
            DataTable dt = pc.ExecuteSkipDataTable(strSql + strWhereSql, strOrderSql.ToString(), pagelist, "", listSql.ToArray());

            // The table and the page info are wrapped into datenew, which becomes the response
            // data.
            datenew = new h<DataTable, PageInfo>(dt, pagelist);




            // The response always reports success true, together with the inherited message and
            // status values.
            return APIResult.ResponseJson(true, message, status, datenew);


        }





    }





}
