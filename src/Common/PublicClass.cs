/*
 * Runs SQL through the provider-neutral ADO.NET classes. Each call opens its own connection for
 * the instance's connection string. It builds a command whose parameters are copied from the
 * caller's SqlParameter objects, runs it, and writes output values back into those objects. The
 * static Factory and OpenConnection members always use "SPR". Paging counts the rows first and
 * then fetches one window of them through a data adapter. DbHelperSQL, sqllocal and CPQ create a
 * new PublicClass for every call.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using EMSPR.Model;

namespace EMSPR.Common
{
    /// <summary>
    /// Runs the application's SQL on the main database. The connection string "SPR" names its
    /// provider, so the same code runs on SQL Server and on any provider registered in Web.config;
    /// connections opened inside a TransactionScope enlist in it.
    /// </summary>
    public class PublicClass
    {
        /// <summary>
        /// This is the connection string used by the parameterless constructor and by the static
        /// Factory and OpenConnection members.
        /// </summary>
        public const string ConnectionName = "SPR";

        private readonly string connectionName;

        public PublicClass() : this(ConnectionName) { }

        /// <summary>
        /// Runs the SQL on the database of the named connection string instead ("CPQ", "UltDB", ...).
        /// </summary>
        public PublicClass(string connectionName)
        {
            this.connectionName = connectionName;
        }

        public string sortItem { get; set; }
        public string sortType { get; set; }

        public static DbProviderFactory Factory
        {
            get { return GetFactory(ConnectionName); }
        }

        public static DbConnection OpenConnection()
        {
            return OpenConnection(ConnectionName);
        }

        private static DbProviderFactory GetFactory(string name)
        {
            // The factory comes from the providerName of the connection string entry, which
            // DbProviderFactories must have registered.
            return DbProviderFactories.GetFactory(ConfigurationManager.ConnectionStrings[name].ProviderName);
        }

        private static DbConnection OpenConnection(string name)
        {
            // The connection is returned already open; the caller owns it and disposes it, as each
            // method here does with using.
            DbConnection conn = GetFactory(name).CreateConnection();
            conn.ConnectionString = ConfigurationManager.ConnectionStrings[name].ConnectionString;
            conn.Open();
            return conn;
        }

        private static DbCommand CreateCommand(DbConnection conn, string sql, SqlParameter[] parameters)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // A null array counts as no parameters. The SqlParameter objects are only read here
            // and never added to the command, so the same array works for any provider.
            foreach (SqlParameter sp in parameters ?? new SqlParameter[0])
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = sp.ParameterName;
                p.Direction = sp.Direction;
                // A null value is sent as DBNull.Value so that the parameter is still supplied.
                p.Value = sp.Value ?? System.DBNull.Value;
                // Output and return parameters carry the declared DbType and Size; input
                // parameters leave these to the provider to infer from the value.
                if (sp.Direction != ParameterDirection.Input) { p.DbType = sp.DbType; p.Size = sp.Size; }
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        private static void CopyOutputs(DbCommand cmd, SqlParameter[] parameters)
        {
            foreach (SqlParameter sp in parameters ?? new SqlParameter[0])
            {
                // Output values are copied back by name, so callers read them from their own
                // SqlParameter objects.
                if (sp.Direction != ParameterDirection.Input)
                    sp.Value = cmd.Parameters[sp.ParameterName].Value;
            }
        }

        public DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters)
        {
            return Fill(sql, 0, 0, parameters);
        }

        /// <summary>
        /// As ExecuteDataTable, with the command's timeout in seconds.
        /// </summary>
        public DataTable ExecuteDataTable(string sql, int timeout, params SqlParameter[] parameters)
        {
            return Fill(sql, 0, 0, parameters, timeout);
        }

        /// <summary>
        /// start and max pick a window of rows for paging, and a max of 0 loads every row. A
        /// timeout of 0 keeps the provider's default.
        /// </summary>
        private DataTable Fill(string sql, int start, int max, SqlParameter[] parameters, int timeout = 0)
        {
            using (DbConnection conn = OpenConnection(connectionName))
            using (DbCommand cmd = CreateCommand(conn, sql, parameters))
            using (DbDataAdapter adapter = GetFactory(connectionName).CreateDataAdapter())
            {
                if (timeout > 0) cmd.CommandTimeout = timeout;
                adapter.SelectCommand = cmd;
                DataTable table = new DataTable();
                if (max > 0) adapter.Fill(start, max, table); else adapter.Fill(table);
                // This runs after Fill has read all rows, when the output values are set.
                CopyOutputs(cmd, parameters);
                return table;
            }
        }

        public string ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using (DbConnection conn = OpenConnection(connectionName))
            using (DbCommand cmd = CreateCommand(conn, sql, parameters))
            {
                object value = cmd.ExecuteScalar();
                CopyOutputs(cmd, parameters);
                // SQL NULL and an empty result both come back as null; any other value comes back
                // as its ToString text.
                return value == null || value == System.DBNull.Value ? null : value.ToString();
            }
        }

        /// <summary>
        /// The first value of sql run on the database of the named connection string.
        /// </summary>
        public string ExecuteScalar(string sql, string connectionName)
        {
            // This uses the named connection string, not this instance's.
            return new PublicClass(connectionName).ExecuteScalar(sql);
        }

        public int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            using (DbConnection conn = OpenConnection(connectionName))
            using (DbCommand cmd = CreateCommand(conn, sql, parameters))
            {
                int rows = cmd.ExecuteNonQuery();
                CopyOutputs(cmd, parameters);
                return rows;
            }
        }

        /// <summary>
        /// One page of the rows of sql in the order orderBy (" order by ..."), as page says;
        /// page.totalnum is set to the count of all rows.
        /// </summary>
        public DataTable ExecuteSkipDataTable(string sql, string orderBy, PageInfo page, string tableName, params SqlParameter[] parameters)
        {
            // The count wraps sql as a derived table, so sql must be a select that can stand
            // inside parentheses. Each query gets fresh clones, so output values land on the
            // copies, not on the caller's parameters.
            page.totalnum = int.Parse(ExecuteScalar("select count(1) from (" + sql + ") t_count", Clone(parameters)));
            // For example, pageSize 20 and pageNum 3 give start 40 and size 20, which is rows 41
            // to 60. A pageNum of 0 or less counts as page 1, and a pageSize of 0 or less returns
            // every row.
            int size = page.pageSize > 0 ? page.pageSize : int.MaxValue;
            int start = page.pageSize > 0 ? (System.Math.Max(page.pageNum, 1) - 1) * page.pageSize : 0;
            return Fill(sql + " " + orderBy, start, size, Clone(parameters));
        }

        private static SqlParameter[] Clone(SqlParameter[] parameters)
        {
            // A null array gives an empty one; otherwise each parameter is cloned through
            // ICloneable.
            return (parameters ?? new SqlParameter[0]).Select(p => (SqlParameter)((System.ICloneable)p).Clone()).ToArray();
        }

        public List<T> ExecuteList<T>(string sql, params SqlParameter[] parameters) where T : new()
        {
            // Columns are mapped to T's properties by DataMapper's rules.
            return DataMapper.ToList<T>(ExecuteDataTable(sql, parameters));
        }

        public DataTable GetExcelData(HttpPostedFile file, int sheetIndex, ref string sheetName)
        {
            return new ExcelHelper().GetExcelData(file, sheetIndex, ref sheetName);
        }

        public void RenameTable(DataTable table, string columnNames)
        {
            new ExcelHelper().RenameTable(table, columnNames);
        }
    }

    /// <summary>
    /// The SQL helpers that some controllers call statically; they run through PublicClass.
    /// </summary>
    public static class DbHelperSQL
    {
        /// <summary>
        /// Each call builds its own PublicClass on "SPR", so separate calls use separate
        /// connections.
        /// </summary>
        public static DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters) { return new PublicClass().ExecuteDataTable(sql, parameters); }
        public static string ExecuteScalar(string sql, params SqlParameter[] parameters) { return new PublicClass().ExecuteScalar(sql, parameters); }
        public static int ExecuteNonQuery(string sql, params SqlParameter[] parameters) { return new PublicClass().ExecuteNonQuery(sql, parameters); }
    }

    public static class sqllocal
    {
        public static DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters) { return new PublicClass().ExecuteDataTable(sql, parameters); }
        public static int ExecuteNonQuery(string sql, params SqlParameter[] parameters) { return new PublicClass().ExecuteNonQuery(sql, parameters); }
    }

    /// <summary>
    /// The SQL helpers for the CPQ database (connection string "CPQ").
    /// </summary>
    public static class CPQ
    {
        /// <summary>
        /// Runs on the connection string "CPQ" instead of "SPR".
        /// </summary>
        public static DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters) { return new PublicClass("CPQ").ExecuteDataTable(sql, parameters); }
    }
}
