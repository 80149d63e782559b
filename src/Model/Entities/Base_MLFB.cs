using System;

namespace EMSPR.Model
{
    public class Base_MLFB
    {
        public string Country { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Description { get; set; }
        public string GA_Currency { get; set; }
        public decimal? GA_Price { get; set; }
        public int ID { get; set; }
        public decimal? List_Price { get; set; }
        public string List_Price_Currency { get; set; }
        public string Mlfb_Sort_Option { get; set; }
        public string Sales_Org { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
