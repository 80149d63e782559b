using System;

namespace EMSPR.Model
{
    public class Base_Holiday
    {
        public DateTime? Holiday_Date { get; set; }
        public string Holiday_Type { get; set; }
    }
}
