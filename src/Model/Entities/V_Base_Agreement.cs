/*
 * Extends Base_Agreement with Factory_Name, Dis_Name and Request_Type_Name display text.
 */
using System;

namespace EMSPR.Model
{
    public class V_Base_Agreement : Base_Agreement
    {
        public string Factory_Name { get; set; }
        public string Dis_Name { get; set; }
        public string Request_Type_Name { get; set; }
    }
}
