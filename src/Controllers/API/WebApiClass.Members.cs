namespace SPR.WebAPI.Controllers.API
{
    public partial class WebApiClass
    {
        /// <summary>
        /// An upload's batch (create the temporary table a, insert the file's rows, select from a,
        /// drop a) with its select ordered by a.ID, the order of the rows in the file.
        /// </summary>
        public string SelectAndSortOrderNew(string sql)
        {
            int drop = sql.LastIndexOf(" if object_id(", System.StringComparison.OrdinalIgnoreCase);
            return drop < 0 ? sql + " order by a.ID" : sql.Substring(0, drop) + " order by a.ID;" + sql.Substring(drop);
        }
    }
}
