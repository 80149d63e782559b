/*
 * Counts pending order tasks for the current user's role and returns them to the client. Both
 * endpoints read the user and roles from currentUserInfo, then choose one branch: COC, external
 * user, sales/admin, or anything else. Each branch builds a SQL count over Proc_Order and runs it
 * through pc.ExecuteScalar. The results go into the shared message and datenew fields.
 * Get_VCBTaskCount wraps its counts in an APIResult JSON string. Get_VCBTaskCountforfore2e returns
 * the same main count as a plain integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Spire.Xls;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Controllers;
using SPR.WebAPI.Models;
using System.Data.SqlClient;


namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController : BaseApiController
    {

        bool excelSetup = false;

        public IProc_OrderService OrderService { get; set; }
        public IProc_Order_DTService OrderDtService { get; set; }

        public IBase_MLFBService BaseMlfbService { get; set; }
        public IBase_MLFB_MDService BaseMlfbMdService { get; set; }
        public IWF_Tech_ReviewService WFTechReviewService { get; set; }
        public IWF_Tech_Review_HisService WFTechReviewHisService { get; set; }
        public ICOM_EmailNoticeService EmailNoticeService { get; set; }


        /// <summary>
        /// Returns count1 and count2 with the latest-round task count, and count3 with the user's
        /// own status-0 orders. count3 is only filled for external users.
        /// </summary>
        [HttpGet]
        public string Get_VCBTaskCount()
        {
            V_User_Info user = this.currentUserInfo.GetUserInfo();
            List<Auth_Role> currentRole = this.currentUserInfo.GetAuthRoleOrg();
            // A user can hold several roles, so each flag is computed on its own. The if/else
            // chain below then gives precedence to COC, then external user, then sales or admin.
            bool isCOC = currentRole.Any(u => { return string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase); });
            bool isExternalUser = currentRole.Any(u => { return RoleMark_ExternalUser.Contains(u.Role_Mark); });
            bool isSales = currentRole.Any(u => { return string.Equals(u.Role_Name, Role_Sales, StringComparison.CurrentCultureIgnoreCase); });
            bool isAdmin = Is_Admin(user, currentRole);


            // The counts are kept as strings because pc.ExecuteScalar is assigned straight into
            // them. "0" is what the client sees for any count a branch leaves unset.
            string count4s = "0";
            string count5s = "0";


            if (isCOC)
            {
                // The subquery takes MAX(round) per order_no, so each order is counted once, in
                // its latest round only. Older rounds of the same order are excluded by the join.
                string sql = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m" +
                    " on a.order_no = m.order_no_m and a.Round = m.round WHERE Order_Tech_Status = 2 AND COC_Action_Status > 0" +
                    " AND Order_Tech_Status <> 4";
                count4s = pc.ExecuteScalar(sql);
            }
            else if (isExternalUser)
            {
                // An external user with no customer number gets PARAM_MUST in the message, and no
                // query is run. The success flag passed to ResponseJson is still true.
                string customNo = GetExternalCustomerNo(user);
                if (String.IsNullOrEmpty(customNo))
                {
                    message = MsgParam.PARAM_MUST;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // The customer number is placed inside quotes after SqlLiteral doubles any single
                // quotes in it.
                string sql = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m" +
                    "  on a.order_no = m.order_no_m and a.Round = m.round WHERE Order_Tech_Status > 0 AND Customer_Action_Status > 0 and Customer_No = '"
                    + SqlLiteral(customNo) + "' AND Order_Tech_Status <> 4";
                // A non-group user, where IsGroup is null or false, is limited to orders whose
                // sold_to_branch_code ends in the same three characters as Main_Office_ID. For
                // example, branch code "AB1023" and office id "X023" both yield "023" and match.
                if (!user.IsGroup.HasValue || user.IsGroup.ToString().ToLower() == "false")
                {
                    string mainOfficeId = SqlLiteral(user.Main_Office_ID);
                    sql += " and substring(sold_to_branch_code,len(sold_to_branch_code)-2,3) = substring('" + mainOfficeId + "',len('" + mainOfficeId + "')-2,3)";
                }
                count4s = pc.ExecuteScalar(sql);

                // Unlike the task count, this query has no latest-round join, so every round row
                // with status 0 and this applicant is counted.
                string sql2 = "select Count(*) FROM Proc_Order  WHERE status=0 AND  applicant = '" + SqlLiteral(user.Login_ID) + "' ";
                count5s = pc.ExecuteScalar(sql2);

            }
            else if (isSales || isAdmin)
            {
                count4s = "0";
            }
            else
            {
                // Roles outside the recognised sets get PARAM_MUST and no counts.
                message = MsgParam.PARAM_MUST;
                return APIResult.ResponseJson(true, message, status, datenew);
            }


            datenew = new
            {
                count1 = count4s,
                count2 = count4s,
                count3 = count5s
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Runs the same role branches as Get_VCBTaskCount without the count3 query. It returns the
        /// count as an int, and 0 when the customer number is missing or the role is not
        /// recognised.
        /// </summary>
        [HttpGet]
        public int Get_VCBTaskCountforfore2e()
        {
            V_User_Info user = this.currentUserInfo.GetUserInfo();
            List<Auth_Role> currentRole = this.currentUserInfo.GetAuthRoleOrg();
            bool isCOC = currentRole.Any(u => { return string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase); });
            bool isExternalUser = currentRole.Any(u => { return RoleMark_ExternalUser.Contains(u.Role_Mark); });
            bool isSales = currentRole.Any(u => { return string.Equals(u.Role_Name, Role_Sales, StringComparison.CurrentCultureIgnoreCase); });
            bool isAdmin = Is_Admin(user, currentRole);

            string count4s = "0";


            if (isCOC)
            {
                string sql = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m" +
                    " on a.order_no = m.order_no_m and a.Round = m.round WHERE Order_Tech_Status = 2 AND COC_Action_Status > 0" +
                    " AND Order_Tech_Status <> 4";
                count4s = pc.ExecuteScalar(sql);
            }
            else if (isExternalUser)
            {
                string customNo = GetExternalCustomerNo(user);
                if (String.IsNullOrEmpty(customNo))
                {
                    message = MsgParam.PARAM_MUST;
                    return 0;
                }
                string sql = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m" +
                    "  on a.order_no = m.order_no_m and a.Round = m.round WHERE Order_Tech_Status > 0 AND Customer_Action_Status > 0 and Customer_No = '"
                    + SqlLiteral(customNo) + "' AND Order_Tech_Status <> 4";
                if (!user.IsGroup.HasValue || user.IsGroup.ToString().ToLower() == "false")
                {
                    string mainOfficeId = SqlLiteral(user.Main_Office_ID);
                    sql += " and substring(sold_to_branch_code,len(sold_to_branch_code)-2,3) = substring('" + mainOfficeId + "',len('" + mainOfficeId + "')-2,3)";
                }
                count4s = pc.ExecuteScalar(sql);
            }
            else if (isSales || isAdmin)
            {
                count4s = "0";
            }
            else
            {
                message = MsgParam.PARAM_MUST;
                return 0;
            }

            datenew = new
            {
                count1 = count4s,
                count2 = count4s
            };


            // Int32.Parse throws a FormatException if the scalar text is not a whole number.
            return Int32.Parse(count4s);

        }





        /// <summary>
        /// A user counts as admin if any role matches Role_Admin by name or MASK_Admin by mark,
        /// ignoring case. A user with a negative ID and no roles at all also counts as admin.
        /// </summary>
        private bool Is_Admin(V_User_Info user, List<Auth_Role> currentRole)
        {
            return currentRole.Any(u => { return string.Equals(u.Role_Name, Role_Admin, StringComparison.CurrentCultureIgnoreCase) || string.Equals(u.Role_Mark, MASK_Admin, StringComparison.CurrentCultureIgnoreCase); })
                            || (user.ID < 0 && currentRole.Count == 0);
        }

        /// <summary>
        /// Checks only the role name against Role_Admin. A role that matches MASK_Admin by mark
        /// alone does not count here.
        /// </summary>
        private bool Is_COC_Admin(V_User_Info user, List<Auth_Role> currentRole)
        {
            return currentRole.Any(u => { return string.Equals(u.Role_Name, Role_Admin, StringComparison.CurrentCultureIgnoreCase); });
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote so it can sit inside a quoted
        /// SQL literal. For example, O'Neil becomes O''Neil, and a null value becomes an empty
        /// string.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }




    }
}
