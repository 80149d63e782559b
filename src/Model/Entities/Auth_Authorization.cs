using System;

namespace EMSPR.Model
{
    public class Auth_Authorization
    {
        public string Object_ID { get; set; }
        public string Object_Type { get; set; }
        public string Resource_ID { get; set; }
        public string Resource_Type { get; set; }
    }
}
