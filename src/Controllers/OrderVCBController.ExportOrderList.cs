/*
 * Exports the latest round of each order with a positive Order_Tech_Status to an Excel file and
 * returns the file's relative URL. Filter values come from the posted object. The caller's roles
 * decide the action-status filter and whether results are limited to one customer. ConcatWhere
 * then adds the remaining conditions and their parameters. The query result is reformatted in
 * place before it is written to an .xls file under the VCB attachments folder.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using SPR.WebAPI.Models;
using System.IO;
using System.Data.SqlClient;
using EMSPR.Model;
using System.Linq;
using EMSPR.Common;
using System.Globalization;
using System.Text;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController : BaseApiController
    {
        #region Export Order VCB  VCB 导出
        /// <summary>
        /// Export VCB
        /// </summary>
        /// <param name="obj">查询条件</param>
        /// <returns></returns>
        [HttpPost]
        public String Post_VCBExportOrderList(dynamic obj)
        {
            string queryProjectName = obj.ItemParam.Project_Name;
            string queryProjectNo = obj.ItemParam.Project_Id;
            string queryOrderNo = obj.ItemParam.Order_No;
            string querySales = obj.ItemParam.Sales_Name;

            string queryStartTime = obj.ItemParam.Submit_Date_Start;
            string queryEndTime = obj.ItemParam.Submit_Date_End;
            string queryOrderRequailOption = obj.ItemParam.Order_Requet_Type;
            string queryFullText = obj.ItemParam.FullText;
            string queryAction_Status = obj.ItemParam.Action_Status;

            //获取登陆人相关信息
            V_User_Info userInfo = currentUserInfo.GetUserInfo();
            List<Auth_Role> userRoleList = currentUserInfo.GetAuthRoleOrg();
            // The COC role is matched by name, ignoring case under the current culture. A user
            // counts as external when any role's Role_Mark is in RoleMark_ExternalUser.
            bool isCOCRole = userRoleList.Any(u => String.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool isExternalRole = userRoleList.Any(u => RoleMark_ExternalUser.Contains(u.Role_Mark));
            bool isAdmin = Is_Admin(userInfo, userRoleList);
            bool isCOCAdmin = Is_COC_Admin(userInfo, userRoleList);

            // When this is set, no query runs and the method still returns success, with null
            // data.
            bool nodata = false;
            //导出部分字段
            string sqlSelect = "select cast(Order_Tech_Status as VARCHAR(10)) as 技术确认状态, a.Order_NO as Order编号, Category as 申请类型, Sold_To_Name_CN as 买方名称, Pab_Name as 盘厂名称, Project_Id as 项目编号, Project_Name as 项目名称, User_Name_CN as 销售姓名, Created_Date as 提交时间 FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m on a.order_no=m.order_no_m and a.Round=m.round  left outer join Auth_Internal_User_Profile b on a.Applicant=b.Login_ID WHERE Order_Tech_Status > 0 ";
            // The join to each order's MAX(round) keeps only the latest round per order. The base
            // query already has a WHERE, so every appended condition must begin with AND.
            StringBuilder sqlWhere = new StringBuilder();
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // This branch is checked first, so a user who holds both the COC and admin roles gets
            // the COC filter and no customer restriction.
            if (isCOCRole || isCOCAdmin)   //COC 角色 或者是COC管理员有权限查看此页面
            {
                // The filter applies only when the value is exactly "1"; any other value,
                // including null, leaves it off.
                if ("1".Equals(queryAction_Status))
                {
                    sqlWhere.Append(" AND COC_Action_Status > 0  AND Order_Tech_Status <> 4");
                }
            }
            else if (isExternalRole || isAdmin)
            {
                if ("1".Equals(queryAction_Status))
                {
                    sqlWhere.Append(" AND Customer_Action_Status > 0  AND Order_Tech_Status <> 4");
                }
                
                //外部用户参数初始化
                string customerNo = GetExternalCustomerNo(userInfo);
                // Admins with no customer number see every customer's orders. Non-admin external
                // users with no customer number get no data.
                if (!String.IsNullOrEmpty(customerNo))
                {
                    sqlWhere.Append(" and Customer_No = @customerNo ");
                    sqlParams.Add(new SqlParameter("@customerNo", customerNo));
                }
                else if (!isAdmin)
                {
                    nodata = true;
                }
            } else
            {
                //如果配置的角色和当前用户角色都不匹配，则直接返回无数据
                nodata = true;
            }
            if (!nodata)
            {
                // ConcatWhere returns more SQL and also adds its parameters to sqlParams, so it
                // must run before sqlParams.ToArray() below.
                sqlWhere.Append(ConcatWhere(queryProjectName, queryProjectNo, queryOrderNo, querySales, queryStartTime, queryEndTime, queryOrderRequailOption, queryFullText, sqlParams));
                var dt = pc.ExecuteDataTable(sqlSelect + sqlWhere, sqlParams.ToArray());
                UpdateColumn(dt, "技术确认状态", MappingOrderTechStatusType);
                UpdateColumn(dt, "申请类型", MappingOrderRequetType);
                // Invariant yyyy-MM-dd drops the time of day, so the output does not depend on the
                // server culture.
                UpdateColumn(dt, "提交时间", row => ((DateTime)row["提交时间"]).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo));

                string filename = "VCB-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
                ExcelHelper excel = new ExcelHelper();
                string path = Path.Combine(attachmentsVCBPath, "exports", "excel");
                // CreateDirectory does nothing if the folder already exists, so repeated exports
                // are fine.
                Directory.CreateDirectory(path);
                excel.ExportToFile(Path.Combine(path, filename), dt);
                // The URL is relative to attachmentsVCBPath, matching the subfolders used to build
                // the path above.
                var data = new { url = "exports/excel/" + filename };
                return APIResult.ResponseJson(true, message, status, data);
            }
            else
            {
                return APIResult.ResponseJson(true, message, status, null);
            }
        }
        #endregion
    }
}
