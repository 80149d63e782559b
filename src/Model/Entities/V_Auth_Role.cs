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
    }
}
