/*
 * Links a customer number to a BA login ID with a description and creation fields, but no update
 * fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Sold_To_Regional_BA
    {
        public string BA_Login_ID { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Cusomer_NO { get; set; }
        public int ID { get; set; }
        public string Description { get; set; }
    }
}
