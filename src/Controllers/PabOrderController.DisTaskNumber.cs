/*
 * Counts order records in V_PabOrder_Info that the logged-in user may act on and returns the count
 * as JSON. Get_PabOrderTaskNumberForDis builds a count query: admins and users with a negative ID
 * get a fixed status filter, and everyone else gets the @Dis_NO and @Sold_To_Branch_Code
 * parameters plus a filter from DisAssignmentSQL. The filter is chosen by role marks and the
 * IsGroup flag. Every filter it returns names both parameters, so they must be added whenever that
 * filter is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Data;
using System.Data.SqlClient;
using EMSPR.IBLL;
using EMSPR.Model;
using SPR.WebAPI.Models;
using System.Web.Mvc;
using EMSPR.Common;
using Newtonsoft.Json;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// 获取分销待办任务
        /// </summary>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        public string Get_PabOrderTaskNumberForDis()
        {
            V_User_Info userInfo = currentUserInfo.GetUserInfo();
            // 当前登录人角色信息
            List<Auth_Role> currentRole = currentUserInfo.GetAuthRoleOrg();
            // Role marks are lowercased before comparing, so "Admin" or "ADMIN" also count as
            // admin.
            List<Auth_Role> adminRole = currentRole.Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            List<SqlParameter> paramList = new List<SqlParameter>();

            string strSql = @"select count(1) from V_PabOrder_Info  where 1=1 ";

            // A negative user ID gets the same unrestricted status filter as an admin.
            if (adminRole.Count > 0 || userInfo.ID < 0)
            {
                strSql = @" select count(1) from V_PabOrder_Info  where 1=1 and status in (1,3,4) ";
            }
            else
            {
                paramList.Add(new SqlParameter("@Dis_NO", userInfo.Customer_NO));
                // A null branch code becomes "", so it matches the ISNULL(Sold_To_Branch_Code,'')
                // comparisons and selects rows whose branch code is null or empty.
                paramList.Add(new SqlParameter("@Sold_To_Branch_Code", string.IsNullOrEmpty(userInfo.Sold_To_Branch_Code) ? "" : userInfo.Sold_To_Branch_Code));
                strSql += DisAssignmentSQL(currentRole, userInfo);
            }
            // count(1) yields a single value, and that value is converted to int.
            int number = Convert.ToInt32(_PabOrderInfoService.ExecuteScalar(strSql, paramList.ToArray()));
            datenew = new ReturnResult<int>(number);
            return APIResult.ResponseJson(true, message, status, datenew);

        }


        /// <summary>
        /// 分销订单查询SQL
        /// </summary>
        /// <param name="userInfo">用户信息</param>
        /// <param name="currentRole">当前角色信息</param>
        /// <returns></returns>
        public string DisAssignmentSQL(List<Auth_Role> currentRole, V_User_Info userInfo)
        {
            string strSql = string.Empty;
            // Single quotes are doubled so the name fits inside the N'...' literal, for example
            // O'Neil becomes O''Neil; a null name becomes an empty string.
            string companyName = (userInfo.Sub_Customer_Name ?? string.Empty).Replace("'", "''");
            // Roles are checked in a fixed order and the first match wins, so a user holding both
            // Dis_BA and Dis_Buyer gets the Dis_BA filter.
            if (currentRole.Any(u => u.Role_Mark.Equals(Dis_BA)))
            {
                if (userInfo.IsGroup == true)
                {
                    // Group users match rows without a branch code in the listed statuses, plus
                    // any status-4 row for their Dis_NO whatever its branch; Company_Name is not
                    // filtered.
                    strSql += " and (( status in (1,3,4,-1) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')='') or (status=4 and Dis_NO=@Dis_NO))";
                }
                else
                {
                    strSql += " and status in (1,3,4,-1) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code and Company_Name =N'" + companyName + "'";
                }
            }
            else if (currentRole.Any(u => u.Role_Mark.Equals(Dis_Sales) || u.Role_Mark.Equals(Dis_PDP)))
            {
                // Holding Dis_Buyer alongside Dis_Sales or Dis_PDP widens the statuses to include
                // 4.
                if (currentRole.Any(u => u.Role_Mark.Equals(Dis_Buyer)))
                {
                    if (userInfo.IsGroup == true)
                    {
                        strSql += " and (( status in (1,3,4) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')='') or (status=4 and Dis_NO=@Dis_NO))";
                    }
                    else
                    {
                        strSql += " and status in (1,3,4) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code and Company_Name =N'" + companyName + "'";
                    }
                }
                else
                {

                    // Without Dis_Buyer only statuses 1 and 3 count, and group users get no extra
                    // status-4 alternative.
                    if (userInfo.IsGroup == true)
                    {
                        strSql += " and (( status in (1,3) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=''))";
                    }
                    else
                    {
                        strSql += " and status in (1,3) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code and Company_Name =N'" + companyName + "'";
                    }
                }
            }
            else if (currentRole.Any(u => u.Role_Mark.Equals(Dis_Buyer)))
            {
                if (userInfo.IsGroup == true)
                {
                    // Because the second alternative already covers status 4 for any branch, this
                    // matches every status-4 row for the Dis_NO.
                    strSql += " and (( status in (4) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')='') or (status=4 and Dis_NO=@Dis_NO))";
                }
                else
                {
                    strSql += " and status in (4) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code and Company_Name =N'" + companyName + "'";
                }
            }
            else
            {
                // A user with none of the recognized roles gets the same filter as Dis_BA.
                if (userInfo.IsGroup == true)
                {
                    strSql += " and (( status in (1,3,4,-1) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')='') or (status=4 and Dis_NO=@Dis_NO))";
                }
                else
                {
                    strSql += " and ( status in (1,3,4,-1) and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code) and Company_Name =N'" + companyName + "'";
                }
            }
            // The returned text starts with " and", so the caller appends it after "where 1=1";
            // every branch appends one fragment, so the result is never empty.
            return strSql;
        }
    }
}
