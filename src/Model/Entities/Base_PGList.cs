using System;

namespace EMSPR.Model
{
    public class Base_PGList
    {
        public string Create_By { get; set; }
        public DateTime? Create_Date { get; set; }
        public int ID { get; set; }
        public string Update_By { get; set; }
        public DateTime? Update_Date { get; set; }
    }
}
