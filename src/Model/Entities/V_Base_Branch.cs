using System;

namespace EMSPR.Model
{
    public class V_Base_Branch
    {
        public int ID { get; set; }
        public string Level_1 { get; set; }
        public string Level_4_CN { get; set; }
        public string Level_4_EN { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Project_Special_Label { get; set; }
    }
}
