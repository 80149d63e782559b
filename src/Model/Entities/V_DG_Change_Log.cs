/*
 * One logged field change with old and new text, element name, modifier and date. Project_NO and
 * Modify_BY are strings here, whereas Proc_Project_Change_Log holds them as int?.
 */
using System;

namespace EMSPR.Model
{
    public class V_DG_Change_Log
    {
        public string Modify_BY { get; set; }
        public DateTime? Modify_Date { get; set; }
        public string Modify_Element { get; set; }
        public string New_Data { get; set; }
        public string Original_Data { get; set; }
        public string Project_NO { get; set; }
        public string User_Name_CN { get; set; }
    }
}
