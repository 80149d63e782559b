/*
 * Lists an OEM with its number, CN and EN names, type, province, city, branch level code, sales
 * login and nullable status, and declares no key attribute.
 */
using System;

namespace EMSPR.Model
{
    public class Base_OEM_List
    {
        public string Level_4_Code { get; set; }
        public string NO { get; set; }
        public string OEM_City { get; set; }
        public string OEM_NO { get; set; }
        public string OEM_Name_CN { get; set; }
        public string OEM_Name_EN { get; set; }
        public string OEM_Province { get; set; }
        public string OEM_Type { get; set; }
        public string Sales_Login_ID { get; set; }
        public int? Status { get; set; }
    }
}
