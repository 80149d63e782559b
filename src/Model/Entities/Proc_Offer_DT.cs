using System;

namespace EMSPR.Model
{
    public class Proc_Offer_DT
    {
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public string Mlfb { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string Product_Source { get; set; }
        public int? Sort_No { get; set; }
        public int? Initial_Qty { get; set; }
        public int? Approval_Qty { get; set; }
        public decimal? List_Price { get; set; }
        public decimal? Net_Price { get; set; }
    }
}
