/*
 * Carries one flat row that pairs project details (names, branch, region, office, status, bidding
 * and approval dates) with workflow task fields (FORMID, TASKID, STEPLABEL). Every property has a
 * public setter, so a reader can fill it by name.
 */
using System;

namespace EMSPR.Model
{
    public class V_Project_Task
    {
        public string ASSIGNEDTOUSER { get; set; }
        public DateTime? Approved_Date { get; set; }
        public string BDM { get; set; }
        public DateTime? Bidding_Date { get; set; }
        public string Branch_Name_CN { get; set; }
        public string Branch_Name_EN { get; set; }
        /// <summary>
        /// Created_By and ID are plain ints and stay 0 if never set. Project_NO, Project_Source and
        /// UltimusStatus are nullable and can be null instead.
        /// </summary>
        public int Created_By { get; set; }
        public string Cusomer_NO { get; set; }
        public string End_User_Name_CN { get; set; }
        public int ID { get; set; }
        public string Level_4_Code { get; set; }
        public string Main_Office_ID { get; set; }
        public string Main_Office_Name { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Pab_List { get; set; }
        public int? Project_NO { get; set; }
        public string Project_Name_CN { get; set; }
        public string Project_Name_EN { get; set; }
        public int? Project_Source { get; set; }
        public string Project_Status { get; set; }
        public string Project_Status_Name { get; set; }
        public string Region_ID { get; set; }
        public string Region_Name { get; set; }
        public string SalesRegion_Name { get; set; }
        public int? UltimusStatus { get; set; }
        public string User_Name_CN { get; set; }
        public string User_Name_EN { get; set; }
        /// <summary>
        /// FORMID is a Guid, the same type as FormID in WF_Approval_His and FORMID in
        /// WF_Attachment.
        /// </summary>
        public Guid FORMID { get; set; }
        public string TASKID { get; set; }
        public string STEPLABEL { get; set; }
    }
}
