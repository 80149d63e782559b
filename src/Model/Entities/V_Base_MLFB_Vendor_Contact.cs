/*
 * Links a vendor number and function code to a contact mail string, with the function's display
 * name and audit stamps.
 */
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
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
