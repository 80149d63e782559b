/*
 * Holds one order header with company, project, request numbers and branch, a status code, and a
 * separate timestamp column for each status from 0 to 9. Four decimal scores sit beside a stored
 * total score that is not derived from them, so changing one leaves Dis_Total_Score as it was.
 * FORMID is the key and Id is generated by the database on insert.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Pab_Order
    {
        public string Company_Name { get; set; }
        public int? Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public decimal? Dis_Delivery_Speed { get; set; }
        public decimal? Dis_Goods_Good { get; set; }
        public string Dis_NO { get; set; }
        public decimal? Dis_Rechnology_Level { get; set; }
        public decimal? Dis_Service_Attitude { get; set; }
        public decimal? Dis_Total_Score { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public Guid FORMID { get; set; }
        public int? Modified_By { get; set; }
        public DateTime? Modified_Date { get; set; }
        public string PAB_NO { get; set; }
        public string Project_Name { get; set; }
        public string ReqID { get; set; }
        public string Req_NO { get; set; }
        public string Sold_To_Branch_Code { get; set; }
        /// <summary>
        /// Setting Status does not stamp the matching date, because the ten status dates are
        /// separate columns; reading the date for a status value needs a switch over these names.
        /// </summary>
        public int? Status { get; set; }
        public DateTime? Staus0_Date { get; set; }
        public DateTime? Staus1_Date { get; set; }
        public DateTime? Staus2_Date { get; set; }
        public DateTime? Staus3_Date { get; set; }
        public DateTime? Staus4_Date { get; set; }
        public DateTime? Staus5_Date { get; set; }
        public DateTime? Staus6_Date { get; set; }
        public DateTime? Staus7_Date { get; set; }
        public DateTime? Staus9_Date { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)] public int Id { get; set; }
        public string Comments_Closed { get; set; }
        /// <summary>
        /// The Top_Date_ values are strings, not DateTime, so they are neither parsed nor checked
        /// here.
        /// </summary>
        public bool? Is_Top_Pab { get; set; }
        public string Top_Date_Pab { get; set; }
        public bool? Is_Top_Dis { get; set; }
        public string Top_Date_Dis { get; set; }
        /// <summary>
        /// Only status 8 also keeps the user and role names beside its timestamp.
        /// </summary>
        public DateTime? Staus8_Date { get; set; }
        public string Status8_UserName { get; set; }
        public string Status8_RoleName { get; set; }
    }
}
