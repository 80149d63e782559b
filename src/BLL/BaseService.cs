using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;

namespace EMSPR.BLL
{
    public class BaseService<T> : BaseDAL<T>, IBaseService<T> where T : class, new()
    {
        public int UpdateAll(T entity)
        {
            return Update(entity);
        }

        public string ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            return new PublicClass().ExecuteScalar(sql, parameters);
        }

        /// <summary>
        /// Saves every table of the form in one transaction and answers "ok", else the error.
        /// Each key names an entity, optionally followed by ":Update" or ":Insert"; its value is one
        /// row or a list of rows. Without a suffix an inserting operation inserts the rows; an
        /// updating one updates the form's single row (inserting it when the form has none) and replaces the
        /// form's rows of a list (those with FORMID = formid); rows of a change log (*_Log) are added.
        /// </summary>
        public string SaveData(SaveDataOperation operation, Dictionary<string, object> tables, string formid)
        {
            bool updating = operation >= SaveDataOperation.Update;
            try
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    foreach (KeyValuePair<string, object> table in tables)
                    {
                        string[] parts = table.Key.Split(':');
                        string mode = parts.Length > 1 ? parts[1].ToLower() : (updating ? "" : "insert");
                        bool single = !(table.Value is IEnumerable);
                        List<object> rows = single ? new List<object> { table.Value } : ((IEnumerable)table.Value).Cast<object>().ToList();
                        Type type = single ? table.Value.GetType() : table.Value.GetType().GetGenericArguments().FirstOrDefault() ?? table.Value.GetType().GetElementType();
                        dynamic dal = Activator.CreateInstance(typeof(BaseDAL<>).MakeGenericType(type));
                        SaveRows(dal, rows, mode, single, formid, type);
                    }
                    scope.Complete();
                }
                return "ok";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("SaveData: " + ex);
                return ex.Message;
            }
        }

        private static void SaveRows<TRow>(BaseDAL<TRow> dal, List<object> rows, string mode, bool single, string formid, Type type) where TRow : class, new()
        {
            if (mode == "insert" || mode == "add")
            {
                dal.Insert(rows.Cast<TRow>());
            }
            else if (mode == "update")
            {
                dal.Update(rows.Cast<TRow>());
            }
            else if (single)
            {
                if (type.Name.EndsWith("_Log") || dal.UpdateForm((TRow)rows[0], formid) == 0) dal.Insert((TRow)rows[0]);
            }
            else
            {
                if (!type.Name.EndsWith("_Log")) dal.DeleteForm(formid);
                dal.Insert(rows.Cast<TRow>());
            }
        }
    }
}
