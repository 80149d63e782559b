/*
 * Holds named parameter values as text for each organization pair and WF_Category, so callers must
 * parse Para_Value into any other type.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Sys_Parameter
    {
        public int ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Para_Name { get; set; }
        public string Para_Value { get; set; }
        public string WF_Category { get; set; }
    }
}
