// Stands in for SQL Server (System.Data.SqlClient against a real server): an ADO.NET provider,
// invariant name "SPR.Stubs.SqlServer", that runs the project's T-SQL on SQLite through
// Mono.Data.Sqlite. Connection string: "Data Source=<main .db file>;Scripts=<db folder>"; every
// other database with a folder db/<Name>/ is attached under its own name, and a missing .db file
// is built from its folder's *.sql scripts (TSql.cs). Connections opened inside one ambient
// System.Transactions transaction share one SQLite connection and transaction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Transactions;
using Mono.Data.Sqlite;
using IsolationLevel = System.Data.IsolationLevel;

namespace SPR.Stubs.SqlServer
{
    public class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();
        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new StandInParameter();
        public override DbDataAdapter CreateDataAdapter() => new StandInAdapter();
    }

    public class StandInAdapter : DbDataAdapter { }

    public class StandInConnection : DbConnection
    {
        static readonly Dictionary<Transaction, Db> Shared = new Dictionary<Transaction, Db>();
        internal Db Db;
        internal string Name;
        string file;

        public override string ConnectionString { get; set; }
        public override string Database => Name;
        public override string DataSource => file;
        /// <summary>
        /// Reports the SQLite library's version, not a SQL Server version string as SqlConnection
        /// does.
        /// </summary>
        public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;
        public override ConnectionState State => Db == null ? ConnectionState.Closed : ConnectionState.Open;
        /// <summary>
        /// Does nothing, unlike SqlConnection, which switches the connection to the named database;
        /// Database keeps giving the name of the Data Source file.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }

        public override void Open()
        {
            var cs = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            file = Full(cs["Data Source"]);
            var scripts = cs.ContainsKey("Scripts") ? Full(cs["Scripts"]) : null;
            Name = Path.GetFileNameWithoutExtension(file);
            var tx = Transaction.Current;
            if (tx == null) { Db = Db.Open(file, scripts); return; }
            lock (Shared)
                if (!Shared.TryGetValue(tx, out Db))
                {
                    Shared[tx] = Db = Db.Open(file, scripts);
                    Db.Ambient = true;
                    Db.Tx = Db.Conn.BeginTransaction();
                    tx.EnlistVolatile(new Enlist(tx, Db), EnlistmentOptions.None);
                }
        }

        static string Full(object path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)path);

        public override void Close()
        {
            if (Db != null && !Db.Ambient) Db.Conn.Dispose();
            Db = null;
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
        /// <summary>
        /// The requested isolation level is ignored; StandInTransaction always reports
        /// Serializable, while SqlTransaction reports the level it was begun with.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel il) { Db.Tx = Db.Conn.BeginTransaction(); return new StandInTransaction(this); }
        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        /// <summary>Commits the shared connection when the ambient transaction commits, else rolls it back.</summary>
        class Enlist : IEnlistmentNotification
        {
            readonly Transaction tx; readonly Db db;
            public Enlist(Transaction tx, Db db) { this.tx = tx; this.db = db; }
            public void Prepare(PreparingEnlistment e)
            {
                try { db.Tx.Commit(); db.Tx = null; e.Prepared(); }
                catch (Exception ex) { End(); e.ForceRollback(ex); }
            }
            public void Commit(System.Transactions.Enlistment e) { End(); e.Done(); }
            public void Rollback(System.Transactions.Enlistment e) { End(); e.Done(); }
            public void InDoubt(System.Transactions.Enlistment e) { End(); e.Done(); }
            void End()
            {
                lock (Shared) Shared.Remove(tx);
                db.Tx?.Rollback();
                db.Conn.Dispose();
            }
        }
    }

    class StandInTransaction : DbTransaction
    {
        readonly StandInConnection c;
        public StandInTransaction(StandInConnection c) { this.c = c; }
        protected override DbConnection DbConnection => c;
        public override IsolationLevel IsolationLevel => IsolationLevel.Serializable;
        public override void Commit() { c.Db.Tx.Commit(); c.Db.Tx = null; }
        public override void Rollback() { c.Db.Tx.Rollback(); c.Db.Tx = null; }
        protected override void Dispose(bool disposing) { if (disposing && c.Db?.Tx != null) Rollback(); base.Dispose(disposing); }
    }

    public class StandInCommand : DbCommand
    {
        readonly StandInParameters parameters = new StandInParameters();

        public override string CommandText { get; set; }
        /// <summary>
        /// The timeout is stored but never applied, and Cancel below does nothing, so a long batch
        /// is never stopped the way SqlCommand stops one.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new StandInParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var tables = Run(out _);
            if (behavior.HasFlag(CommandBehavior.CloseConnection)) Connection.Close();
            return new DataTableReader(tables.Count > 0 ? tables.ToArray() : new[] { new DataTable() });
        }

        /// <summary>
        /// Returns the rise in SQLite's total_changes(), so a batch of only SELECTs gives 0 and SET
        /// NOCOUNT ON changes nothing, where SqlCommand gives -1 in both cases.
        /// </summary>
        public override int ExecuteNonQuery() { Run(out int n); return n; }

        public override object ExecuteScalar()
        {
            var t = Run(out _);
            return t.Count > 0 && t[0].Rows.Count > 0 ? t[0].Rows[0][0] : null;
        }

        /// <summary>Runs the batch (or the procedure) and returns its result sets; n = rows changed.</summary>
        List<DataTable> Run(out int n)
        {
            var c = (StandInConnection)Connection;
            var b = new Batch(c.Db ?? throw new InvalidOperationException("The connection is not open."), c.Name);
            foreach (DbParameter p in Parameters) b.Vars[Batch.Norm(p.ParameterName)] = p.Value;
            long before = b.Changes();
            var vars = b.Vars;
            if (CommandType == CommandType.StoredProcedure)
                vars = b.Call(b.Proc(CommandText), k => b.Vars.TryGetValue(k, out var v) ? (true, v) : (false, null));
            else
            {
                var t = TSql.Lex(CommandText);
                b.Run(t, 0, t.Count);
            }
            foreach (DbParameter p in Parameters)
                if (p.Direction != ParameterDirection.Input && vars.TryGetValue(Batch.Norm(p.ParameterName), out var v)) p.Value = v ?? DBNull.Value;
            n = (int)(b.Changes() - before);
            return b.Results;
        }
    }

    public class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    class StandInParameters : DbParameterCollection
    {
        readonly List<DbParameter> l = new List<DbParameter>();
        public override int Count => l.Count;
        public override object SyncRoot => l;
        public override int Add(object value) { l.Add((DbParameter)value); return l.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => l.Clear();
        public override bool Contains(object value) => l.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)l).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => l.GetEnumerator();
        public override int IndexOf(object value) => l.IndexOf((DbParameter)value);
        public override int IndexOf(string name) => l.FindIndex(p => Batch.Norm(p.ParameterName) == Batch.Norm(name));
        public override void Insert(int index, object value) => l.Insert(index, (DbParameter)value);
        public override void Remove(object value) => l.Remove((DbParameter)value);
        public override void RemoveAt(int index) => l.RemoveAt(index);
        public override void RemoveAt(string name) => l.RemoveAt(IndexOf(name));
        protected override DbParameter GetParameter(int index) => l[index];
        protected override DbParameter GetParameter(string name) => l[IndexOf(name)];
        protected override void SetParameter(int index, DbParameter value) => l[index] = value;
        protected override void SetParameter(string name, DbParameter value) => l[IndexOf(name)] = value;
    }
}
