/*
 * Maps a main office id to a region id within Org1 and Org2, with RBD and RGM values, both display
 * names and audit stamps. The _DG class has the same shape but Office_Approver where this has RGM.
 */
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
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string RBD { get; set; }
        public string RGM { get; set; }
        public string Main_Office_Name { get; set; }
        public string Region_Name { get; set; }
    }
}
