/*
 * Holds one technical-review record for a product within an order and project. It covers the
 * drawings and files exchanged, up to three reviewing users with their times, the reasons for each
 * kind of rejection, the review round and the status. Enum_TechReviewStatus names Status 1 Draft
 * and 4 Finished.
 */
using System;

namespace EMSPR.Model
{
    public class WF_Tech_Review
    {
        /// <summary>
        /// Each file is kept as a pair of strings, a file value and a name, for example
        /// COC_Reject_Draft_File with COC_Reject_Draft_File_Name, or Draft_Path with Draft_Name.
        /// </summary>
        public string COC_Reject_Draft_File { get; set; }
        public string COC_Reject_Draft_File_Name { get; set; }
        public string COC_Reject_Draft_Reason { get; set; }
        public string Comment { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Customer_No { get; set; }
        public string Customer_Reject_Diagram_File { get; set; }
        public string Customer_Reject_Diagram_File_Name { get; set; }
        public string Customer_Reject_Diagram_Reason { get; set; }
        public string Customer_Reject_MLFB_File { get; set; }
        public string Customer_Reject_MLFB_File_Name { get; set; }
        public string Customer_Reject_MLFB_Reason { get; set; }
        public string Diagram_No1_Name { get; set; }
        public string Diagram_No1_Path { get; set; }
        public string Diagram_No2_Name { get; set; }
        public string Diagram_No2_Path { get; set; }
        public string Draft_Name { get; set; }
        public string Draft_Path { get; set; }
        public int Id { get; set; }
        public string Illustrative_Diagram_Name { get; set; }
        public string Illustrative_Diagram_Path { get; set; }
        /// <summary>
        /// Is_Standard is a nullable int rather than a bool, so it can hold null or any integer,
        /// not only 0 and 1.
        /// </summary>
        public int? Is_Standard { get; set; }
        public string Order_DT_Id { get; set; }
        public string Order_NO { get; set; }
        public string Product_Id { get; set; }
        public string Product_Pdf_Location { get; set; }
        public string Project_Id { get; set; }
        public int? Round { get; set; }
        public string Sec_Diagram_NO { get; set; }
        public string Special_Require_Desc { get; set; }
        public int? Status { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        /// <summary>
        /// User_No1 to User_No3 each come as an id, a name and a time, all nullable, so a slot not
        /// yet filled stays null.
        /// </summary>
        public int? User_No1 { get; set; }
        public string User_No1_Name { get; set; }
        public DateTime? User_No1_Time { get; set; }
        public int? User_No2 { get; set; }
        public string User_No2_Name { get; set; }
        public DateTime? User_No2_Time { get; set; }
        public int? User_No3 { get; set; }
        public string User_No3_Name { get; set; }
        public DateTime? User_No3_Time { get; set; }
    }
}
