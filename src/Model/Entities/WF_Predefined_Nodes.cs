/*
 * Names one node (Node_ID, Node_Name) within a WF_Category, with a nullable Sort and an Is_Valid
 * flag.
 */
using System;

namespace EMSPR.Model
{
    public class WF_Predefined_Nodes
    {
        public bool Is_Valid { get; set; }
        public int? Sort { get; set; }
        public string WF_Category { get; set; }
        public string Node_ID { get; set; }
        public string Node_Name { get; set; }
    }
}
