/*
 * Holds one project registration form keyed by a Guid FORMID, with applicant, office, region and
 * approver, project names, location, bidding and OI dates, volumes, status values, comments and
 * involved parties, plus organization codes and creation and modification fields.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_DG_Project_Registry
    {
        public string Applicant_Name { get; set; }
        public DateTime? Bidding_Date { get; set; }
        public string City_Code { get; set; }
        public string Created_By { get; set; }
        public DateTime? Created_Date { get; set; }
        /// <summary>
        /// Marks FORMID as the primary key; the Proc_DG_Project_*_DT classes carry a Guid FORMID of
        /// the same type.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid FORMID { get; set; }
        public bool? IS_Self { get; set; }
        public int? Incident { get; set; }
        public string Main_Office_ID { get; set; }
        public string Modified_By { get; set; }
        public DateTime? Modified_Date { get; set; }
        public string Office_Approver { get; set; }
        public string ProcessName { get; set; }
        public string Project_NO { get; set; }
        public string Project_Name_CN { get; set; }
        public string Project_Name_EN { get; set; }
        public string RBD { get; set; }
        public string Region_ID { get; set; }
        /// <summary>
        /// Status is a nullable int and Project_Status is a separate string, and the class does not
        /// keep the two consistent.
        /// </summary>
        public int? Status { get; set; }
        public DateTime? OI_Date { get; set; }
        public decimal? OI_Volume { get; set; }
        public string Project_Status { get; set; }
        public string Project_Address { get; set; }
        public string Province_Code { get; set; }
        public string End_User_Name_CN { get; set; }
        public string Level_4_Code_Name { get; set; }
        public string Distributor_Name { get; set; }
        public string SI_Name { get; set; }
        public string Win_Rate { get; set; }
        /// <summary>
        /// Two independent nullable decimals; nothing here derives the current volume from the
        /// initial one.
        /// </summary>
        public decimal? Cur_Project_Volume { get; set; }
        public decimal? Init_Project_Volume { get; set; }
        public string Sales_Comments { get; set; }
        public string OA_Comments { get; set; }
        public string Project_Nation { get; set; }
        public string Project_Country { get; set; }
        public string Involved_Sales_Name { get; set; }
        public bool? IS_Distributor_Involved { get; set; }
        public string Applicant_Type { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        /// <summary>
        /// Tells the data layer that the database assigns ID when a row is inserted; it is an
        /// identity column alongside the Guid key rather than the key itself.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
    }
}
