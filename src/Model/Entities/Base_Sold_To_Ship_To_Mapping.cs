/*
 * Maps a customer number to one ship-to address, giving its code, CN and EN name and address,
 * contact person, phone, province, city, PAB number and organization codes.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Sold_To_Ship_To_Mapping
    {
        public int? Create_By { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime Create_On { get; set; }
        public string Cusomer_NO { get; set; }
        public int ID { get; set; }
        public string Org2 { get; set; }
        public string PAB_NO { get; set; }
        public string Ship_To_Address_CN { get; set; }
        public string Ship_To_Address_Code { get; set; }
        public string Ship_To_Address_EN { get; set; }
        public string Ship_To_Contact_Person { get; set; }
        public string Ship_To_Name_CN { get; set; }
        public string Ship_To_Name_EN { get; set; }
        public string Ship_To_Tel { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        /// <summary>
        /// Free text; the class puts no limit on which values it holds.
        /// </summary>
        public string flag { get; set; }
        public string Org1 { get; set; }
        public string Ship_To_Province { get; set; }
        public string Ship_To_City { get; set; }
    }
}
