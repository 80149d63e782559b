/*
 * One requested part line with its type, vendor number, requested and approved quantities, and the
 * inventory amount and re-order point stored with it, all as nullable ints.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pre_Order_DT
    {
        public int? Approval_Qty { get; set; }
        public int? Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public int? Inventory_Amount { get; set; }
        public string MLFB { get; set; }
        public string MLFB_Type { get; set; }
        public int? Re_Order_Point { get; set; }
        public int? Request_Qty { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Vendor_NO { get; set; }
    }
}
