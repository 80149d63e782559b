using System;

namespace EMSPR.Model
{
    public class Auth_User_Relation
    {
        public string Role_ID { get; set; }
        public string User_ID { get; set; }
    }
}
