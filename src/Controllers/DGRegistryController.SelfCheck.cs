/*
 * Decides whether a project counts as self, based on its product-group quantities and bidding
 * date; users without a distributor role always get false. Quantities are summed into three
 * buckets, then two separate tests can each set the result to true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
        public bool IsSelf(List<EMSPR.Model.Proc_DG_Project_PGInfo_DT> pgDts, DateTime? Bidding_Date)
        {
            bool result = false;
            // The role name is compared without regard to case.
            if (currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "distributor").ToList().Count > 0)
            {
                int? SJ_NotSelfQty = 0;
                int? SJ_Qty = 0;
                int? SICAM_P_Qty = 0;
                int? Self_Qty = 0;
                pgDts.ForEach(u =>
                {
                    // Null quantities are written back as 0 on the caller's list items, so the
                    // sums never become null.
                    if (u.Qty == null || u.Qty.ToString().Trim() == "")
                    {
                        u.Qty = 0;
                    }
                    if (u.PG2 == "7SJ686" || u.PG2 == "7SJ58" || u.PG2 == "7SJ682" || u.PG2 == "7SJ683")
                    {
                        SJ_Qty = SJ_Qty + u.Qty;
                    }
                    else if (u.PG2 == "SICAM P1" || u.PG2 == "SICAM P2" || u.PG2 == "SICAM P3")
                    {
                        SICAM_P_Qty = SICAM_P_Qty + u.Qty;
                    }
                    else
                    {
                        SJ_NotSelfQty = SJ_NotSelfQty + u.Qty;
                    }
                });
                Self_Qty = SJ_Qty + SICAM_P_Qty;
                // Example: 10 units of 7SJ58 plus 80 of SICAM P2 pass, but adding one unit of any
                // other group fails.
                if (SJ_NotSelfQty == 0 && Self_Qty > 0 && SJ_Qty <= 15 && SICAM_P_Qty <= 100)
                {
                    result = true;
                }
                //自产判断--(时间判断)
                //获取当前时间
                DateTime dtNow = DateTime.Now.Date;
                // A null date converts to DateTime.MinValue, which gives a large negative day
                // count, so the date test fails.
                TimeSpan ts = Convert.ToDateTime(Bidding_Date) - dtNow;
                int dates = ts.Days;
                //招标时间在当前时间之后60天范围内
                if (dates >= 0 && dates <= 60)
                {
                    // This holds even when the quantity test failed, e.g. for a bid 30 days from
                    // today.
                    result = true;
                }
            }

            return result;
        }
    }
}
