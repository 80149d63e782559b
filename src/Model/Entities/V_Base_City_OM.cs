/*
 * Maps a city code to an OM value within Org1 and Org2, with City_Name and OM_Name display text
 * and audit stamps.
 */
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
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string City_Name { get; set; }
        public string OM_Name { get; set; }
    }
}
