using System;

namespace EMSPR.Model
{
    public class Base_PGList
    {
        public int? Create_By { get; set; }
        public DateTime? Create_Date { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_Date { get; set; }
    }
}
