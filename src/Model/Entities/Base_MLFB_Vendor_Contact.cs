/*
 * Links a vendor number to a contact mail address and a function label, with creation and update
 * audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_MLFB_Vendor_Contact
    {
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public string Function { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Vendor_NO { get; set; }
        public string Vendor_Contact_Mail { get; set; }
    }
}
