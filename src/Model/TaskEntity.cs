namespace EMSPR.Model
{
    /// <summary>
    /// The workflow task a user acts on, as the approval forms post it; ActionType "2" rejects.
    /// </summary>
    public class TaskEntity
    {
        public string TaskID { get; set; }
        public string StepName { get; set; }
        public string ActionType { get; set; }
        public string Comments { get; set; }
    }
}
