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
    }
}
