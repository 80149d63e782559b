/*
 * Auth_Internal_User_Profile row for BaseDAL with an identity ID key; it has no collection or
 * entity-reference properties, so reads fill nothing beyond its columns.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_Internal_User_Profile
    {
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Email { get; set; }
        public string GID { get; set; }
        public int ID { get; set; }
        public string Login_ID { get; set; }
        public string Main_Office_ID { get; set; }
        public string Sales_Sub_Type { get; set; }
        public string Sales_Type { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string User_Name_CN { get; set; }
        public string User_Name_EN { get; set; }
        /// <summary>
        /// A null Is_Valid keeps the stored value on Update; false overwrites it.
        /// </summary>
        public bool? Is_Valid { get; set; }
        public string Tel { get; set; }
        public string Department { get; set; }
    }
}
