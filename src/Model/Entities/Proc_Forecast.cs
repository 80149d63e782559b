/*
 * Holds a forecast row for one offer, MLFB and fiscal year on a form identified by a Guid FORMID,
 * with fifteen nullable integers P1 through P15 and audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Forecast
    {
        public int? Created_By { get; set; }
        /// <summary>
        /// Non-nullable, unlike Update_On, so an unset creation time is DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime Created_On { get; set; }
        public Guid FORMID { get; set; }
        public string Fiscal_Year { get; set; }
        public int ID { get; set; }
        public string Offer_NO { get; set; }
        /// <summary>
        /// Each of the fifteen is nullable, so null and zero are different values.
        /// </summary>
        public int? P1 { get; set; }
        public int? P10 { get; set; }
        public int? P11 { get; set; }
        public int? P12 { get; set; }
        public int? P13 { get; set; }
        public int? P14 { get; set; }
        public int? P15 { get; set; }
        public int? P2 { get; set; }
        public int? P3 { get; set; }
        public int? P4 { get; set; }
        public int? P5 { get; set; }
        public int? P6 { get; set; }
        public int? P7 { get; set; }
        public int? P8 { get; set; }
        public int? P9 { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string MLFB { get; set; }
    }
}
