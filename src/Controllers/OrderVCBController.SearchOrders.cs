/*
 * Handles a POST search over orders and returns one page of rows, together with the paging info,
 * as JSON. The request's PageParam becomes a PageInfo, and ItemParam supplies the filter strings.
 * The caller's roles pick one of two SELECT texts, each keeping only the latest round of every
 * order with Order_Tech_Status above zero. Role-specific conditions and their parameters go into
 * sbWhere first, then the shared filters from ConcatWhere are appended, and the text and ordering
 * go to ExecuteSkipDataTable. Callers with no matching role get the no-authority message instead
 * of data.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController : BaseApiController
    {
        [HttpPost]
        public string Post_VCBSearchOrders(dynamic obj)
        {
            // PageParam is turned back into JSON text so it can be bound to the typed PageInfo;
            // the same object is returned later as page.
            PageInfo dgv = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            string Project_Name = obj.ItemParam.Project_Name;
            string Project_Id = obj.ItemParam.Project_Id;
            string Order_No = obj.ItemParam.Order_No;
            string Sales_Name = obj.ItemParam.Sales_Name;
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string FullText = obj.ItemParam.FullText;
            string Action_Status = obj.ItemParam.Action_Status;
            V_User_Info currentUser = currentUserInfo.GetUserInfo();
            List<Auth_Role> Roles = currentUserInfo.GetAuthRoleOrg();
            // COC membership is matched by role name, ignoring case, while external users are
            // matched by role mark.
            bool IsRole_COC = Roles.Any(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool IsRole_ExternalUser = Roles.Any(u => RoleMark_ExternalUser.Contains(u.Role_Mark));
            bool IsRole_Admin = Is_Admin(currentUser, Roles);
            bool IsRole_COC_Admin = Is_COC_Admin(currentUser, Roles);
            string commandText = null;
            StringBuilder sbWhere = new StringBuilder();
            List<SqlParameter> SqlParameters = new List<SqlParameter>();
            // COC roles are checked first, so a user who is both COC and admin gets the COC query
            // with its _CoC.zip suffix.
            if (IsRole_COC || IsRole_COC_Admin)
            {
                // The inner join to the per-order MAX(round) keeps one row per order number: the
                // highest round. Sales_Name uses the internal profile's Chinese name. Without one,
                // it uses the sub-customer name when that is non-empty, else the company name.
                commandText = @" select Order_Tech_Status,COC_Action_Status AS User_Action_Status,a.Order_NO,Category Order_Requet_Type,Sold_To_Name_CN,Sold_To_Name_EN,Pab_Name,Project_Id,Project_Name,case when b.User_Name_CN is null then (case when len(ext.sub_customer_name)>0 then ext.sub_customer_name else ext.Company_Name end) else b.user_name_cn end as Sales_Name,Created_Date,Order_Tech_Zip_Location  + N'_CoC.zip' AS Order_Tech_Zip_Location  FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m on a.order_no=m.order_no_m and a.Round=m.round left outer join Auth_Internal_User_Profile b on a.Applicant=b.Login_ID  left join v_user_info ext on a.Applicant=ext.Login_ID WHERE Order_Tech_Status > 0 ";
                if ("1".Equals(Action_Status)) //Action Required
                {
                    sbWhere.Append(" AND COC_Action_Status > 0 AND Order_Tech_Status <> 4 ");
                }
                if (IsRole_COC_Admin)
                {
                    // COC admins get User_Action_Status forced to 0 in the output, but the Action
                    // Required filter above still tests the real column.
                    commandText = commandText.Replace(",COC_Action_Status AS User_Action_Status", ",0 AS User_Action_Status");
                }
            }
            else if (IsRole_ExternalUser || IsRole_Admin)
            {
                string externalCustomerNo = GetExternalCustomerNo(currentUser);
                // Admins may lack a customer number and then get no customer filter; other
                // external users without one are refused.
                if (!IsRole_Admin && string.IsNullOrEmpty(externalCustomerNo))
                {
                    message = Enum_Message.Common_NoHasAuth;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                commandText = @" select Order_Tech_Status,Customer_Action_Status AS User_Action_Status,a.Order_NO,Category Order_Requet_Type,Sold_To_Name_CN,Sold_To_Name_EN,Pab_Name,Project_Id,Project_Name,case when b.User_Name_CN is null then (case when len(ext.sub_customer_name)>0 then ext.sub_customer_name else ext.Company_Name end) else b.user_name_cn end as Sales_Name,Created_Date,Order_Tech_Zip_Location  + N'.zip' AS Order_Tech_Zip_Location  FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m on a.order_no=m.order_no_m and a.Round=m.round left outer join Auth_Internal_User_Profile b on a.Applicant=b.Login_ID  left join v_user_info ext on a.Applicant=ext.Login_ID WHERE Order_Tech_Status > 0 ";
                if ("1".Equals(Action_Status))//Action Required
                {
                    sbWhere.Append(" AND Customer_Action_Status > 0 AND Order_Tech_Status <> 4 ");
                }
                if (IsRole_Admin)
                {
                    commandText = commandText.Replace(",Customer_Action_Status AS User_Action_Status", ",0 AS User_Action_Status");
                }
                // The customer filter applies whenever a number exists, admins included.
                if (!string.IsNullOrEmpty(externalCustomerNo))
                {
                    sbWhere.Append(@" and a.Customer_No = @customerNo");
                    SqlParameters.Add(new SqlParameter("@customerNo", externalCustomerNo));

                    // Non-group users are further limited to orders whose applicant's sold-to
                    // branch code ends in the same three characters as their main office ID. For
                    // "AB12345" the start is 7-2=5, giving "345".
                    if (currentUser.IsGroup == null || currentUser.IsGroup.ToString().ToLower() == "false")
                    {
                        sbWhere.Append(" and substring(ext.sold_to_branch_code,len(ext.sold_to_branch_code)-2,3) = substring(@main_office,len(@main_office)-2,3)");
                        SqlParameters.Add(new SqlParameter("@main_office", currentUser.Main_Office_ID));
                    }
                }
            }
            else
            {
                message = Enum_Message.Common_NoHasAuth;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            // ConcatWhere receives the same parameter list, so any parameters it adds are bound
            // together with the role ones in one call.
            sbWhere.Append(ConcatWhere(Project_Name, Project_Id, Order_No, Sales_Name, Submit_Date_Start, Submit_Date_End, Order_Requet_Type, FullText, SqlParameters));
            string order = ConcatOrderBy(dgv);

            // The StringBuilder is appended to the command text through its ToString. The ordering
            // and dgv are passed separately for paging.
            DataTable dt = pc.ExecuteSkipDataTable(commandText + sbWhere, order, dgv, "", SqlParameters.ToArray());
            datenew = new
            {
                data = dt,
                page = dgv
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


    }
}
