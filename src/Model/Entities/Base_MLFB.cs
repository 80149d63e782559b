/*
 * Describes one material record: identifiers and sort options, descriptions, list and GA prices
 * each with a separate currency string, sales and distribution codes, units, vendor data and
 * classification strings, plus creation and update audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_MLFB
    {
        public string Country { get; set; }
        public int? Create_By { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime Create_On { get; set; }
        public string Description { get; set; }
        public string GA_Currency { get; set; }
        /// <summary>
        /// Prices are nullable decimals and their currencies are separate strings; nothing in the
        /// class converts between currencies or checks that a price has a currency.
        /// </summary>
        public decimal? GA_Price { get; set; }
        public int ID { get; set; }
        public decimal? List_Price { get; set; }
        public string List_Price_Currency { get; set; }
        public string Mlfb_Sort_Option { get; set; }
        public string Sales_Org { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Mlfb_Sort { get; set; }
        public string Mlfb_Options { get; set; }
        public string Description_CN { get; set; }
        public string Profit_Center { get; set; }
        /// <summary>
        /// Nullable, so null means no minimum was recorded rather than a minimum of zero.
        /// </summary>
        public int? Min_Qty { get; set; }
        public string Material_Status { get; set; }
        public string Dist_Channel { get; set; }
        public string Mlfb_Print { get; set; }
        public string Material_Group { get; set; }
        public string Item_Category { get; set; }
        public string GBK { get; set; }
        public string Product_Hierarchy { get; set; }
        public string Vendor_Name { get; set; }
        public string Vendor_NO { get; set; }
        public string Price_Group { get; set; }
        /// <summary>
        /// Units are kept as text, not numbers, so any arithmetic needs the caller to parse them.
        /// </summary>
        public string Price_Unit { get; set; }
        public string Order_Price_Unit { get; set; }
        public string Material_Pricing_Group { get; set; }
        public string X { get; set; }
        public string Aun { get; set; }
        public string Y { get; set; }
        public string Bun { get; set; }
        public string Measurement_Unit_Text_A { get; set; }
        public string Measurement_Unit_Text_B { get; set; }
        public string Material_Source { get; set; }
        public string Mlfb_Type { get; set; }
        public string Pdt_Grt { get; set; }
        public string PID { get; set; }
        public string ProductNamePGR { get; set; }
    }
}
