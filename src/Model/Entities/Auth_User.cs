/*
 * Describes a login account with its type, password text, nullable validity flag and audit fields,
 * linked to roles through a list of Auth_User_Relation records.
 */
using System;
using System.Collections.Generic;

namespace EMSPR.Model
{
    public class Auth_User
    {
        /// <summary>
        /// Null until assigned, because the property has no initializer.
        /// </summary>
        public List<Auth_User_Relation> Auth_User_Relation { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public int ID { get; set; }
        public bool? Is_Valid { get; set; }
        public string Login_ID { get; set; }
        public string Password { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string User_Type { get; set; }
    }
}
