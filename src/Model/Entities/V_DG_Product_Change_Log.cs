/*
 * One product change entry with original and new product text beside original and new quantity,
 * plus modifier, date and User_Name_CN; Project_NO is a string.
 */
using System;

namespace EMSPR.Model
{
    public class V_DG_Product_Change_Log
    {
        public string Modify_BY { get; set; }
        public DateTime? Modify_Date { get; set; }
        public string New_Product { get; set; }
        public int? New_Qty { get; set; }
        public string Original_Product { get; set; }
        public int? Original_Qty { get; set; }
        public string Project_NO { get; set; }
        public string User_Name_CN { get; set; }
    }
}
