using System;

namespace EMSPR.Model
{
    public class Base_Sold_To
    {
        public string Company_Name_CN { get; set; }
        public string Company_Name_EN { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Cusomer_NO { get; set; }
        public int ID { get; set; }
        public bool Is_Distributor { get; set; }
        public bool? Is_Valid { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
