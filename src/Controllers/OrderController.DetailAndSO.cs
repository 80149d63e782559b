/*
 * Builds the order detail view and exchanges order data with an external ETE service.
 * Get_GetOrderDetils reads the order header and lines, then, if a header row exists, adds the
 * previous approved round's lines, an order-to-offer price ratio flag, a PG2 coverage flag and the
 * offer conversion quantities. It also adds a price-unchanged warning, then stores everything in
 * the shared datenew field and returns it. Get_OrderSOInfo and Get_SPRReplyToETE each log in
 * through GetSOTokenFromETE first, then POST JSON with that token. CheckPreOrderNO tests whether a
 * Pre_Order_No is already used by another live order.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Security;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        [HttpGet]
        public string Get_GetOrderDetils(string formid, bool view_only = true)
        {
            // The Guid constructor throws FormatException for a formid that is not a GUID, and
            // nothing in this method catches it.
            Guid formGuid = new Guid(formid);
            string sql = @" select a.*,b.sales_type,
             ka.[KA_No]
            ,ka.[KA_NameCN]
            ,ka.[KA_NameEN]
	        ,ka.[KA_Type]
            ,ka.[Org1]
            ,ka.[Org2]
            ,ka.[OfferSales]
            ,ka.[OrderSales]
            ,ka.[Is_Valid]
            ,ka.[City_Name]
            ,ka.[Province_Name]
            ,ka.[Level_4_CN] from V_Order_BaseInfo a left join v_user_info b on a.applicant=b.login_id 
            left join V_Base_KeyAccount ka on a.Key_Account_Name=ka.KA_No
            where a.formid='" + formGuid + "' ";
            // The left joins keep the order row even when no applicant or key account matches;
            // those columns then come back null.
            DataTable dtdoc = pc.ExecuteDataTable(sql);


            string sqldt = " select * from V_Order_DT where formid='" + formGuid + "' order by sort_no ";
            // view_only defaults to true, so callers get the ViewOnly view unless they pass false;
            // both queries sort by sort_no.
            if (view_only)
            {
                sqldt = " select * from V_Order_DT_ViewOnly where formid='" + formGuid + "' order by sort_no ";
            }
            DataTable dtdt = pc.ExecuteDataTable(sqldt);
            //上一次订单产品
            DataTable affectedDt = null;
            //报价转订单剩余数量
            DataTable orderToOfferRemainingDt = null;
            //订单转产品数量
            DataTable orderToOfferQtyDt = null;


            string gValue = string.Empty;
            string globalMsg = string.Empty;
            string pg2Msg = string.Empty;
            string checkPurchaseMsg = string.Empty;
            string offerFormId = "";
            // With no header row, affectedDt and both offer tables stay null and every message
            // stays empty.
            if (dtdoc.Rows.Count > 0)
            {
                string orderNo = dtdoc.Rows[0]["Order_NO"].ToString();
                string offerNo = dtdoc.Rows[0]["Offer_NO"].ToString();
                string formOfferId = dtdoc.Rows[0]["Offer_Form_ID"].ToString();
                // Round must hold a number; an empty or null value makes Convert.ToInt32 throw.
                int round = Convert.ToInt32(dtdoc.Rows[0]["Round"].ToString());

                //获取上一次订单产品明细
                if (Convert.ToInt32(round) > 1)
                {
                    // Takes the highest earlier round with status 2. For example, at round 3 with
                    // round 2 not approved and round 1 approved, round 1's form is used.
                    DataTable dtLastFormDoc = pc.ExecuteDataTable("select  top 1 formid from V_Order_BaseInfo where  status='2' and Order_NO='" + orderNo + "' and Round<'" + round + "'   order by Round desc ");
                    //上一次订单FormID
                    if (dtLastFormDoc.Rows.Count > 0)
                    {
                        affectedDt = pc.ExecuteDataTable(" select * from V_Order_DT where formid= '" + dtLastFormDoc.Rows[0]["formid"] + "'  order by sort_no ");
                        // In view-only mode the ViewOnly result replaces the full-view result
                        // loaded just before.
                        if (view_only)
                        {
                            affectedDt = pc.ExecuteDataTable(" select * from V_Order_DT_ViewOnly where formid= '" + dtLastFormDoc.Rows[0]["formid"] + "'  order by sort_no ");
                        }
                    }
                }

                //取订单对应最后一轮产品报价FormID
                if (offerNo != "")
                {
                    // offerFormId is the latest approved round of the offer found by Offer_NO. It
                    // can differ from formOfferId, the offer form stored on the order itself.
                    offerFormId = pc.ExecuteScalar(@"SELECT TOP 1 FORMID  FROM dbo.Proc_Offer  WHERE Offer_NO='" + offerNo + @"' and status=2 ORDER BY ROUND DESC ");

                }

                if (formOfferId != "")   //订单涨幅判断
                {
                    // ExecuteScalar yields a string here; an empty result is treated as 0 below.
                    string offerTotalPrice = pc.ExecuteScalar("select total_net_price from proc_offer where formid='" + formOfferId + "' ");

                    // Sums Total_Net_Price over the latest round of every offer-based order,
                    // keeping only those whose latest round has status 2 and links this same offer
                    // form.
                    string orderTotalPrice = pc.ExecuteScalar(@"with t as (
select row_number() over(partition by order_no order by round desc) rn,Total_Net_Price,Offer_No,Offer_Form_ID,STATUS from proc_order where isnull(offer_no,'')!='' 
)
select sum(Total_Net_Price) Total_Net_Price from t where rn=1 AND STATUS=2
and Offer_Form_ID='" + formOfferId + "'");


                    decimal offerPrice = Convert.ToDecimal(offerTotalPrice == "" ? "0" : offerTotalPrice);
                    // Percentage of the offer total. Offer 1000 with orders 950 gives 95; orders
                    // 1200 give 120. A zero offer total divides by 1, so any positive order total
                    // is above 100.
                    decimal orderPrice = Convert.ToDecimal(orderTotalPrice == "" ? "0" : orderTotalPrice) / (offerPrice == 0 ? 1 : offerPrice) * 100;

                    if (orderPrice > 100)
                    {
                        gValue = Enum_Message.订单总价大于报价总价.ToString();
                    }

                    // The two ranges do not overlap; a ratio below 90 leaves gValue empty.
                    if (orderPrice >= 90 && orderPrice <= 100)
                    {
                        gValue = Enum_Message.订单总价大于报价总价90.ToString();
                    }

                    //PG2未全采购
                    var orderPg2 = dtdt.AsEnumerable().GroupBy(t => new
                    {
                        PG2 = t.Field<string>("PG2")
                    }).Select(m => m.Key.PG2).ToList();

                    // orderPg2 above holds the distinct PG2 values of this order's lines. offerPG2
                    // holds the distinct PG2 values of the linked offer's lines, read without
                    // change tracking.
                    Guid offerGuid = new Guid(formOfferId);
                    var offerPG2 = OfferDtService.IQueryable(u => u.FORMID == offerGuid).Select(u => u.PG2).Distinct().AsNoTracking().ToList();

                    var sCount = dtdoc.Rows.Count;
                    string org2 = string.Empty;
                    // This is always true here, because the enclosing block runs only when dtdoc
                    // has rows; an empty org2 falls back to LPBU.
                    if (sCount > 0)
                    {
                        org2 = string.IsNullOrEmpty(dtdoc.Rows[0]["org2"].ToString()) ? LPBU : dtdoc.Rows[0]["org2"].ToString();
                    }

                    // Flags when some order PG2 is missing from the offer, and only for LPBU.
                    // Order {A,B} against offer {A} sets pg2Msg; an order with no lines passes All
                    // and sets nothing.
                    if (!orderPg2.All(t => offerPG2.Any(b => b == t)) && org2.Equals(LPBU))
                    {
                        pg2Msg = Enum_Message.PG全部在报价里未全采购.ToString();
                    }

                    //报价转订单数量
                    orderToOfferQtyDt = pc.ExecuteDataTable("exec Exec_OfferConvertToOrderQty @formid='" + formOfferId + "'");

                    //报价转订单剩余数量
                    orderToOfferRemainingDt = pc.ExecuteDataTable("exec Exec_OfferConvertToOrderRemaining @formid='" + formOfferId + "'");
                }
            }

            // Uses the raw formid string. If the current form has no entries, the check falls back
            // to round minus one of the same order, whatever that round's status.
            DataTable dtwarning = pc.ExecuteDataTable(string.Format("select * from v_OrderPriceNotChangeList where formid='{0}'", formid));
            if (dtwarning.Rows.Count == 0)//上一轮版本
            {
                DataTable dt2 = pc.ExecuteDataTable(string.Format("select round-1 as round,order_no from proc_order where formid='{0}'", formid));
                if (dt2.Rows.Count > 0)
                {
                    DataTable dt3 = pc.ExecuteDataTable(string.Format("select formid from proc_order where order_no='{0}' and round='{1}'",
                       dt2.Rows[0]["order_no"].ToString(), dt2.Rows[0]["round"].ToString()));
                    if (dt3.Rows.Count > 0)
                    {
                        dtwarning = pc.ExecuteDataTable(string.Format("select * from v_OrderPriceNotChangeList where formid='{0}'", dt3.Rows[0]["formid"].ToString()));
                    }

                }
            }

            // A row from either the current or the previous round sets checkPurchaseMsg.
            if (dtwarning.Rows.Count > 0)
            {
                checkPurchaseMsg = Enum_Message.debite价格不变.ToString();
            }

            // Tables that were never loaded go out as null inside the data object.
            datenew = new
            {
                data = new
                {
                    order = dtdoc,
                    orderdetil = dtdt,
                    affectedDt,//上一次订单
                    orderToOfferRemainingDt,//报价转订单剩余数量
                    orderToOfferQtyDt,//报价转订单数量
                    gValue,
                    pg2Msg,
                    checkPurchaseMsg,
                    globalMsg,
                    offerFormId
                }
            };

            // The success flag is always true; message and status come from the controller's
            // shared fields.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_OrderSOInfo(string CustomerNO, string OrderNO)
        {
            try
            {
                // A new token is fetched on each call; a failed login yields an empty token, which
                // is still sent as the header.
                string _returnToken = GetSOTokenFromETE();

                HttpClient _client = new HttpClient();
                string _url = System.Configuration.ConfigurationManager.AppSettings["ETEServiceUrl"] + "api/v4/order/SOInquiry";
                _client.DefaultRequestHeaders.Add("Token", _returnToken);
                _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Null arguments become empty strings; F_PO_Number is always sent empty and F_Org
                // is fixed.
                JObject _jsonContent = new JObject { { "F_TYPE", "SOInquiry" }, { "F_Customer_NO", CustomerNO ?? "" }, { "F_PO_Number", "" }, { "F_SPR_Number", OrderNO ?? "" }, { "F_Org", "1001" } };
                // .Result blocks the request thread until the POST completes.
                HttpResponseMessage response = _client.PostAsJsonAsync(_url, _jsonContent).Result;
                if (response.IsSuccessStatusCode)
                {
                    // The body must be a JSON object; any other top-level JSON makes the cast
                    // throw, which the catch below turns into the no-information reply.
                    JObject Responsedata = (JObject)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    // The parsed response is stored in datenew and returned as the data.
                    return APIResult.ResponseJson(true, message, status, datenew = Responsedata);
                }
                else
                {
                    LogHelper.WriteLog(response.ToString());
                    // A failed HTTP status still returns true, with the 无信息 message and whatever
                    // datenew currently holds.
                    return APIResult.ResponseJson(true, Enum_Message.无信息, status, datenew);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message);
                return APIResult.ResponseJson(true, Enum_Message.无信息, status, datenew);
            }
        }

        /// <summary>
        /// Without an attribute, Web API's naming convention still maps this Get-prefixed action to
        /// GET.
        /// </summary>
        public string Get_SPRReplyToETE(string Status, string OrderNO)
        {
            try
            {
                string _returnToken = GetSOTokenFromETE();

                HttpClient _client = new HttpClient();
                string _url = System.Configuration.ConfigurationManager.AppSettings["ETEServiceUrl"] + "api/v4/order/SPRSecondarySubmission";
                _client.DefaultRequestHeaders.Add("Token", _returnToken);
                _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The Status argument is sent as F_Description.
                JObject _jsonContent = new JObject { { "F_TYPE", "SPRSecondarySubmission" }, { "F_SPR_NO", OrderNO ?? "" }, { "F_Description", Status ?? "" } };
                HttpResponseMessage response = _client.PostAsJsonAsync(_url, _jsonContent).Result;
                if (response.IsSuccessStatusCode)
                {
                    JObject Responsedata = (JObject)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    return APIResult.ResponseJson(true, message, status, datenew = Responsedata);
                }
                else
                {
                    LogHelper.WriteLog(response.ToString());
                    return APIResult.ResponseJson(true, Enum_Message.无信息, status, datenew);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message);
                return APIResult.ResponseJson(true, Enum_Message.无信息, status, datenew);
            }
        }

        //获取ETE使用的token
        private string GetSOTokenFromETE()
        {
            string _returnToken = string.Empty;

            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string uri = System.Configuration.ConfigurationManager.AppSettings["ETEServiceUrl"] + @"api/v2/MembershipAuth/Login";
            JObject jsonContent = JObject.Parse("{ \"account\": \"<account>\",\"password\": \"<password>\",\"appsecret\": \"<appsecret>\"}");
            // The login request carries only Accept; the token comes back in a response header,
            // not in the body.
            HttpResponseMessage response = client.PostAsJsonAsync(uri, jsonContent).Result;
            if (response.IsSuccessStatusCode)
            {
                // GetValues throws when the response has no Token header; this method has no
                // catch, so the exception reaches the caller's try block.
                IEnumerable<string> _Token = response.Headers.GetValues("Token");
                // If the header repeats, the last value wins.
                foreach (var i in _Token)
                {
                    _returnToken = i;
                }
            }
            else
            {
                _returnToken = "";
            }
            return _returnToken;
        }

        private bool CheckPreOrderNO(Proc_Order order)
        {
            bool result = true;
            // Returns false when another order with a different Order_NO, not in 作废 status, has
            // the same Pre_Order_No. Other rounds of the same order are excluded by the Order_NO
            // test.
            if (OrderService.FindEntityByNoTracking(u => u.Pre_Order_No == order.Pre_Order_No && u.Status != (int)Enum_Status.作废 && u.Order_NO != order.Order_NO) != null)
            {
                result = false;
            }

            return result;
        }
    }
}
