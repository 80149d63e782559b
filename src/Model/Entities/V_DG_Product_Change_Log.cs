using System;

namespace EMSPR.Model
{
    public class V_DG_Product_Change_Log
    {
        public DateTime? Modify_Date { get; set; }
        public string Project_NO { get; set; }
    }
}
