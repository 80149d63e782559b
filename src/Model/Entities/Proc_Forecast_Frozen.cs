/*
 * Holds a frozen forecast row for an offer and fiscal year on a form identified by a Guid FORMID,
 * with a month number, three nullable quantity fields and audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Forecast_Frozen
    {
        public int? Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
        public string Fiscal_Year { get; set; }
        public int? Forecast_ANM_Qty { get; set; }
        public int? Forecast_CM_Qty { get; set; }
        public int? Forecast_NM_Qty { get; set; }
        public int ID { get; set; }
        public int? Month { get; set; }
        public string Offer_NO { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
