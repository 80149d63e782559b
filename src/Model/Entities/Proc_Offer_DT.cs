/*
 * Holds one line of an offer as a plain property bag with a part code, four product-group strings,
 * quantities, and list, net, discount, cost and margin figures. FORMID has the same name and Guid
 * type as Proc_Offer's key and is the only field here that can tie the line to an offer.
 */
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
        /// <summary>
        /// Sort_No is nullable, so where lines with no value land in an ordering depends on how the
        /// consumer sorts nulls.
        /// </summary>
        public int? Sort_No { get; set; }
        public int? Initial_Qty { get; set; }
        public int? Approval_Qty { get; set; }
        public decimal? List_Price { get; set; }
        public decimal? Net_Price { get; set; }
        public string A_Grade { get; set; }
        public decimal? GA_Price { get; set; }
        public string GA_Currency { get; set; }
        public decimal? Gross_Margin_After_SGA { get; set; }
        public decimal? HK_Cost { get; set; }
        public decimal? HK_Margin { get; set; }
        public decimal? SK_Cost { get; set; }
        public decimal? SK_Margin { get; set; }
        public decimal? PK_Cost { get; set; }
        public decimal? PK_Margin { get; set; }
        public string Description { get; set; }
        public decimal? Standard_Discount_Off { get; set; }
        public decimal? Initial_Special_Discount_Off { get; set; }
        public decimal? Approval_Special_Discount_Off { get; set; }
        /// <summary>
        /// Totals are stored, not computed from price and quantity here, so changing Net_Price or
        /// Approval_Qty leaves Total_Net_Price unchanged until other code updates it; 3 units at 10
        /// do not become 30 on their own.
        /// </summary>
        public decimal? Total_List_Price { get; set; }
        public decimal? Total_Net_Price { get; set; }
        public decimal? Gross_Margin { get; set; }
    }
}
