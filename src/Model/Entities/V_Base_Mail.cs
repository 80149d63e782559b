using System;

namespace EMSPR.Model
{
    public class V_Base_Mail
    {
        public int ID { get; set; }
        public string Mail_Category { get; set; }
        public string Mail_Sub_Category { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
    }
}
