/*
 * Holds one offer record as a flat set of public auto-properties with no behavior, so any rules on
 * these values live in the code that fills and saves it. Two data annotations shape how a mapper
 * treats it: FORMID is the primary key, while ID is left for the database to generate on insert.
 * Most value-type columns are nullable, so an unset amount, date, count or flag reads as null
 * rather than zero or false. Only Created_Date, FORMID and ID always carry a value.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Offer
    {
        public string Applicant { get; set; }
        public string Application { get; set; }
        public string BDM { get; set; }
        public string BD_TL { get; set; }
        public string Branch_Violation_Reason { get; set; }
        public string Category { get; set; }
        public string CoC { get; set; }
        public string Coordinator { get; set; }
        public int? Created_By { get; set; }
        /// <summary>
        /// Not nullable, so a record built in code without setting it holds DateTime.MinValue, not
        /// null, and code that looks for a missing creation date must compare against that value.
        /// </summary>
        public DateTime Created_Date { get; set; }
        public string Customer_No { get; set; }
        /// <summary>
        /// The Key annotation makes FORMID, not ID, the identity a mapper uses to find, update and
        /// delete this record, so two offers with the same FORMID count as one.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid FORMID { get; set; }
        public decimal? Final_Discount_Off { get; set; }
        public string GM { get; set; }
        public decimal? Gross_Margin { get; set; }
        public int? Incident { get; set; }
        public string Key_Account_Name { get; set; }
        public string Level_4_Code { get; set; }
        public int? Modified_By { get; set; }
        public DateTime? Modified_Date { get; set; }
        public string Offer_NO { get; set; }
        public string ProcessName { get; set; }
        public string Project_Id { get; set; }
        public int? Round { get; set; }
        public string SM { get; set; }
        /// <summary>
        /// Sales_BA_Name is an int? here, while Proc_Pre_Order holds a field of the same name as a
        /// string, so copying between them needs a conversion.
        /// </summary>
        public int? Sales_BA_Name { get; set; }
        public string Special_Agreement_No { get; set; }
        public int? Status { get; set; }
        public decimal? Total_Price { get; set; }
        public DateTime? Valid_Date { get; set; }
        public int? WF_Definition_ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Project_Name { get; set; }
        public string Sold_To_Name_CN { get; set; }
        public string Order_Requet_Type { get; set; }
        /// <summary>
        /// DatabaseGenerated Identity tells a mapper that the database assigns ID on insert, so a
        /// value set in code is not sent and the real number is only known after the row is saved.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public string End_User_No { get; set; }
        public string End_User_Name_EN { get; set; }
        public string End_User_Name_CN { get; set; }
        public string Pab_NO { get; set; }
        public string Pab_Name { get; set; }
        public string Di_Name { get; set; }
        public string Sold_To_Name_EN { get; set; }
        public string Sold_To_Branch_Code { get; set; }
        public string Sold_To_Province { get; set; }
        public string Sold_To_City { get; set; }
        public string Sold_To_Address_EN { get; set; }
        public string Sold_To_Address_CN { get; set; }
        public string Sold_To_Contact { get; set; }
        public string Sold_To_Tel { get; set; }
        public string EPC_Name { get; set; }
        /// <summary>
        /// Requested, special and final discounts are separate nullable decimals and nothing here
        /// derives one from another. Arithmetic with a null one yields null: Total_Price 1000 times
        /// a null Special_Discount_Off gives null, not 0 or 1000.
        /// </summary>
        public decimal? Requested_Discount_Off { get; set; }
        public decimal? Special_Discount_Off { get; set; }
        public string Reason { get; set; }
        public string Currency { get; set; }
        public decimal? Total_Net_Price { get; set; }
        public DateTime? Est_Bidding_Date { get; set; }
        public DateTime? Est_OI_Date { get; set; }
        public DateTime? Est_Delivery_Date { get; set; }
        public string DAMEX_File_NO { get; set; }
        /// <summary>
        /// Each bool? flag has three states, so null must be handled apart from false; testing one
        /// in an if needs == true or GetValueOrDefault().
        /// </summary>
        public bool? Is_Cdd { get; set; }
        public string Cdd_NO { get; set; }
        public string Cdd_Choice { get; set; }
        public DateTime? Cdd_Expire_Date { get; set; }
        public bool? Is_Win { get; set; }
        public bool? Is_Bonus { get; set; }
        public string Bonus_Type { get; set; }
        public bool? Is_PK { get; set; }
        public bool? Is_HK { get; set; }
        public bool? Is_SK { get; set; }
        /// <summary>
        /// The three profit amounts match the Is_PK, Is_HK and Is_SK flags by name only, and
        /// nothing here clears a profit when its flag is false.
        /// </summary>
        public decimal? PK_Profit { get; set; }
        public decimal? HK_Profit { get; set; }
        public decimal? SK_Profit { get; set; }
        public DateTime? Process_End_Date { get; set; }
    }
}
