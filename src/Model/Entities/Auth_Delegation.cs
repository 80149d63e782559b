/*
 * Auth_Delegation row as BaseDAL maps it: ID is the identity key, and Function, Org1 and Org2 are
 * plain text columns.
 */
using System;

namespace EMSPR.Model
{
    public class Auth_Delegation
    {
        public string Approver { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("Delegate Person")]
        public string Delegate_Person { get; set; }
        public string Function { get; set; }
        public int ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public DateTime Valid_End { get; set; }
        public DateTime Valid_Start { get; set; }
    }
}
