/*
 * Auth_External_User_Profile row for BaseDAL, keyed by its identity ID; any nullable field left
 * null is skipped by Update and keeps its column's value.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_External_User_Profile
    {
        public string Company_Name { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Customer_NO { get; set; }
        public string Email { get; set; }
        public string ExternalType { get; set; }
        public int ID { get; set; }
        /// <summary>
        /// A null IsGroup leaves the stored value unchanged on Update, while false is written.
        /// </summary>
        public bool? IsGroup { get; set; }
        public string Login_ID { get; set; }
        public string Main_Office_ID { get; set; }
        public string PAB_NO { get; set; }
        public string Sold_To_Branch_Code { get; set; }
        public string Sub_Customer_Name { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string User_Name_CN { get; set; }
        public string Tel { get; set; }
    }
}
