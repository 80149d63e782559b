/*
 * Ties a User_ID string to Branch, Main_Office, Region, Sold_To and SPR_Type text values for each
 * organization pair, with audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_View_Management
    {
        public string Branch { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public string Main_Office { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Region { get; set; }
        public string SPR_Type { get; set; }
        public string Sold_To { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        /// <summary>
        /// A string here, unlike the int IDs used by Auth_User and by the audit columns.
        /// </summary>
        public string User_ID { get; set; }
    }
}
