/*
 * Exports an order's line items as an Excel file and looks up a trusted-customer ID. The export
 * picks a column list and matching header list from the caller's acting role. It swaps in fixed
 * text for price fields when the login is only an order sales on the order's key account, then
 * queries v_order_dt and streams the workbook back as an attachment. Every request value is
 * escaped before being placed into SQL.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage Post_OrderDTOutput(dynamic obj)
        {
            string formid = obj.formid;
            string role = obj.roleName;
            // The request's role name is resolved to an acting role mark, and the switch compares
            // its upper-case form, so "sm" and "SM" pick the same columns.
            role = currentUserInfo.GetActingRoleMark(role);
            string pageOperType = obj.Order_NO;
            string columnList = string.Empty;
            string columnChName = string.Empty;
            // Each case sets columnList and columnChName with one header per column, in the same
            // order. SALES, BDM and SM get 17 columns, while COORDINATOR, GM and ADMIN add cost
            // and margin fields. Any unmatched role falls to the default list with PG0 to PG3.
            switch (role.ToUpper())
            {
                case "SALES":
                case "BDM":
                case "SM":
                    // Percentage fields are divided by 100 in SQL, so a stored discount of 25 is
                    // exported as 0.25.
                    columnList = "Sort_No ,Mlfb, Description, Initial_Qty,Offer_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , Initial_Special_Discount_Off/100,Offer_Special_Discount_Off/100 ,Approval_Special_Discount_Off/100 ,A_Grade ,Product_Source ,Net_Price ,Offer_NetPrice,Total_Net_Price";
                    columnChName = "No.,产品型号,产品描述,申请数量,Offer 审批数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,Offer 审批折扣,审批特殊折扣,A-Grade,产地,净单价,Offer 净单价,总净价";
                    break;
                case "COORDINATOR":
                case "GM":
                case "ADMIN":
                    columnList = "Sort_No ,Mlfb, Description, Initial_Qty,Offer_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , Initial_Special_Discount_Off/100,Offer_Special_Discount_Off/100 ,Approval_Special_Discount_Off/100 ,A_Grade   ,GA_Price,GA_Currency,Product_Source ,Net_Price ,Offer_NetPrice,Total_Net_Price,Gross_Margin/100,Gross_Margin_After_SGA/100,HK_Cost,HK_Margin,SK_Cost,SK_Margin,PK_Cost";
                    columnChName = "No.,产品型号,产品描述,申请数量,Offer 审批数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,Offer 审批折扣,审批特殊折扣,A-Grade,成本,成本币种,产地,净单价,Offer 净单价,总净价,利润,特殊成本后利润,HK_Cost,HK_Margin,SK_Cost,SK_Margin,PK_Cost";
                    break;
                case "COC":
                    columnList = "Sort_No ,Mlfb, Description, Initial_Qty,Offer_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Product_Source";
                    columnChName = "No.,产品型号,产品描述,申请数量,Offer 审批数量,待审批数量,列表价（含税）,总金额,产地";
                    break;
                case "PM":
                    columnList = "Sort_No ,Mlfb, Description, Initial_Qty,Offer_Qty ,Approval_Qty,Product_Source";
                    columnChName = "No.,产品型号,产品描述,申请数量,Offer 审批数量,待审批数量,产地";
                    break;
                default:
                    columnList = "Sort_No, Mlfb, Description ,Initial_Qty, Approval_Qty,List_Price, Total_List_Price ,  PG0 ,PG1, PG2 ,PG3 ";
                    columnChName = "No.,产品型号,产品描述,申请数量,待审批数量,列表价（含税）,总金额,PG0,PG1,PG2,PG3";
                    break;
            }
            bool isOrderSales = false;
            Auth_User user = currentUserInfo.GetAuthUser();
            if (user != null)
            {
                string SalesRole = user.Login_ID;
                if (!string.IsNullOrEmpty(SalesRole))
                {
                    // Counts key accounts numbered from KA and linked to this form where the login
                    // appears in ordersales but not in offersales.
                    if (int.Parse(pc.ExecuteScalar($@"select count(b.id) from proc_order a left join base_keyaccount b on a.key_account_name=b.ka_no
                                                     where a.key_account_name like 'KA%' AND a.formid='{EscapeSqlValue(formid)}'
                                                     and b.ordersales like '%{EscapeSqlValue(SalesRole)}%' and b.offersales not like '%{EscapeSqlValue(SalesRole)}%'")) > 0)
                    {
                        isOrderSales = true;
                    }
                }
            }
            if (isOrderSales)
            {
                // This replaces whatever the role switch chose, for any role. The discount, grade
                // and net price columns become a fixed text literal under the same aliases, and
                // the headers match the SALES list.
                columnList = "Sort_No ,Mlfb, Description, Initial_Qty,Offer_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , N'审批中' Initial_Special_Discount_Off,N'审批中' Offer_Special_Discount_Off ,N'审批中' Approval_Special_Discount_Off ,N'审批中' A_Grade ,Product_Source ,N'审批中' Net_Price ,N'审批中' Offer_NetPrice,N'审批中' Total_Net_Price";
                columnChName = "No.,产品型号,产品描述,申请数量,Offer 审批数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,Offer 审批折扣,审批特殊折扣,A-Grade,产地,净单价,Offer 净单价,总净价";
            }
            // Rows come in sort_no order, so the No. column follows the item order.
            DataTable dt = pc.ExecuteDataTable($" select  {columnList}  from v_order_dt where formid='{EscapeSqlValue(formid)}' order by sort_no ");
            string fileName = pageOperType + "物料清单" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelHelper = new ExcelHelper();
            excelHelper.RenameTable(dt, columnChName);
            // ExportByRole returns a file path, which is opened here and handed to the response as
            // a stream. The download name is the order number, a fixed label and a timestamp.
            FileStream fs = new FileStream(excelHelper.ExportByRole(fileName, dt, "Order", role.ToUpper(), pageOperType), FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }

        /// <summary>
        /// Returns the DamexE_ID of a trusted customer record matching end user name, customer
        /// number and ship-to code, or an invalid-request response when no body is sent.
        /// </summary>
        [HttpPost]
        public string Post_OrderForDamexE(dynamic obj)
        {
            if (obj == null)
            {
                return APIResult.ResponseJson(false, Enum_Message.接口错误, Enum_HttpStatus.无效请求, null);
            }
            string Endusername = obj.End_User_Name_CN;
            string Customer_No = obj.Customer_No;
            string Ship_to_code = obj.Ship_To_Code;
            // A record matches only while is_valid is 1 and the current time lies strictly between
            // Active_Time and Inactive_Time. The name is compared as a Unicode literal.
            string sql = string.Format(@"select DamexE_ID from TruestedCustomer 
                            where getdate()>Active_Time and getdate()<Inactive_Time and is_valid=1 and end_user_name_cn=N'{0}'
                            and customer_no='{1}' and ship_to_code='{2}'", EscapeSqlValue(Endusername), EscapeSqlValue(Customer_No), EscapeSqlValue(Ship_to_code));
            string haspass = pc.ExecuteScalar(sql);
            datenew = new ResultData<string>(haspass);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. it's
        /// becomes it''s. Null stays null, which interpolation and string.Format turn into an empty
        /// literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
