/*
 * Holds cost and standard discount figures for one MLFB sort option, classified by PG0 through PG7
 * and bounded by active and inactive times, with validity, organization and audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_MLFB_MD
    {
        public DateTime? Active_Time { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public decimal? HK_Cost { get; set; }
        public int ID { get; set; }
        public DateTime? Inactive_Time { get; set; }
        public bool? Is_Valid { get; set; }
        public string MLFB_Sort_Option { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        /// <summary>
        /// These are eight independent strings; the class does not require any level to be filled.
        /// </summary>
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string PG4 { get; set; }
        public string PG5 { get; set; }
        public string PG6 { get; set; }
        public string PG7 { get; set; }
        /// <summary>
        /// Costs are nullable decimals, so null means unset rather than zero.
        /// </summary>
        public decimal? PK_Cost { get; set; }
        public decimal? SK_Cost { get; set; }
        public decimal? Standard_Discount_Off { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
