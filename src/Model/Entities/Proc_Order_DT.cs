using System;

namespace EMSPR.Model
{
    public class Proc_Order_DT
    {
        public Guid FORMID { get; set; }
        public int Id { get; set; }
        public int? Initial_Qty { get; set; }
        public decimal? List_Price { get; set; }
        public string Mlfb { get; set; }
        public int? Offer_Qty { get; set; }
        public decimal? Offer_Special_Discount_Off { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string Product_Source { get; set; }
        public int? Sort_No { get; set; }
        public string Standard { get; set; }
        public string Description { get; set; }
    }
}
