/*
 * Records an SGA number against a buyer and MLFB with an amount, description, special purchase
 * text and an optional Valid_Till date, plus audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_SGA_Quota_Record
    {
        public string Buyer_NO { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public string MLFB { get; set; }
        public string SGA_NO { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public DateTime? Valid_Till { get; set; }
        public string Special_Purchase { get; set; }
        /// <summary>
        /// Nullable, so a missing amount is null rather than zero.
        /// </summary>
        public decimal? Amount { get; set; }
        public string Description { get; set; }
    }
}
