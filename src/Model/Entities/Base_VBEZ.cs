/*
 * Pairs a login ID with VBEZ_Info text under an integer ID.
 */
using System;

namespace EMSPR.Model
{
    public class Base_VBEZ
    {
        public int ID { get; set; }
        public string Login_ID { get; set; }
        public string VBEZ_Info { get; set; }
    }
}
