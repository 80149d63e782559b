/*
 * Holds an account record with its number, CN and EN names, aliases, type, offer and order sales,
 * location codes and organization codes.
 */
using System;

namespace EMSPR.Model
{
    public class Base_KeyAccount
    {
        /// <summary>
        /// The audit fields here use string users and the names CreateDate and ModifyDate, unlike
        /// the int Create_By pattern used elsewhere in the model.
        /// </summary>
        public string CreateBy { get; set; }
        public DateTime CreateDate { get; set; }
        public int ID { get; set; }
        public bool? Is_Valid { get; set; }
        public string KA_NameCN { get; set; }
        public string KA_NameEN { get; set; }
        public string KA_No { get; set; }
        public string ModifyBy { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string OfferSales { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Aliases { get; set; }
        public string KA_Type { get; set; }
        public string OrderSales { get; set; }
        public string City_Code { get; set; }
        public string Province_Code { get; set; }
        public string Level_4_Code { get; set; }
    }
}
