using System;

namespace EMSPR.Model
{
    public class Proc_Order
    {
        public string Applicant { get; set; }
        public string ApplicantManager { get; set; }
        public string ApplicantType { get; set; }
        public string Application { get; set; }
        public string BDM { get; set; }
        public string BD_TL { get; set; }
        public string Branch_Violation_Reason { get; set; }
        public string Category { get; set; }
        public string Cdd_Choice { get; set; }
        public string CoC { get; set; }
        public string Coordinator { get; set; }
        public int? Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public string Customer_No { get; set; }
        public Guid FORMID { get; set; }
        public decimal? Final_Discount_Off { get; set; }
        public string GM { get; set; }
        public decimal? Gross_Margin { get; set; }
        public int Id { get; set; }
        public int? Incident { get; set; }
        public string Key_Account_Name { get; set; }
        public string Level_4_Code { get; set; }
        public int? Modified_By { get; set; }
        public DateTime? Modified_Date { get; set; }
        public Guid Offer_Form_ID { get; set; }
        public string Order_NO { get; set; }
        public string Offer_No { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Pre_Order_No { get; set; }
        public string ProcessName { get; set; }
        public DateTime? Process_End_Date { get; set; }
        public string Project_Id { get; set; }
        public string Project_Name { get; set; }
        public int? Round { get; set; }
        public string SM { get; set; }
        public int? Sales_BA_Name { get; set; }
        public string Sold_To_Name_CN { get; set; }
        public string Special_Agreement_No { get; set; }
        public int? Status { get; set; }
        public decimal? Total_Price { get; set; }
        public string VBEZ1 { get; set; }
        public string VBEZ1_Name { get; set; }
        public decimal? VBEZ1_Ratio { get; set; }
        public string VBEZ2 { get; set; }
        public string VBEZ2_Name { get; set; }
        public decimal? VBEZ2_Ratio { get; set; }
        public string VBEZ3 { get; set; }
        public string VBEZ3_Name { get; set; }
        public decimal? VBEZ3_Ratio { get; set; }
        public int? WF_Definition_ID { get; set; }
    }
}
