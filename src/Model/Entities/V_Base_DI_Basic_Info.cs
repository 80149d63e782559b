/*
 * One reference row with Chinese and English names and addresses, a CNOC number, duty seller id
 * and name, region and registration city codes, and a nullable int status.
 */
using System;

namespace EMSPR.Model
{
    public class V_Base_DI_Basic_Info
    {
        public string Address_Cn { get; set; }
        public string Address_En { get; set; }
        public string CNOC_NO { get; set; }
        public string Di_Name_Cn { get; set; }
        public string Di_Name_En { get; set; }
        public string Duty_Saler_ID { get; set; }
        public string Duty_Saler_Name { get; set; }
        public int ID { get; set; }
        public string Region_Code { get; set; }
        public string Registration_City_Code { get; set; }
        public int? Status { get; set; }
        public string Tip_Di_Number { get; set; }
    }
}
