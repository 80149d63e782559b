using System;

namespace EMSPR.Model
{
    public class Base_Sold_To_Contact
    {
        public string Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Cusomer_NO { get; set; }
        public string Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
