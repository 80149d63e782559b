using System;

namespace EMSPR.Model
{
    public class Auth_Role
    {
        public string Auth_User_Relation { get; set; }
        public string Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public bool? Is_Valid { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Role_ID { get; set; }
        public string Role_Mark { get; set; }
        public string Role_Name { get; set; }
        public string Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
