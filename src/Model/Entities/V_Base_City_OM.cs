using System;

namespace EMSPR.Model
{
    public class V_Base_City_OM
    {
        public string City_Code { get; set; }
        public int ID { get; set; }
        public string OM { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
    }
}
