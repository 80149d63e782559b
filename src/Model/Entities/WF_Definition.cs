/*
 * Describes one workflow definition row. It has descriptive columns such as region, branch,
 * office, Org1/Org2, project, SPR and OEM types, key account, sold-to and sales login. It also has
 * twenty string slots, Node1 to Node20, plus audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EMSPR.Model
{
    public class WF_Definition
    {
        public string Branch { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public bool? Is_valid { get; set; }
        public string OEM_Type { get; set; }
        public string Office { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Project_Type { get; set; }
        public string Region { get; set; }
        public string SPR_Type { get; set; }
        public string Special_Agreement_NO { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        /// <summary>
        /// [Key] marks WF_Definition_ID as the primary key for data-annotation consumers such as
        /// Entity Framework. Its name does not follow the Id or ClassNameId convention that would
        /// find it otherwise.
        /// </summary>
        [Key]
        public int WF_Definition_ID { get; set; }
        public string WF_Definition_Name { get; set; }
        public string WF_Type { get; set; }
        public string Key_Account { get; set; }
        /// <summary>
        /// Node1 to Node20 are separate string properties, not a list, so code that reads them must
        /// name each one, and a twenty-first node needs a new property.
        /// </summary>
        public string Node1 { get; set; }
        public string Node2 { get; set; }
        public string Node3 { get; set; }
        public string Node4 { get; set; }
        public string Node5 { get; set; }
        public string Node6 { get; set; }
        public string Node7 { get; set; }
        public string Node8 { get; set; }
        public string Node9 { get; set; }
        public string Node10 { get; set; }
        public string Node11 { get; set; }
        public string Node12 { get; set; }
        public string Node13 { get; set; }
        public string Node14 { get; set; }
        public string Node15 { get; set; }
        public string Node16 { get; set; }
        public string Node17 { get; set; }
        public string Node18 { get; set; }
        public string Node19 { get; set; }
        public string Node20 { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string Sales_Login_ID { get; set; }
        public string Sold_To { get; set; }
        public int? Version { get; set; }
        /// <summary>
        /// WF_Category also appears on WF_Predefined_Nodes, which carries Node_ID, Node_Name and
        /// Sort under a category.
        /// </summary>
        public string WF_Category { get; set; }
    }
}
