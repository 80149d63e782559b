/*
 * Holds one project registration with names, source, location codes, organisation, approvers,
 * potential volume and dates. Three annotations give the database ownership of values: FORMID is
 * the key, Project_NO is generated on insert, and ID is computed by the database. Code should read
 * both numbers back after saving rather than set them. Created_Date is the only non-nullable date
 * here and defaults to DateTime.MinValue.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Project_Registry
    {
        public string Applicant { get; set; }
        public string BDM { get; set; }
        public string City_Code { get; set; }
        public int? Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public Guid FORMID { get; set; }
        public int? Incident { get; set; }
        public string Level_4_Code { get; set; }
        public int? Modified_By { get; set; }
        public DateTime? Modified_Date { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// Nullable yet generated: before the insert it reads null, and the number only exists once
        /// the row is stored. The change log and V_Project_Registry hold Project_NO as the same
        /// int? type.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int? Project_NO { get; set; }
        public string Project_Name_CN { get; set; }
        public string Project_Name_EN { get; set; }
        public int? Project_Source { get; set; }
        public string Project_Source_NO { get; set; }
        public string Project_Status { get; set; }
        public string RBD { get; set; }
        public int? Status { get; set; }
        public DateTime? Valid_Date { get; set; }
        public string Delivery_Term { get; set; }
        public bool? Is_Special { get; set; }
        public string Main_Office_ID { get; set; }
        public string OM { get; set; }
        public string Province_Code { get; set; }
        public string RGM { get; set; }
        public string Region_ID { get; set; }
        public int? WF_Definition_ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Cusomer_NO { get; set; }
        public string End_User_Name_CN { get; set; }
        /// <summary>
        /// Pab_List is one string; any structure inside it is up to the code that writes and reads
        /// it.
        /// </summary>
        public string Pab_List { get; set; }
        public decimal? Potential_Volume { get; set; }
        public string Product_Line { get; set; }
        /// <summary>
        /// Win_Rate is text, so comparing rates numerically needs parsing first.
        /// </summary>
        public string Win_Rate { get; set; }
        public DateTime? Bidding_Date { get; set; }
        public DateTime? Approved_Date { get; set; }
        /// <summary>
        /// Computed means the database sets ID on insert and update and a mapper reads it back
        /// without writing it, so a value assigned in code does not reach the database.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Computed)]
        public int ID { get; set; }
    }
}
