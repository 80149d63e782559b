using System;

namespace EMSPR.Model
{
    /// <summary>
    /// The columns in the table's order: the code inserts rows by position (OrderController.12).
    /// </summary>
    public class WF_Approval_His
    {
        public int ID { get; set; }
        public Guid FormID { get; set; }
        public string ProcessName { get; set; }
        public string StepName { get; set; }
        public int? Incident { get; set; }
        public DateTime? Approve_Date { get; set; }
        public string Action { get; set; }
        public string Comments { get; set; }
        public string ApproveAccount { get; set; }
        public string ApproveName { get; set; }
    }
}
