/*
 * Holds a customer company record with CN and EN names and addresses, province, city, branch code,
 * organization codes, distributor and validity flags, and audit fields.
 */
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
        /// <summary>
        /// A plain bool, so an unset value is false, while Is_Valid below is nullable and may be
        /// null.
        /// </summary>
        public bool Is_Distributor { get; set; }
        public bool? Is_Valid { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Sold_To_Branch_Code { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Address_CN { get; set; }
        public string Address_EN { get; set; }
    }
}
