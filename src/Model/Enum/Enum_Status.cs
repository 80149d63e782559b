namespace EMSPR.Model.Enum
{
    // Status columns as the SQL stores them.

    /// <summary>Proc_Pab_Order.Status (also used for the cancelled state of an order).</summary>
    public enum Enum_Status
    {
        PabReply = 3,
        PabCancelConfirm = 4,
        作废 = 8
    }

    /// <summary>Proc_Pab_Order_DT.Ship_Status.</summary>
    public enum Enum_Ship_Status
    {
        no_ship = 0
    }

    /// <summary>Proc_Order.Status.</summary>
    public enum Enum_Order_Status
    {
        Finish = 2,
        Rejected = 4
    }

    /// <summary>TASKSEND_TEMP.status: a task waiting to be sent to the workflow engine.</summary>
    public enum Enum_Outbox_Status
    {
        Ready = 1
    }

    /// <summary>Status of the approval documents (project registry, offer, order).</summary>
    public enum Enum_DocumentStatus
    {
        IsRejected = 4
    }

    /// <summary>Proc_DG_Project_Registry.Status.</summary>
    public enum Enum_DG_Project_Status
    {
        Handling = 1
    }

    /// <summary>WF_Tech_Review.Status: 1 draft (waiting for the customer) to 4 finished.</summary>
    public enum Enum_TechReviewStatus
    {
        Draft = 1,
        Finished = 4
    }

    /// <summary>The stages of a PAB order whose dates are kept (Staus9_Date, ...).</summary>
    public enum WorkFlowStatus
    {
        Staus9 = 9
    }
}
