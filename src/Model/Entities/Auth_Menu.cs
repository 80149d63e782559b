/*
 * Auth_Menu row whose [Key] makes the int Menu_ID its identity key for BaseDAL.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_Menu
    {
        public bool? Is_Valid { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public int Menu_ID { get; set; }
        public string Menu_Key { get; set; }
        public string Menu_Key_Parent { get; set; }
        public int? Sort { get; set; }
    }
}
