using System;

namespace EMSPR.Model
{
    public class V_Base_Main_Office_Region
    {
        public int ID { get; set; }
        public string Main_Office_ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Region_ID { get; set; }
    }
}
