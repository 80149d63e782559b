/*
 * Joins one user to one role by their integer IDs, with the role object attached.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_User_Relation
    {
        public Auth_Role Auth_Role { get; set; }
        public int ID { get; set; }
        public int Role_ID { get; set; }
        public int User_ID { get; set; }
    }
}
