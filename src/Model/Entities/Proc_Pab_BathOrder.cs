using System;

namespace EMSPR.Model
{
    public class Proc_Pab_BathOrder
    {
        public string Create_By { get; set; }
        public DateTime? Order_Date { get; set; }
        public string Order_NO { get; set; }
        public string Order_Qty { get; set; }
        public string PabOrder_DT_Id { get; set; }
        public string Req_NO { get; set; }
    }
}
