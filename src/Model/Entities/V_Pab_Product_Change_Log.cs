using System;

namespace EMSPR.Model
{
    public class V_Pab_Product_Change_Log
    {
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public DateTime? Modify_Date { get; set; }
    }
}
