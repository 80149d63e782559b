/*
 * Same fields as Proc_Project_Change_Log, with int? Modify_BY and Project_NO, plus User_Name_CN
 * text that sits beside the id rather than replacing it.
 */
using System;

namespace EMSPR.Model
{
    public class V_Project_Change_Log
    {
        public int? Modify_BY { get; set; }
        public DateTime? Modify_Date { get; set; }
        public string Modify_Element { get; set; }
        public string New_Data { get; set; }
        public string Original_Data { get; set; }
        public int? Project_NO { get; set; }
        public string User_Name_CN { get; set; }
    }
}
