/*
 * Holds one order line with requested, confirmed, shipped, received and feedback quantities, each
 * a separate nullable int. None is derived from another here: Has_Ship_Qty 4 and Has_Receive_Qty 3
 * leave HasNo_Receive_Qty at whatever was last set, not 1.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pab_Order_DT
    {
        public int? Can_Ship_Qty { get; set; }
        public DateTime? Confirm_Delivery_Date { get; set; }
        public string Description { get; set; }
        public decimal? Discount_Factor { get; set; }
        public Guid FORMID { get; set; }
        public int? Feedback_Qty { get; set; }
        public int? HasNo_Receive_Qty { get; set; }
        public int? Has_Receive_Qty { get; set; }
        public int? Has_Ship_Qty { get; set; }
        public int Id { get; set; }
        public decimal? List_Price { get; set; }
        public string Mlfb { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public DateTime? Requested_Elivery_Date { get; set; }
        public int? Ship_Status { get; set; }
        public int? Siemens_Can_Qty { get; set; }
        public int? Siemens_Has_Qty { get; set; }
        public int? Siemens_Qty { get; set; }
        public int? Sort_No { get; set; }
        /// <summary>
        /// Total_List_Price is stored beside List_Price and Discount_Factor, not computed from
        /// them.
        /// </summary>
        public decimal? Total_List_Price { get; set; }
    }
}
