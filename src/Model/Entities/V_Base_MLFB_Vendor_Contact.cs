using System;

namespace EMSPR.Model
{
    public class V_Base_MLFB_Vendor_Contact
    {
        public string Function { get; set; }
        public int ID { get; set; }
        public string Vendor_Contact_Mail { get; set; }
        public string Vendor_NO { get; set; }
        public string Function_Name { get; set; }
    }
}
