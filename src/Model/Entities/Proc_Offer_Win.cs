/*
 * Records one outcome row keyed by Formid, with a Win_Status text, a bidding file status, audit
 * stamps and three slots of code, name and ratio named VBEZ1 to VBEZ3.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Offer_Win
    {
        public string Bidding_File_Status { get; set; }
        public string CoC { get; set; }
        public int? Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public Guid Formid { get; set; }
        public string Sales_Login_ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string VBEZ1 { get; set; }
        public string VBEZ1_Name { get; set; }
        /// <summary>
        /// Each ratio is an independent decimal? and nothing here checks that the three add up to
        /// any total or that a filled code has a ratio.
        /// </summary>
        public decimal? VBEZ1_Ratio { get; set; }
        public string VBEZ2 { get; set; }
        public string VBEZ2_Name { get; set; }
        public decimal? VBEZ2_Ratio { get; set; }
        public string VBEZ3 { get; set; }
        public string VBEZ3_Name { get; set; }
        public decimal? VBEZ3_Ratio { get; set; }
        public string Win_Status { get; set; }
        public DateTime? WinLossUpdatedOn { get; set; }
    }
}
