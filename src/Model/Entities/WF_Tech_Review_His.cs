/*
 * Records one action on a technical review, with the same Order_NO, Product_Id and Project_Id
 * fields as WF_Tech_Review. Action_Time is its only non-nullable date, so it reads
 * DateTime.MinValue until set.
 */
using System;

namespace EMSPR.Model
{
    public class WF_Tech_Review_His
    {
        public int? Action { get; set; }
        public DateTime Action_Time { get; set; }
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public string Detail_Info { get; set; }
        public string Order_NO { get; set; }
        public string Product_Id { get; set; }
        public string Project_Id { get; set; }
        public int? Status { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string User_Login_ID { get; set; }
        public int? User_Role { get; set; }
    }
}
