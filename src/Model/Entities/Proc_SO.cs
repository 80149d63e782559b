/*
 * Links an order number string to an SO_NO string, with an int ID and creation and update stamps.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_SO
    {
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public int ID { get; set; }
        public string Order_NO { get; set; }
        public string SO_NO { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
