/*
 * One mail template row: category and sub-category, subject and content text, organisation codes
 * and an Is_Enable flag. Is_Enable is bool?, so a null value is neither true nor false until
 * calling code decides how to treat it.
 */
using System;

namespace EMSPR.Model
{
    public class V_Base_Mail
    {
        public int ID { get; set; }
        public string Mail_Category { get; set; }
        public string Mail_Sub_Category { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Mail_Subject { get; set; }
        public string Mail_Content { get; set; }
        public bool? Is_Enable { get; set; }
        public string Mail_Sub_Category_Name { get; set; }
    }
}
