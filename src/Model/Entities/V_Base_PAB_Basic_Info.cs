/*
 * One reference row with PAB number, Chinese and English names, Address and EN_Address, city,
 * office and region codes, SAP number, and duty sales id and name. status is a string here, unlike
 * the int? Status of most other rows, so comparisons on it are text comparisons.
 */
using System;

namespace EMSPR.Model
{
    public class V_Base_PAB_Basic_Info
    {
        public string Address { get; set; }
        public string CNOC_NO { get; set; }
        public string City_Code { get; set; }
        public string Duty_Saler_Name { get; set; }
        public string Duty_Sales_ID { get; set; }
        public string EN_Address { get; set; }
        public int ID { get; set; }
        public string Office_Code { get; set; }
        public string PAB_NO { get; set; }
        public string PAB_Name_CN { get; set; }
        public string PAB_Name_EN { get; set; }
        public string Region_Code { get; set; }
        public string SAP_NO { get; set; }
        public string status { get; set; }
    }
}
