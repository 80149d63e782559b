/*
 * Holds a pre-order header that refers to an offer through the nullable Guid Offer_Form_Id plus
 * its number and name, with approver, status and audit fields. FORMID is the key and ID is filled
 * by the database on insert. Offer_Form_Id can be null, so a pre-order need not point at any
 * offer.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pre_Order
    {
        public DateTime? Approve_On { get; set; }
        public string Approver_Login_ID { get; set; }
        public int? Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        public DateTime? Est_Delivery_Date { get; set; }
        public DateTime? Est_OI_Date { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public Guid FORMID { get; set; }
        public Guid? Offer_Form_Id { get; set; }
        public string Offer_Name { get; set; }
        public string Offer_No { get; set; }
        public string Pre_Order_NO { get; set; }
        public string Sales_Name { get; set; }
        public int? Status { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)] public int ID { get; set; }
        /// <summary>
        /// A string here but an int? in Proc_Offer, so copying it across needs a conversion.
        /// </summary>
        public string Sales_BA_Name { get; set; }
        public string BDM_Name { get; set; }
    }
}
