/*
 * Holds the header of an agreement identified by Agreement_NO text, with its date window, factory,
 * sales and branch codes, organization codes and audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Agreement
    {
        public string Agreement_NO { get; set; }
        public int? Create_By { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Factory_ID { get; set; }
        public string Dis_NO { get; set; }
        public string Sold_To_Branch_Code { get; set; }
        public string Request_Type_Code { get; set; }
        public string Sales_ID { get; set; }
        public string FYear_Code { get; set; }
        /// <summary>
        /// Both ends of the window are nullable, and the class does not check that Start_Date comes
        /// before End_Date.
        /// </summary>
        public DateTime? Start_Date { get; set; }
        public DateTime? End_Date { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Multi_Sales_Type { get; set; }
        public string Multi_Sales_Sub_Type { get; set; }
    }
}
