/*
 * Stores one batch order entry, an order number, date and quantity, against the int
 * PabOrder_DT_Id, which has the same type as Proc_Pab_Order_DT.Id.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pab_BathOrder
    {
        public int? Create_By { get; set; }
        public int Id { get; set; }
        public DateTime? Order_Date { get; set; }
        public string Order_NO { get; set; }
        public int? Order_Qty { get; set; }
        public int? PabOrder_DT_Id { get; set; }
        public string Req_NO { get; set; }
    }
}
