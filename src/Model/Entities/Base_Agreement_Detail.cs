using System;

namespace EMSPR.Model
{
    public class Base_Agreement_Detail
    {
        public string Agreement_NO { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public int ID { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
