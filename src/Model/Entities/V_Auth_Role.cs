/*
 * One role row with id, name, mark and organisation codes plus their display names. Is_Valid is a
 * plain bool, so it is never null and a new object starts false.
 */
using System;

namespace EMSPR.Model
{
    public class V_Auth_Role
    {
        public bool Is_Valid { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public int Role_ID { get; set; }
        public string Role_Name { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Role_Mark { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Org1_Name { get; set; }
        public string Org2_Name { get; set; }
    }
}
