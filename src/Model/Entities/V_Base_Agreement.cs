using System;

namespace EMSPR.Model
{
    public class V_Base_Agreement
    {
        public string Agreement_NO { get; set; }
        public int ID { get; set; }
    }
}
