using System.Collections.Generic;
using EMSPR.Common;
using EMSPR.IDAL;

namespace EMSPR.IBLL
{
    /// <summary>
    /// The service of entity T: its table's reads and writes, and the saving of a whole form.
    /// </summary>
    public interface IBaseService<T> : IBaseDAL<T> where T : class, new()
    {
        int UpdateAll(T entity);
        string ExecuteScalar(string sql, params System.Data.SqlClient.SqlParameter[] parameters);
        string SaveData(SaveDataOperation operation, Dictionary<string, object> tables, string formid);
    }
}
