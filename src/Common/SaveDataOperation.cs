namespace EMSPR.Common
{
    /// <summary>
    /// How SaveData treats the tables it is given: the first group inserts, the second updates.
    /// </summary>
    public enum SaveDataOperation
    {
        Create, Insert, Add, add,
        Update, AddNew, Edit, edit, Modify, Save
    }
}
