/*
 * Builds the historical view of one order form for an HTTP GET and returns it as a JSON string.
 * The header row with applicant and key-account columns is read first, and the order lines come
 * from one of two history views depending on view_only. When a header exists, the latest approved
 * earlier round's lines are added, and if the order is linked to an offer form, a ratio of order
 * total to offer total and a product-group comparison against the offer's lines set message flags.
 * A price-control lookup falls back to the previous round when the current form has no rows. All
 * tables and flags are wrapped in one anonymous object.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        public static readonly string CPBU = "00010003";

        public static readonly string LPBU = "00010001";

        [HttpGet]
        public string Get_GetOrderDetilsHis(string formid, bool view_only = true)
        {
            // Throws when formid is not a valid GUID, so no query runs for malformed input; the
            // parsed value is then written into the SQL in canonical form.
            Guid id = new Guid(formid);
            var dt1 = pc.ExecuteDataTable(@" select a.*,b.sales_type,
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
            ,ka.[Level_4_CN] from V_Order_BaseInfo_His a left join v_user_info b on a.applicant=b.login_id 
            left join V_Base_KeyAccount ka on a.Key_Account_Name=ka.KA_No
            where a.formid='" + id + "' ");
            var dt2 = pc.ExecuteDataTable(" select * from V_Order_DT_His where formid='" + id + "' order by sort_no ");
            // The first query's result is discarded when view_only is true, so the returned lines
            // always come from exactly one of the two views.
            if (view_only)
            {
                dt2 = pc.ExecuteDataTable(" select * from V_Order_DT_ViewOnly_His where formid='" + id + "' order by sort_no ");
            }
            // dt3, dt4 and dt5 stay null in the response unless the branches below fill them.
            DataTable dt3 = null, dt4 = null, dt5 = null;
            var price_control = "";
            var listPriceTotalNetPrice = "";
            var rOrderPriceNotChangeList = "";
            var rOrderRequired = "";
            var rOrderWithoutCBM = "";
            if (dt1.Rows.Count > 0)
            {
                // Single quotes are doubled so each value stays inside the SQL string literal it
                // is concatenated into.
                string orderno = dt1.Rows[0]["Order_NO"].ToString().Replace("'", "''");
                string offerno = dt1.Rows[0]["Offer_NO"].ToString().Replace("'", "''");
                string offerformid = dt1.Rows[0]["Offer_Form_ID"].ToString().Replace("'", "''");
                // Throws if Round is empty or not an integer.
                int round = Convert.ToInt32(dt1.Rows[0]["Round"].ToString());
                if (Convert.ToInt32(round) > 1)
                {
                    // Picks the highest earlier round with status 2; for round 4 with approved
                    // rounds 1 and 2, the form of round 2 is used.
                    DataTable _dt = pc.ExecuteDataTable("select  top 1 formid from V_Order_BaseInfo_His where  status='2' and Order_NO='" + orderno + "' and Round<'" + round + "'   order by Round desc ");
                    if (_dt.Rows.Count > 0)
                    {
                        dt3 = pc.ExecuteDataTable(" select * from V_Order_DT_His where formid= '" + _dt.Rows[0]["formid"].ToString() + "'  order by sort_no ");

                        if (view_only)
                        {
                            dt3 = pc.ExecuteDataTable(" select * from V_Order_DT_ViewOnly_His where formid= '" + _dt.Rows[0]["formid"].ToString() + "'  order by sort_no ");
                        }
                    }
                }
                if (offerno != "")
                {
                    // Despite its name, this holds the FORMID of the offer's highest approved
                    // round, not a price.
                    listPriceTotalNetPrice = pc.ExecuteScalar("SELECT TOP 1 FORMID  FROM dbo.proc_offer_withold_listprice  WHERE Offer_NO='" + offerno + "' and status=2 ORDER BY ROUND DESC ");
                }
                if (offerformid != "")
                {
                    //中标率
                    var offer = pc.ExecuteScalar("select total_net_price from proc_offer_withold_listprice where formid='" + offerformid + "' ");
                    // Keeps only the latest round per order number, then sums Total_Net_Price over
                    // those rows that have status 2 and point to this offer form.
                    var order = pc.ExecuteScalar("with t as (\r\nselect row_number() over(partition by order_no order by round desc) rn,Total_Net_Price,Offer_No,Offer_Form_ID,STATUS from proc_order_withold_listprice where isnull(offer_no,'')!='' \r\n)\r\nselect sum(Total_Net_Price) Total_Net_Price from t where rn=1 AND STATUS=2\r\nand Offer_Form_ID='" + offerformid + "'");
                    decimal offer_price = Convert.ToDecimal(offer == "" ? "0" : offer);
                    decimal order_price = Convert.ToDecimal(order == "" ? "0" : order);
                    // The ratio is a percentage, for example 95000 / 100000 * 100 = 95; a zero
                    // offer total divides by 1 instead, so the result is order_price * 100.
                    decimal flv = order_price / (offer_price == 0 ? 1 : offer_price) * 100;

                    // Above 100 and from 90 through 100 give different messages; below 90,
                    // price_control stays empty.
                    if (flv > 100)
                    {
                        price_control = Enum_Message.订单中标率大于100.ToString();
                    }

                    if (flv >= 90 && flv <= 100)
                    {
                        price_control = Enum_Message.订单中标率小于等于100.ToString();
                    }

                    // Distinct PG2 values of the returned order lines, so the result depends on
                    // which view view_only selected.
                    var orderDtlPG2 = dt2.AsEnumerable().Select(x => new { PG2 = x.Field<string>("PG2") })
                           .GroupBy(t => t.PG2)
                           .Select(m => m.Key).ToList();
                    Guid offerGuid = new Guid(offerformid);
                    var offerDtlPG2 = OfferDtService.IQueryable(u => u.FORMID == offerGuid).Select(u => u.PG2).Distinct().AsNoTracking().ToList();

                    string type = string.Empty;
                    if (dt1.Rows.Count > 0)
                    {
                        // An empty org2 is treated as LPBU.
                        type = string.IsNullOrEmpty(dt1.Rows[0]["org2"].ToString()) ? LPBU : dt1.Rows[0]["org2"].ToString();
                    }
                    // True when every order product group also appears among the offer's lines;
                    // with no order lines, All returns true and no message is set.
                    bool val1 = orderDtlPG2.All(t => offerDtlPG2.Any(b => b == t));
                    // The message is raised only for the LPBU organisation.
                    if (!val1 && type.Equals(LPBU))
                    {
                        rOrderPriceNotChangeList = Enum_Message.订单非计划1.ToString();
                    }
                    // Both procedures take the offer form id.
                    dt5 = pc.ExecuteDataTable($"exec Exec_OfferConvertToOrderQty @formid='{offerformid}'");
                    dt4 = pc.ExecuteDataTable($"exec Exec_OfferConvertToOrderRemaining @formid='{offerformid}'");
                }
            }

            var dtPriceControl = pc.ExecuteDataTable($"select * from V_OrderPriceNotChangeList_His where formid='{formid}'");

            //如果是当前轮次的数据取不到的话，就取当前轮次的上一轮次跟当前报价相同的订单主表id
            if (dtPriceControl.Rows.Count == 0)
            {
                // The previous round number is computed in SQL, so round 1 looks up round 0.
                var dtCurrentOrder = pc.ExecuteDataTable($"select round-1 as round,order_no from proc_order where formid='{formid}'");

                if (dtCurrentOrder.Rows.Count > 0)
                {
                    var dtOrderFormId = pc.ExecuteDataTable($"select formid from proc_order_withold_listprice where order_no='{ dtCurrentOrder.Rows[0]["order_no"].ToString().Replace("'", "''")}' and round='{dtCurrentOrder.Rows[0]["round"].ToString()}'");

                    if (dtOrderFormId.Rows.Count > 0)
                    {
                        // Only the first matching form id is used if several rows share that order
                        // number and round.
                        dtPriceControl = pc.ExecuteDataTable($"select * from V_OrderPriceNotChangeList_His where formid='{dtOrderFormId.Rows[0]["formid"].ToString()}'");
                    }
                }
            }

            // Any row, from the current form or the fallback, sets this flag.
            if (dtPriceControl.Rows.Count > 0)
            {
                rOrderRequired = Enum_Message.订单价格不变对应原始报价总价.ToString();
            }
            // Each table and string becomes a named member of data, which is the object passed to
            // ResponseJson.
            datenew = new { data = new { dt1, dt2, dt3, dt4, dt5, price_control, rOrderPriceNotChangeList, rOrderRequired, rOrderWithoutCBM, listPriceTotalNetPrice } };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        string FullTextSql = " and (ApplicationName like @FullText or Project_Name like @FullText or Region_Name like @FullText  or User_Name_CN like @FullText  or Sold_To_Name_CN like @FullText  or End_User_Name_CN like @FullText  or Pab_Name like @FullText  or Order_NO like @FullText  or Project_Id like @FullText  or Customer_No like @FullText  or Currency like @FullText  or Total_Net_Price like @FullText  or Created_Date like @FullText  or Process_End_Date like @FullText  or Requested_Discount_Off like @FullText  or Final_Discount_Off like @FullText  or SO_No like  +'%'+@FullText+'%'  )";
    }
}
