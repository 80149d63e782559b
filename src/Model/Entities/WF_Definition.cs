using System;

namespace EMSPR.Model
{
    public class WF_Definition
    {
        public string Branch { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public bool? Is_valid { get; set; }
        public string OEM_Type { get; set; }
        public string Office { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Project_Type { get; set; }
        public string Region { get; set; }
        public string SPR_Type { get; set; }
        public string Special_Agreement_NO { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public int WF_Definition_ID { get; set; }
        public string WF_Definition_Name { get; set; }
        public string WF_Type { get; set; }
    }
}
