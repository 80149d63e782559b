/*
 * A change-log row for an item, with part code, sort position, operation and amendment text, and
 * who changed it and when; Modify_BY is text, not an int id.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pab_Product_Change_Log
    {
        public string Amendments { get; set; }
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public string Mlfb { get; set; }
        public string Modify_BY { get; set; }
        public DateTime? Modify_Date { get; set; }
        public string Operate { get; set; }
        public int? Sort_No { get; set; }
    }
}
