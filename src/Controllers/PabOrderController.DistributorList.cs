/*
 * Serves a POST that lists rows of V_Pab_Distributor_List as one page. Paging and sort settings
 * come from obj.PageParam and filter values from obj.ItemParam. Each non-empty filter adds one
 * condition and one matching SqlParameter. The base query, filters, sort clause, page and
 * parameters go to pc.ExecuteSkipDataTable. The resulting table and the page object are returned
 * through APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using HttpContext = System.Web.HttpContext;
using System.Web.Http;
using System.Web.Mvc;
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// PabOrderController类用来处理PAB订单
    /// </summary>
    public partial class PabOrderController : BaseApiController
    {
        #region PAB清单查询

        /// <summary>
        /// PAB清单查询列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public string Post_Pab_Distributor_List(dynamic obj)
        {
            #region 数据获取，组合SQL语句

            // PageParam is re-serialized with ToString and then deserialized, so it must be a JSON
            // object that matches PageInfo.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sortWhere = new StringBuilder();
            string PAB_NAME = obj.ItemParam.PAB_NAME;
            string PAB_NO = obj.ItemParam.PAB_NO;
            string Dis_NAME = obj.ItemParam.Dis_NAME;
            string Dis_NO = obj.ItemParam.Dis_NO;
            string Is_valid = obj.ItemParam.Is_valid;
            string Is_3PA = obj.ItemParam.Is_3PA;
            string Sold_To_Branch_Code = obj.ItemParam.Sold_To_Branch_Code;
            string IsGroup = obj.ItemParam.IsGroup;
            List<SqlParameter> parameters = new List<SqlParameter>();
            // "1=1" lets every filter below start with " and ", whichever of them are present.
            string sql = "select * from V_Pab_Distributor_List  where 1=1 ";

            if (!string.IsNullOrEmpty(PAB_NAME))
            {
                sbWhere.Append(" and PAB_NAME like @PAB_NAME ");
                // The value is wrapped in % wildcards, so "abc" becomes "%abc%" and matches any
                // PAB_NAME that contains abc. User text only reaches the query through the
                // parameter.
                parameters.Add(new SqlParameter("@PAB_NAME", "%" + PAB_NAME + "%"));
            }
            if (!string.IsNullOrEmpty(PAB_NO))
            {
                sbWhere.Append(" and PAB_NO like @PAB_NO ");
                parameters.Add(new SqlParameter("@PAB_NO", "%" + PAB_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Dis_NAME))
            {
                sbWhere.Append(" and Dis_NAME like @Dis_NAME ");
                parameters.Add(new SqlParameter("@Dis_NAME", "%" + Dis_NAME + "%"));
            }
            if (!string.IsNullOrEmpty(Dis_NO))
            {
                sbWhere.Append(" and Dis_NO like @Dis_NO ");
                parameters.Add(new SqlParameter("@Dis_NO", "%" + Dis_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Is_valid))
            {
                // bool.Parse accepts only "true" or "false" in any letter case, ignoring
                // surrounding spaces. A value such as "1" throws a FormatException, and the
                // request fails.
                bool Is_valid_new = bool.Parse(Is_valid);
                sbWhere.Append(" and Is_valid = @Is_valid ");
                parameters.Add(new SqlParameter("@Is_valid", Is_valid_new));
            }
            if (!string.IsNullOrEmpty(Is_3PA))
            {
                bool Is_3PA_new = bool.Parse(Is_3PA);
                sbWhere.Append(" and Is_3PA = @Is_3PA ");
                parameters.Add(new SqlParameter("@Is_3PA", Is_3PA_new));
            }
            if (!string.IsNullOrEmpty(Sold_To_Branch_Code))
            {
                sbWhere.Append(" and Sold_To_Branch_Code like @Sold_To_Branch_Code ");
                parameters.Add(new SqlParameter("@Sold_To_Branch_Code", "%" + Sold_To_Branch_Code + "%"));
            }
            if (!string.IsNullOrEmpty(IsGroup))
            {
                bool IsGroup_new = bool.Parse(IsGroup);
                sbWhere.Append(" and IsGroup = @IsGroup ");
                parameters.Add(new SqlParameter("@IsGroup", IsGroup_new));
            }
            // When no sort column is given, rows are ordered by PAB_NO.
            if (string.IsNullOrEmpty(page.sortItem))
            {
                sortWhere.Append(" order by PAB_NO ");
            }
            else
            {
                Proc_Pab_Order model = new Proc_Pab_Order();
                // The column name is matched case-insensitively against the public instance
                // properties of Proc_Pab_Order. If no property matches, sortWhere stays empty and
                // no ORDER BY is added.
                PropertyInfo Item = model.GetType().GetProperty(page.sortItem, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
                if (Item != null)
                {
                    // Only "asc", in any letter case, sorts ascending. Any other sortType sorts
                    // descending.
                    if (page.sortType.ToLower() == "asc")
                    {
                        // page.sortItem is joined into the SQL text exactly as the client sent it.
                        // The property lookup above is what limits it to a known name.
                        sortWhere.Append(" order by " + page.sortItem + " ");
                    }
                    else
                    {
                        sortWhere.Append(" order by " + page.sortItem + " desc ");
                    }
                }
            }

            #endregion
            #region PAB清单查询列表

            // The filtered query and the sort clause are passed as separate arguments, together
            // with page and the collected parameters.
            DataTable table = pc.ExecuteSkipDataTable(sql + sbWhere, sortWhere.ToString(), page, "", parameters.ToArray());

            #endregion
            #region 返回的结果集组包

            // The page object is sent back with the table, so the client receives the paging
            // settings used for this query.
            datenew = new { table = table, pageInfo = page };

            #endregion

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion
    }
}
