/*
 * Holds a Ship_To_Address_Code together with the Cusomer_NO, Org1, Org2 and PAB_NO it is listed
 * under.
 */
using System;

namespace EMSPR.Model
{
    public class V_ShipTOInfo
    {
        public string Cusomer_NO { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string PAB_NO { get; set; }
        public string Ship_To_Address_Code { get; set; }
    }
}
