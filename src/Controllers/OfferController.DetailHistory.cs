/*
 * Builds the JSON detail payload for one historical offer form and holds a reusable full-text
 * filter fragment. The GET action reads the form header with applicant and key-account columns,
 * then its detail lines, then the detail lines of the latest earlier round whose status is '2'. It
 * also counts linked order rows and sets a message when "price not changed" rows exist for this
 * form or, failing that, for the form of the round just before it. Everything is wrapped as data
 * and passed to APIResult.ResponseJson.
 */
using Spire.Xls;
using System;
using System.Linq;
using System.Web.Http;
using System.Transactions;
using EMSPR.Model;
using System.Data;
using EMSPR.Common;
using SPR.WebAPI.Models;
using EMSPR.Model.Enum;
using static SPR.WebAPI.Controllers.BaseApiController;
using EMSPR.IDAL;
using System.Data.Common;
using EMSPR.IBLL;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        /// <summary>
        /// Formid must be in a Guid format, or the Guid constructor throws before any query runs.
        /// </summary>
        [HttpGet]
        public string Get_GetOfferDetilsHis(string Formid, bool view_only = true)
        {
            // The Guid is what the header, detail and count queries embed, so they receive its
            // hyphenated 36-character form.
            Guid guid = new Guid(Formid);

            #region 表单
            DataTable dt_offer = pc.ExecuteDataTable(@" select a.*,b.sales_type,ka.[KA_No]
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
            ,ka.[Level_4_CN] from V_Offer_Info_His a left join v_user_info b on a.applicant=b.login_id
            left join V_Base_KeyAccount ka on a.Key_Account_Name=ka.KA_No where a.formid='" + guid + "' ");
            #endregion

            #region 明细
            Proc_Offer_Win ow = OfferWinService.FindEntity(guid);
            // The full history view is always queried first; when view_only is true (the default)
            // its result is discarded and replaced by the ViewOnly view.
            DataTable dt_offerDT = pc.ExecuteDataTable(" select * from V_Offer_DT_His where formid='" + guid + "' order by sort_no ");
            if (view_only)
            {
                dt_offerDT = pc.ExecuteDataTable(" select * from V_Offer_DT_ViewOnly_His where formid='" + guid + "' order by sort_no ");
            }
            #endregion

            #region 上一个版本的明细
            DataTable dt_offerDT_Last = null;
            // With no header row the previous-round lookup is skipped and dt_offerDT_Last goes out
            // as null.
            if (dt_offer.Rows.Count > 0)
            {
                // Single quotes are doubled because the offer number sits inside a quoted SQL
                // literal.
                string offer_no = dt_offer.Rows[0]["Offer_NO"].ToString().Replace("'", "''");
                int round = Convert.ToInt32(dt_offer.Rows[0]["Round"].ToString());
                // Round 1 has no predecessor. For round 3, the query takes the highest lower round
                // with status '2': round 2, or round 1 if round 2 lacks that status.
                if (Convert.ToInt32(round) > 1)
                {
                    DataTable dt_lastRound = pc.ExecuteDataTable($"select  top 1 formid from V_Offer_BaseInfo_His where  status='2' and Offer_NO='{offer_no}' and Round<'{round}'   order by Round desc ");
                    if (dt_lastRound.Rows.Count > 0)
                    {
                        dt_offerDT_Last = pc.ExecuteDataTable(" select * from V_Offer_DT_His where formid='" + dt_lastRound.Rows[0]["formid"] + "'  order by sort_no ");
                        if (view_only)
                        {
                            dt_offerDT_Last = pc.ExecuteDataTable(" select * from V_Offer_DT_ViewOnly_His where formid='" + dt_lastRound.Rows[0]["formid"] + "'  order by sort_no ");
                        }
                    }
                }
            }
            #endregion

            #region PO列表点击进入详情要校验offerDT是否和PO中一致

            // Counts distinct Order_NO/Offer_No pairs that reference this form, ignoring status
            // '4'; the scalar is returned as a string under its own name.
            string _isїllegal = pc.ExecuteScalar(@" select count(1) from (select Order_NO,Offer_No from proc_order_withold_listprice  where Offer_Form_ID ='" + guid + "'and status!='4' group by Order_NO,Offer_No) a");
            string msg = "";
            DataTable notChangeDT = pc.ExecuteDataTable(string.Format(@"select * from V_OfferPriceNotChangeListHis where formid='{0}'",Formid));
            // This fallback uses exactly round minus one with no status filter. For round 4 it
            // loads the not-changed rows of the round 3 form of the same offer number.
            if (notChangeDT.Rows.Count == 0)
            {
                DataTable lastRoundDT = pc.ExecuteDataTable(string.Format(@"select round-1 as round,offer_no from proc_offer_withold_listprice where formid='{0}'",Formid));
                if (lastRoundDT.Rows.Count > 0)
                {
                    DataTable lastRoundFormidDT = pc.ExecuteDataTable(string.Format(@"select formid from proc_offer_withold_listprice where offer_no='{0}' and round='{1}'",Convert.ToString(lastRoundDT.Rows[0]["offer_no"]).Replace("'", "''"), Convert.ToString(lastRoundDT.Rows[0]["round"])));
                    if (lastRoundFormidDT.Rows.Count > 0)
                    {
                        notChangeDT = pc.ExecuteDataTable(string.Format(@"select * from V_OfferPriceNotChangeListHis where formid='{0}'",Convert.ToString(lastRoundFormidDT.Rows[0]["formid"])));
                    }
                }
            }
            // msg stays empty unless the current form or the fallback form produced rows.
            if (notChangeDT.Rows.Count > 0)
            {
                msg = Enum_Message.offer_price_adjust_order_message.ToString();
            }
            #endregion

            // Property names become JSON keys; msg travels as message, which is separate from the
            // message argument given to ResponseJson.
            var data = new
            {
                dt_offer,
                dt_offerDT,
                dt_offerDT_Last,
                message = msg,
                _isїllegal,
                ow
            };
            // Wrapping again nests everything under a data key inside datenew.
            datenew = new { data };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #region power查询


        private string FullTextSql = " and (ApplicationName like @FullText or Project_Name like @FullText or Region_Name like @FullText "
                              + " or User_Name_CN like @FullText "
                              + " or Sold_To_Name_CN like @FullText "
                              + " or End_User_Name_CN like @FullText "
                              + " or Pab_Name like @FullText "
                              + " or Offer_NO like @FullText "
                              + " or Project_Id like @FullText "
                              + " or Customer_No like @FullText "
                              + " or Currency like @FullText "
                              + " or Total_Net_Price like @FullText "
                              + " or Created_Date like @FullText "
                              + " or Process_End_Date like @FullText "
                              + " or Requested_Discount_Off like @FullText "
                              + " or Final_Discount_Off like @FullText "
                              + " )";

        #endregion
    }
}
