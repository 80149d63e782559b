using System;

namespace EMSPR.Model
{
    public class WF_Approval_His
    {
        public string Action { get; set; }
        public DateTime? Approve_Date { get; set; }
        public string ApproveAccount { get; set; }
        public string ApproveName { get; set; }
        public Guid FormID { get; set; }
        public int ID { get; set; }
        public int? Incident { get; set; }
        public string ProcessName { get; set; }
        public string StepName { get; set; }
    }
}
