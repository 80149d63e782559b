/*
 * Describes a role record with a name, mark, validity flag, organization codes and audit fields,
 * and holds the user links that connect it to users through Auth_User_Relation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace EMSPR.Model
{
    public class Auth_Role
    {
        public List<Auth_User_Relation> Auth_User_Relation { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public bool Is_Valid { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        /// <summary>
        /// Marks Role_ID as the primary key for layers that read data annotations.
        /// </summary>
        [Key]
        public int Role_ID { get; set; }
        public string Role_Mark { get; set; }
        public string Role_Name { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
