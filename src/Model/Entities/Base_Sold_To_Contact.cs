/*
 * Holds only a customer number with an ID and audit fields; it declares no contact details.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Sold_To_Contact
    {
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public string Cusomer_NO { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
