/*
 * One ship or receive event for the line PabOrder_DT_Id under Req_NO, with batch number and
 * quantity. Is_Ship and Is_Receive are independent bool? flags, so one row can be both, neither,
 * or null.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pab_Ship_Receive
    {
        public int Id { get; set; }
        public bool? Is_Receive { get; set; }
        public bool? Is_Ship { get; set; }
        public int? PabOrder_DT_Id { get; set; }
        public DateTime? Receive_Date { get; set; }
        public string Req_NO { get; set; }
        public int? Ship_Batch { get; set; }
        public DateTime? Ship_Date { get; set; }
        public int? Ship_Qty { get; set; }
    }
}
