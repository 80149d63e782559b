/*
 * Holds one detail line of an agreement, matched to its header only by the Agreement_NO string,
 * with PG0 to PG4 codes, an exclusion rule and stepped amounts.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Agreement_Detail
    {
        public string Agreement_NO { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string PG4 { get; set; }
        public string Exclude_Rule { get; set; }
        /// <summary>
        /// These are six independent nullable decimals; nothing here orders the steps or ties each
        /// one to its discount.
        /// </summary>
        public decimal? Step1 { get; set; }
        public decimal? Step2 { get; set; }
        public decimal? Step3 { get; set; }
        public decimal? Step1_Discount { get; set; }
        public decimal? Step2_Discount { get; set; }
        public decimal? Step3_Discount { get; set; }
    }
}
