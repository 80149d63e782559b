/*
 * Records a list price and its currency for an MLFB sort option within an organization pair, with
 * the creator and creation time but no update fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_MLFB_Price_History
    {
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public int ID { get; set; }
        public decimal? List_Price { get; set; }
        public string List_Price_Currency { get; set; }
        public string Mlfb_Sort_Option { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
    }
}
