/*
 * Auth_Authorization row for BaseDAL; its int ID is the key, which the database assigns on insert.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_Authorization
    {
        public int ID { get; set; }
        public int Object_ID { get; set; }
        public int Object_Type { get; set; }
        public int Resource_ID { get; set; }
        public int Resource_Type { get; set; }
    }
}
