/*
 * Holds the same LoA decimals, times and codes as Base_LoA for a user login ID, narrowed further
 * by PG0 through PG3 values.
 */
using System;

namespace EMSPR.Model
{
    public class Base_LoA_PG
    {
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string User_Login_ID { get; set; }
        /// <summary>
        /// These are four separate strings; nothing here requires a deeper level to be set only
        /// when the shallower ones are.
        /// </summary>
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public decimal? LoA_Discount_Off { get; set; }
        public decimal? LoA_Margin { get; set; }
        public decimal? LoA_Volume { get; set; }
        public DateTime? Active_Time { get; set; }
        public DateTime? Inactive_Time { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string SLC_ID { get; set; }
        public string OC_ID { get; set; }
    }
}
