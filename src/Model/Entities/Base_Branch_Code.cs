/*
 * Maps a customer number to license and signing codes for a FYear_Code within an optional start
 * and end date, and carries no audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Branch_Code
    {
        public string Customer_NO { get; set; }
        public DateTime? End_Date { get; set; }
        public string FYear_Code { get; set; }
        public int ID { get; set; }
        public string License_Region_Code { get; set; }
        public string License_Zone_Code { get; set; }
        public string Sign_BU_Code { get; set; }
        public string Sign_Group_Code { get; set; }
        public string Sign_Product_Code { get; set; }
        public DateTime? Start_Date { get; set; }
    }
}
