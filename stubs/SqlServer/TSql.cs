// Part of the SQL Server stand-in (see SqlServerStandIn.cs): splits T-SQL batches into
// statements, runs DECLARE/SET/IF/BEGIN..END/EXEC itself, rewrites the rest into SQLite SQL, and
// builds a database from its T-SQL scripts. It carries only the forms the project sends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SPR.Stubs.SqlServer
{
    struct Tok
    {
        public string T; public char K;   // K: s string, q [quoted] name, p @param, w word, n number, o operator
        public string L => T.ToLowerInvariant();
        public string Id => K == 'q' ? T.Substring(1, T.Length - 2) : T;
    }

    static class TSql
    {
        static readonly Regex Rx = new Regex(@"(?<s>[Nn]?'(?:[^']|'')*')|(?<q>\[[^\]]*\]|""[^""]*"")|(?<c>--[^\n]*|/\*[\s\S]*?\*/)|(?<p>@@?[\w#$]+)|(?<w>[\p{L}_#][\w#$]*)|(?<n>\d*\.?\d+)|(?<o><>|!=|>=|<=|\S)");
        public static readonly HashSet<string> Kw = new HashSet<string>(("select from where and or not when then else end case on as in is like between join inner left right " +
            "outer cross full group order by having union all distinct exists null values set into insert update delete asc desc over partition escape top create table view drop").Split(' '));
        public static readonly HashSet<string> Starts = new HashSet<string>("select insert update delete declare set exec execute if begin end else return drop create alter truncate print with use commit rollback".Split(' '));

        public static List<Tok> Lex(string s) =>
            Rx.Matches(s).Cast<Match>().Select(m => new Tok { T = m.Value, K = "sqpwno".FirstOrDefault(c => m.Groups[c.ToString()].Success) }).Where(k => k.K != 0).ToList();

        public static string At(this List<Tok> t, int i) => i < t.Count ? t[i].T : "";
        public static bool Is(List<Tok> t, int i, string w) => i >= 0 && i < t.Count && t[i].K != 's' && t[i].K != 'p' && string.Equals(t[i].Id, w, StringComparison.OrdinalIgnoreCase);
        public static bool Name(Tok k) => k.K == 'q' || k.K == 'w' && !Kw.Contains(k.L);
        public static string Raw(List<Tok> t, int a, int b) => string.Join(" ", t.Skip(a).Take(b - a).Select(k => k.T));

        public static int Close(List<Tok> t, int i)
        {
            for (int d = 0; ; i++) if (t[i].T == "(") d++; else if (t[i].T == ")" && --d == 0) return i;
        }

        /// <summary>Index of the first token in [a,b) at paren depth 0 that satisfies f, or -1.</summary>
        public static int Find(List<Tok> t, int a, int b, Func<int, bool> f)
        {
            for (int d = 0; a < b; a++)
            {
                if (d == 0 && f(a)) return a;
                d += t[a].T == "(" ? 1 : t[a].T == ")" ? -1 : 0;
            }
            return -1;
        }

        public static List<(int a, int b)> Split(List<Tok> t, int a, int b)
        {
            var l = new List<(int, int)>();
            if (a >= b) return l;
            for (int i; (i = Find(t, a, b, j => t[j].T == ",")) >= 0; a = i + 1) l.Add((a, i));
            l.Add((a, b));
            return l;
        }

        /// <summary>Value as SQLite stores it: bool 1/0, Guid and DateTime as text, decimal as double.</summary>
        public static object Val(object v) =>
            v == null || v is DBNull ? DBNull.Value : v is bool b ? (b ? 1L : 0L) : v is Guid || v is char ? v.ToString() :
            v is DateTime d ? d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) :
            v is decimal m ? (double)m : v is Enum ? Convert.ToInt64(v) : v;
    }

    /// <summary>A procedure or scalar function defined by the scripts.</summary>
    class Proc
    {
        public bool Fn; public List<string> Names = new List<string>(); public List<List<Tok>> Defaults = new List<List<Tok>>(); public List<Tok> Body;

        public static Proc Parse(string sql)
        {
            var t = TSql.Lex(sql);
            int i = TSql.Is(t, 1, "or") ? 3 : 1;
            var p = new Proc { Fn = TSql.Is(t, i++, "function") };
            while (t.At(i + 1) == ".") i += 2;
            int @as = TSql.Find(t, i + 1, t.Count, j => TSql.Is(t, j, p.Fn ? "returns" : "as")), a = i + 1, b = @as;
            if (t[a].T == "(") { a++; b = TSql.Close(t, a - 1); }
            foreach (var (x, y) in TSql.Split(t, a, b))
            {
                int eq = TSql.Find(t, x, y, j => t[j].T == "="), e = TSql.Is(t, y - 1, "output") || TSql.Is(t, y - 1, "out") ? y - 1 : y;
                p.Names.Add(t[x].L);
                p.Defaults.Add(eq < 0 ? null : t.GetRange(eq + 1, e - eq - 1));
            }
            if (!p.Fn) { p.Body = t.GetRange(@as + 1, t.Count - @as - 1); return p; }
            int r = TSql.Find(t, @as, t.Count, j => TSql.Is(t, j, "return")), end = t.Count;
            while (t[end - 1].T == ";" || TSql.Is(t, end - 1, "end")) end--;
            p.Body = t.GetRange(r + 1, end - r - 1);
            return p;
        }
    }

    /// <summary>One physical SQLite connection with every database attached under its name.</summary>
    class Db
    {
        public SqliteConnection Conn; public SqliteTransaction Tx; public bool Ambient;
        public readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> text;
        static readonly ConcurrentDictionary<string, Proc> Parsed = new ConcurrentDictionary<string, Proc>();

        static Db() { SqliteFunction.RegisterFunction(typeof(NewId)); SqliteFunction.RegisterFunction(typeof(SqlServerCollation)); }

        /// <summary>
        /// Gives Guid.ToString()'s lowercase text, while SQL Server's NEWID() is a uniqueidentifier
        /// that converts to uppercase text.
        /// </summary>
        [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        class NewId : SqliteFunction { public override object Invoke(object[] args) => Guid.NewGuid().ToString(); }

        /// <summary>The text columns' collation: as SQL Server's default one, case is ignored and so are trailing
        /// spaces (= pads the shorter text with spaces).</summary>
        [SqliteFunction(Name = "sqlserver", FuncType = FunctionType.Collation)]
        class SqlServerCollation : SqliteFunction
        {
            /// <summary>
            /// Ordering is by code point after lowercasing, not by the dictionary order of a SQL
            /// Server collation, so accented letters sort after 'z' here.
            /// </summary>
            public override int Compare(string a, string b) => string.CompareOrdinal(a.TrimEnd(' ').ToLowerInvariant(), b.TrimEnd(' ').ToLowerInvariant());
        }

        public static Db Open(string file, string scripts)
        {
            var db = new Db { Conn = new SqliteConnection("Data Source=:memory:;Enlist=N") };
            db.Conn.Open();
            var names = new List<string> { Path.GetFileNameWithoutExtension(file) };
            if (scripts != null && Directory.Exists(scripts))
                names.AddRange(Directory.GetDirectories(scripts).Select(Path.GetFileName).Where(n => !n.Equals(names[0], StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.Ordinal));
            var b = new Batch(db, null);
            foreach (var n in names)
            {
                var path = n == names[0] ? file : Path.Combine(Path.GetDirectoryName(file), n + ".db");
                lock (typeof(Db)) if (!File.Exists(path)) Build(path, scripts == null ? null : Path.Combine(scripts, n));
                b.Vars["@p"] = path;
                b.Query($"attach database @p as \"{n}\"", new[] { "@p" });
            }
            foreach (DataRow s in b.Query("select schema from pragma_table_list where name = '__standin'").Rows)
                foreach (DataRow r in b.Query($"select kind, name, sql from \"{s[0]}\".__standin").Rows)
                    if ((string)r[0] == "V") b.Query((string)r[2]);
                    else db.Procs[(string)r[1]] = Parsed.GetOrAdd((string)r[2], Proc.Parse);
            return db;
        }

        /// <summary>Creates the database file from the folder's *.sql scripts (GO-separated batches).</summary>
        static void Build(string path, string folder)
        {
            var tmp = path + ".tmp";
            File.Delete(tmp);
            using (var c = new SqliteConnection("Enlist=N;Data Source=" + tmp))
            {
                c.Open();
                var db = new Db { Conn = c, Tx = c.BeginTransaction() };
                new Batch(db, null).Query("create table __standin(kind text, name text collate nocase, sql text)");
                var files = folder != null && Directory.Exists(folder) ? Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
                foreach (var f in files)
                    foreach (var part in Regex.Split(File.ReadAllText(f), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        var t = TSql.Lex(part);
                        int k = TSql.Is(t, 1, "or") ? 3 : 1;
                        if (TSql.Is(t, 0, "create") && (TSql.Is(t, k, "proc") || TSql.Is(t, k, "procedure") || TSql.Is(t, k, "function")))
                        {
                            int n = k + 1;
                            while (t.At(n + 1) == ".") n += 2;
                            var b = new Batch(db, null);
                            b.Vars["@k"] = TSql.Is(t, k, "function") ? "F" : "P"; b.Vars["@n"] = t[n].Id; b.Vars["@s"] = part;
                            b.Query("insert into __standin values(@k, @n, @s)", new[] { "@k", "@n", "@s" });
                            db.Procs[t[n].Id] = Proc.Parse(part);
                        }
                        else new Batch(db, null).Run(t, 0, t.Count);
                    }
                db.Tx.Commit();
            }
            File.Move(tmp, path);
        }

        /// <summary>Whether a column name is declared as text in the tables and views that have it.</summary>
        public bool IsText(string col)
        {
            if (text == null)
                try
                {
                    text = new HashSet<string>(new Batch(this, null).Query("select i.name from pragma_table_list l, pragma_table_info(l.name, l.schema) i " +
                        "group by i.name collate nocase having max(i.type like '%char%' or i.type like '%text%') = 1 " +
                        "and min(i.type like '%char%' or i.type like '%text%' or i.type = '') = 1").Rows.Cast<DataRow>().Select(r => (string)r[0]), StringComparer.OrdinalIgnoreCase);
                }
                catch (SqliteException) { text = new HashSet<string>(); }   // a view over a missing table
            return text.Contains(col);
        }
    }

    /// <summary>Runs one batch: statements in order, with T-SQL variables held here.</summary>
    class Batch
    {
        public readonly Db Db; readonly string schema; bool returned;
        public Dictionary<string, object> Vars = new Dictionary<string, object>();
        public List<DataTable> Results = new List<DataTable>();
        static readonly Dictionary<Type, string> Types = new Dictionary<Type, string> { [typeof(int)] = "int", [typeof(long)] = "bigint", [typeof(bool)] = "bit",
            [typeof(DateTime)] = "datetime", [typeof(decimal)] = "decimal(18,4)", [typeof(Guid)] = "uniqueidentifier", [typeof(double)] = "float", [typeof(string)] = "nvarchar(4000)" };

        public Batch(Db db, string schema) { Db = db; this.schema = schema; }

        public static string Norm(string name) => (name.StartsWith("@") ? name : "@" + name).ToLowerInvariant();
        public long Changes() => Convert.ToInt64(Query("select total_changes()").Rows[0][0]);
        public Proc Proc(string name) => Db.Procs.TryGetValue(name.Split('.').Last().Trim('[', ']'), out var p) ? p : throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");

        public void Run(List<Tok> t, int a, int b) { for (int i = a; i < b && !returned;) Stmt(t, ref i, b, true); }

        void Stmt(List<Tok> t, ref int i, int end, bool run)
        {
            while (i < end && t[i].T == ";") i++;
            if (i >= end) return;
            if (TSql.Is(t, i, "begin") && !TSql.Is(t, i + 1, "tran") && !TSql.Is(t, i + 1, "transaction"))
            {
                for (i++; i < end && !TSql.Is(t, i, "end");) { Stmt(t, ref i, end, run); while (i < end && t[i].T == ";") i++; }
                i++;
                return;
            }
            if (TSql.Is(t, i, "if"))
            {
                int j = TSql.Find(t, i + 1, end, x => t[x].K == 'w' && TSql.Starts.Contains(t[x].L));
                if (j < 0) j = end;
                bool c = run && !returned && Cond(t, i + 1, j);
                i = j;
                Stmt(t, ref i, end, c);
                while (i < end && t[i].T == ";") i++;
                if (TSql.Is(t, i, "else")) { i++; Stmt(t, ref i, end, run && !c); }
                return;
            }
            int e = End(t, i, end);
            if (run && !returned) Simple(t, i, e);
            i = e;
        }

        /// <summary>Where the statement that starts at i ends: a ';' or the next statement's first word.</summary>
        static int End(List<Tok> t, int i, int end)
        {
            string first = t[i].L;
            bool sel = false, set = false, vals = false;
            int cas = 0;
            int j = TSql.Find(t, i + 1, end, x =>
            {
                if (t[x].T == ";") return true;
                if (t[x].K != 'w') return false;
                string w = t[x].L, prev = t[x - 1].L;
                if (w == "case") cas++;
                else if (w == "end" && cas > 0) cas--;
                else if (w == "values") vals = true;
                else if (w == "select" && (prev == "union" || prev == "all" || prev == "except" || prev == "intersect" || (first == "insert" || first == "with" || first == "create") && !sel && !vals)) sel = true;
                else if (w == "set" && first == "update" && !set) set = true;
                else if (w == "with" && x + 1 < end && t[x + 1].T == "(") { }
                else return TSql.Starts.Contains(w) && !(w == "else" && cas > 0);
                return false;
            });
            return j < 0 ? end : j;
        }

        void Simple(List<Tok> t, int a, int b)
        {
            switch (t[a].K == 'w' ? t[a].L : "")
            {
                case "declare":
                    foreach (var (x, y) in TSql.Split(t, a + 1, b))
                    {
                        int eq = TSql.Find(t, x, y, j => t[j].T == "=");
                        // The declared type is ignored: the variable holds whatever the
                        // initializer evaluates to, or null, with no conversion to the declared
                        // type as SQL Server performs.
                        Vars[t[x].L] = eq < 0 ? null : Eval(t, eq + 1, y);
                    }
                    return;
                case "set":
                    if (t[a + 1].K == 'p') Vars[t[a + 1].L] = Eval(t, a + 3, b);
                    return;
                case "exec": case "execute": Exec(t, a + 1, b); return;
                // RETURN only stops the batch; any returned value is dropped, so a procedure's
                // return value never reaches the caller as it does in SQL Server.
                case "return": returned = true; return;
                // BEGIN TRAN, COMMIT and ROLLBACK inside a batch are no-ops, so a T-SQL ROLLBACK
                // undoes nothing, unlike in SQL Server.
                case "print": case "use": case "begin": case "commit": case "rollback": case "end": case "else": return;
                case "select":
                    if (t[a + 1].K == 'p' && t.At(a + 2) == "=") { Assign(t.GetRange(a, b - a)); return; }
                    break;
            }
            Sql(t.GetRange(a, b - a));
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: the variables take the last row's values.</summary>
        void Assign(List<Tok> s)
        {
            var names = new List<string>();
            for (int k = 1, d = 0; k < s.Count && !(d == 0 && TSql.Is(s, k, "from")); k++)
            {
                if (d == 0 && (k == 1 || s[k - 1].T == ",") && s[k].K == 'p' && s.At(k + 1) == "=") { names.Add(s[k].L); s.RemoveRange(k, 2); }
                d += s[k].T == "(" ? 1 : s[k].T == ")" ? -1 : 0;
            }
            var rw = new Rw(this);
            var dt = Query(rw.Expr(s, 0, s.Count, out _), rw.Used);
            if (dt.Rows.Count > 0) for (int n = 0; n < names.Count; n++) Vars[names[n]] = dt.Rows[dt.Rows.Count - 1][n];
        }

        void Exec(List<Tok> t, int i, int b)
        {
            while (t.At(i + 1) == ".") i += 2;
            var p = Proc(t[i].Id);
            var args = new Dictionary<string, (int a, int b)>();
            var outs = new Dictionary<string, string>();
            var parts = TSql.Split(t, i + 1, b);
            for (int n = 0; n < parts.Count; n++)
            {
                var (x, y) = parts[n];
                bool o = TSql.Is(t, y - 1, "output") || TSql.Is(t, y - 1, "out");
                if (o) y--;
                string name = p.Names[n];
                if (t[x].K == 'p' && t.At(x + 1) == "=") { name = t[x].L; x += 2; }
                args[name] = (x, y);
                if (o) outs[name] = t[x].L;
            }
            var vars = Call(p, k => args.TryGetValue(k, out var r) ? (true, Eval(t, r.a, r.b)) : (false, null));
            foreach (var o in outs) Vars[o.Value] = vars[o.Key];
        }

        /// <summary>Runs a procedure with its parameters bound by arg; returns its variables at the end.</summary>
        public Dictionary<string, object> Call(Proc p, Func<string, (bool, object)> arg)
        {
            var inner = new Batch(Db, schema) { Results = Results };
            for (int k = 0; k < p.Names.Count; k++)
            {
                var (has, v) = arg(p.Names[k]);
                inner.Vars[p.Names[k]] = has ? v : p.Defaults[k] == null ? null : inner.Eval(p.Defaults[k], 0, p.Defaults[k].Count);
            }
            inner.Run(p.Body, 0, p.Body.Count);
            return inner.Vars;
        }

        object Eval(List<Tok> t, int a, int b)
        {
            var rw = new Rw(this);
            var dt = Query("select " + rw.Expr(t, a, b, out _), rw.Used);
            return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
        }

        bool Cond(List<Tok> t, int a, int b)
        {
            var rw = new Rw(this);
            return Convert.ToInt64(Query("select case when " + rw.Expr(t, a, b, out _) + " then 1 else 0 end", rw.Used).Rows[0][0]) == 1;
        }

        /// <summary>Statement forms SQLite lacks are turned into ones it has, then the statement is rewritten and run.</summary>
        void Sql(List<Tok> s)
        {
            string w = s[0].L;
            // ALTER TABLE x ADD c int IDENTITY: an identity column beside the key, numbered by a trigger.
            var idc = Regex.Match(TSql.Raw(s, 0, s.Count), @"^alter\s+table\s+(?:\[?dbo\]?\s*\.\s*)?\[?(\w+)\]?\s+add\s+\[?(\w+)\]?\s+int\s+identity", RegexOptions.IgnoreCase);
            if (idc.Success)
            {
                string x = idc.Groups[1].Value, c = idc.Groups[2].Value;
                Query($"alter table [{x}] add [{c}] integer");
                // Numbers come from max + 1, so after the highest row is deleted its number is
                // given out again, which a SQL Server identity never does.
                Query($"create trigger [{x}_{c}_identity] after insert on [{x}] when new.[{c}] is null begin update [{x}] set [{c}] = (select ifnull(max([{c}]), 0) + 1 from [{x}]) where rowid = new.rowid; end");
                return;
            }
            // ALTER TABLE x ADD c AS column: a computed column.
            var cc = Regex.Match(TSql.Raw(s, 0, s.Count), @"^alter\s+table\s+(?:\[?dbo\]?\s*\.\s*)?\[?(\w+)\]?\s+add\s+\[?(\w+)\]?\s+as\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
            if (cc.Success)
            {
                Query($"alter table [{cc.Groups[1].Value}] add [{cc.Groups[2].Value}] as ([{cc.Groups[3].Value}])");
                return;
            }
            int from = TSql.Find(s, 1, s.Count, j => TSql.Is(s, j, "from"));
            if (w == "delete" && from == 2)   // DELETE x FROM x JOIN ... WHERE ...
                s = TSql.Lex($"delete from {Table(s, 3, s[1].Id)} where rowid in (select {s[1].T}.rowid from {TSql.Raw(s, 3, s.Count)})");
            if (w == "update" && TSql.Is(s, 2, "set") && from > 0)   // UPDATE x SET ... FROM x JOIN ... WHERE ...
            {
                int wh = TSql.Find(s, from, s.Count, j => TSql.Is(s, j, "where"));
                string src = TSql.Raw(s, from + 1, wh < 0 ? s.Count : wh), cond = wh < 0 ? "1=1" : TSql.Raw(s, wh + 1, s.Count);
                var sets = TSql.Split(s, 3, from).Select(p => (c: TSql.Find(s, p.a, p.b, j => s[j].T == "="), p.b)).ToList();
                s = TSql.Lex($"update {Table(s, from + 1, s[1].Id)} as __t set ({string.Join(",", sets.Select(p => "[" + s[p.c - 1].Id + "]"))}) = " +
                    $"(select {string.Join(",", sets.Select(p => TSql.Raw(s, p.c + 1, p.b)))} from {src} where ({cond}) and {s[1].T}.rowid = __t.rowid) " +
                    $"where rowid in (select {s[1].T}.rowid from {src} where {cond})");
            }
            if (w == "insert" && TSql.Is(s, 3, "values"))   // INSERT INTO x VALUES (...): the identity column left out, as SQL Server does
                s.InsertRange(3, TSql.Lex("(" + string.Join(",", Query($"select '[' || name || ']' from pragma_table_info('{s[2].Id}') where not (pk = 1 and type = 'integer' collate nocase)")
                    .Rows.Cast<DataRow>().Select(r => r[0])) + ")"));
            // An AUTOINCREMENT counter is not reset by this DELETE, so identity numbering carries
            // on, whereas SQL Server's TRUNCATE TABLE resets the identity seed.
            if (w == "truncate") s = TSql.Lex("delete from " + TSql.Raw(s, 2, s.Count));
            int into = w == "select" ? TSql.Find(s, 1, from < 0 ? s.Count : from, j => TSql.Is(s, j, "into")) : -1;
            if (into > 0)   // SELECT ... INTO x: x made with the result's column types, then filled
            {
                var n = s[into + 1].T;
                s.RemoveRange(into, 2);
                var q = new Rw(this);
                var cols = Query("select * from (" + q.Expr(s, 0, s.Count, out _) + ") limit 0", q.Used).Columns.Cast<DataColumn>();
                Sql(TSql.Lex($"create table {n} ({string.Join(",", cols.Select(c => $"[{c.ColumnName}] {(Types.TryGetValue(c.DataType, out var ty) ? ty : "")}"))})"));
                s.InsertRange(0, TSql.Lex("insert into " + n));
            }
            bool create = TSql.Is(s, 0, "create") && TSql.Is(s, 1, "table"), view = TSql.Is(s, 0, "create") && TSql.Is(s, 1, "view");
            if ((create || view) && TSql.Is(s, 2, "dbo") && s.At(3) == ".") s.RemoveRange(2, 2);
            if (create && schema != null && s.At(3) != ".") s.InsertRange(2, TSql.Lex($"[{schema}] ."));
            if (create && s.At(s.Count - 1) == ")" && s.At(s.Count - 2) == ",") s.RemoveAt(s.Count - 2);   // SQL Server takes a comma after the last column
            var rw = new Rw(this) { Create = create || w == "alter" };
            string sql = rw.Expr(s, 0, s.Count, out _);
            if (view)   // views are TEMP views, made on each open, so that they may join tables of any database
            {
                sql = Regex.Replace(sql, @"^\s*create\s+view", "create temp view if not exists", RegexOptions.IgnoreCase);
                if (schema == null) Query("insert into __standin values('V', null, '" + sql.Replace("'", "''") + "')");
            }
            var dt = Query(sql, rw.Used);
            if (dt != null) Results.Add(dt);
        }

        /// <summary>The table that alias x names in the FROM list starting at a (x itself when it is no alias).</summary>
        static string Table(List<Tok> s, int a, string x)
        {
            for (int j = a + 1; j < s.Count; j++)
                if (string.Equals(s[j].Id, x, StringComparison.OrdinalIgnoreCase) && (j + 1 == s.Count || s[j + 1].T != "."))
                {
                    int k = TSql.Is(s, j - 1, "as") ? j - 2 : j - 1;
                    if (TSql.Name(s[k])) return s[k].T;
                }
            return x;
        }

        public DataTable Query(string sql, IEnumerable<string> used = null)
        {
            using (var c = new SqliteCommand(sql, Db.Conn, Db.Tx))
            {
                foreach (var p in used ?? Enumerable.Empty<string>()) c.Parameters.AddWithValue(p, TSql.Val(Vars.TryGetValue(p, out var v) ? v : null));
                // SQLite errors surface as InvalidOperationException carrying the SQL text, not as
                // SqlException with a SQL Server error number; a missing procedure (Proc above)
                // fails with InvalidOperationException too.
                try { using (var r = c.ExecuteReader()) return r.FieldCount == 0 ? null : Load(r); }
                catch (SqliteException e) { throw new InvalidOperationException(e.Message.Replace("\r\n", ": ") + " in: " + sql, e); }
            }
        }

        /// <summary>Reads a result into a DataTable: declared column types as Mono.Data.Sqlite maps them,
        /// INTEGER (identity) and computed integers as Int32 where they fit, unique column names.</summary>
        static DataTable Load(SqliteDataReader r)
        {
            var rows = new List<object[]>();
            while (r.Read())
            {
                var v = new object[r.FieldCount];
                // A stored value that Mono.Data.Sqlite cannot read as its declared type becomes
                // DBNull; SqlDataReader never turns a stored value into DBNull.
                for (int i = 0; i < v.Length; i++) try { v[i] = r.GetValue(i); } catch (FormatException) { v[i] = DBNull.Value; }
                rows.Add(v);
            }
            var dt = new DataTable();
            for (int i = 0; i < r.FieldCount; i++)
            {
                string decl = (r.GetDataTypeName(i) ?? "").ToUpperInvariant(), name = r.GetName(i);
                var types = rows.Select(v => v[i]).Where(v => !(v is DBNull)).Select(v => v.GetType()).Distinct().ToList();
                bool narrow = (decl == "" || decl == "INTEGER") && (types.Count == 0 ? decl != "" : types.Count == 1 && types[0] == typeof(long))
                    && rows.All(v => v[i] is DBNull || (long)v[i] <= int.MaxValue && (long)v[i] >= int.MinValue);
                if (narrow) foreach (var v in rows) if (!(v[i] is DBNull)) v[i] = (int)(long)v[i];
                // Duplicate result column names get 1, 2, ... appended (two columns named Id
                // become Id and Id1), whereas SqlDataReader keeps both names as they are.
                for (int n = 1; dt.Columns.Contains(name); n++) name = r.GetName(i) + n;
                dt.Columns.Add(name, narrow ? typeof(int) : types.Count == 1 ? types[0] : types.Count == 0 && decl != "" ? r.GetFieldType(i) : typeof(object));
            }
            foreach (var v in rows) dt.Rows.Add(v);
            return dt;
        }
    }

    /// <summary>Rewrites one T-SQL statement or expression into SQLite SQL.</summary>
    class Rw
    {
        /// <summary>
        /// len becomes length, which counts the trailing spaces that SQL Server's LEN leaves out; a
        /// third CHARINDEX argument (the start position) is dropped, since the pattern uses only
        /// {0} and {1}; object_id gives 1 or NULL rather than an object number, and ignores any
        /// type argument.
        /// </summary>
        static readonly Dictionary<string, string> Fn = new Dictionary<string, string>
        {
            ["isnull"] = "ifnull({0},{1})", ["len"] = "length({0})", ["charindex"] = "instr({1},{0})", ["right"] = "substr({0},-({1}))",
            ["left"] = "substr({0},1,{1})", ["substring"] = "substr({0},{1},{2})", ["getdate"] = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))",
            ["year"] = "cast(strftime('%Y',{0}) as integer)", ["month"] = "cast(strftime('%m',{0}) as integer)", ["day"] = "cast(strftime('%d',{0}) as integer)",
            ["scope_identity"] = "last_insert_rowid()", ["newid"] = "(newid())", ["stuff"] = "(substr({0},1,({1})-1) || {3} || substr({0},({1})+({2})))",
            ["object_id"] = "(select 1 from pragma_table_list where name = {0} collate nocase limit 1)",
        };
        static readonly HashSet<string> TextFns = new HashSet<string>("right left substring stuff".Split(' '));
        static readonly HashSet<string> Cmp = new HashSet<string>("= < > <= >= <> !=".Split(' '));
        static readonly HashSet<string> TextTypes = new HashSet<string>("nvarchar varchar nchar char ntext text sysname uniqueidentifier".Split(' '));
        /// <summary>
        /// Only these units are known, so DATEADD with week, quarter or millisecond throws
        /// KeyNotFoundException where SQL Server accepts them; SQLite's datetime() also returns
        /// whole seconds, so DATEADD drops milliseconds that SQL Server keeps.
        /// </summary>
        static readonly Dictionary<string, string> Units = new Dictionary<string, string>
        {
            ["dd"] = "days", ["d"] = "days", ["day"] = "days", ["mm"] = "months", ["m"] = "months", ["month"] = "months", ["yy"] = "years", ["yyyy"] = "years",
            ["year"] = "years", ["hh"] = "hours", ["hour"] = "hours", ["mi"] = "minutes", ["n"] = "minutes", ["minute"] = "minutes", ["ss"] = "seconds", ["second"] = "seconds",
        };

        readonly Batch b;
        public HashSet<string> Used = new HashSet<string>();
        public Dictionary<string, (string sql, bool text)> Subst;
        public bool Create;
        bool dropPk;

        public Rw(Batch b) { this.b = b; }

        /// <summary>Rewrites tokens [a,b); text tells whether the result looks like a string, which decides
        /// between || and + for the '+' operators around it.</summary>
        public string Expr(List<Tok> t, int a, int end, out bool text)
        {
            var sb = new StringBuilder();
            var cols = new List<string>();
            int seg = 0, groupAt = 0;
            bool segText = false, lastText = false, inSel = false, itemStart = false;
            string limit = null, alias = null;
            bool forXml = TSql.Is(t, a, "select") && TSql.Find(t, a, end, j => TSql.Is(t, j, "for") && TSql.Is(t, j + 1, "xml")) > 0;
            void Emit(string s) => sb.Append(' ').Append(s);
            void Fin()
            {
                var s = sb.ToString(seg, sb.Length - seg);
                if (s.IndexOf('\u0001') >= 0)
                {
                    segText |= cols.Any(b.Db.IsText);
                    sb.Length = seg;
                    sb.Append(s.Replace("\u0001", segText ? "||" : "+"));
                }
                if (s.Trim().Length > 0) lastText = segText;
                seg = sb.Length; segText = false; cols.Clear();
            }
            void EndItem() { if (alias != null) Emit("as \"" + alias + "\""); alias = null; }

            for (int i = a; i < end; i++)
            {
                var k = t[i];
                bool start = itemStart;
                itemStart = false;
                string l = k.K == 'w' ? k.L : null, id = k.Id.ToLowerInvariant();
                switch (k.K)
                {
                    case 's':
                        string lit = k.T[0] == '\'' ? k.T : k.T.Substring(1);
                        Emit(Number(t, i, a, end) ? "cast(" + lit + " as numeric)" : lit); segText = true; continue;
                    case 'n': Emit(k.T); continue;
                    case 'p':
                        l = k.L;
                        if (l == "@@identity") Emit("last_insert_rowid()");
                        else if (l == "@@rowcount") Emit("changes()");
                        else if (Subst != null && Subst.TryGetValue(l, out var sv)) { Emit("(" + sv.sql + ")"); segText |= sv.text; }
                        else { Used.Add(l); Emit(l); segText |= b.Vars.TryGetValue(l, out var v) && (v is string || v is Guid || v is char); }
                        continue;
                    case 'o':
                        if (k.T == "(")
                        {
                            int j = TSql.Close(t, i);
                            groupAt = sb.Length;
                            Emit("(" + Expr(t, i + 1, j, out bool tx) + ")");
                            segText |= tx; i = j;
                        }
                        else if (k.T == "+") Emit("\u0001");
                        else if (k.T == ",") { Fin(); if (inSel) { EndItem(); itemStart = true; } Emit(","); }
                        else { if (Cmp.Contains(k.T)) Fin(); Emit(k.T); }
                        continue;
                }
                // words and [names]
                if (id == "clustered" || id == "nonclustered") continue;
                if ((id == "on" || id == "textimage_on") && TSql.Is(t, i + 1, "primary")) { i++; continue; }   // ON [PRIMARY]
                if (Create)
                {
                    bool col = i >= 2 && (t[i - 2].T == "(" || t[i - 2].T == "," || TSql.Is(t, i - 2, "add")) && TSql.Name(t[i - 1]);
                    if (dropPk && id == "primary") { i++; dropPk = false; continue; }
                    // IDENTITY's seed and increment are skipped, so numbering starts at 1 in steps
                    // of 1 whatever IDENTITY(seed, increment) the script gives.
                    if (col && (id == "int" || id == "bigint") && TSql.Is(t, i + 1, "identity")) { Emit("integer primary key autoincrement"); i = TSql.Close(t, i + 2); dropPk = true; continue; }
                    if (col)   // a column's type: the size kept (but max), text compared as SQL Server does, decimals
                    {          // kept as REAL ("decimal(18,4) real" reads as decimal) so that 8/100 is not 0
                        int j = i + 1 < end && t[i + 1].T == "(" ? TSql.Close(t, i + 1) : i;
                        string type = id + (j == i || TSql.Is(t, i + 2, "max") ? "" : string.Concat(t.Skip(i + 1).Take(j - i).Select(x => x.T)));
                        // Sizes stay in the declared type but SQLite does not enforce them, so a
                        // too-long string is stored whole where SQL Server raises a truncation
                        // error.
                        Emit(TextTypes.Contains(id) ? type + " collate sqlserver" : (id == "decimal" || id == "numeric") && j > i ? "\"" + type + " real\"" : type);
                        i = j;
                        continue;
                    }
                }
                if (i + 1 < end && t[i + 1].T == "(" && Call(t, i, id, out string call, out bool ctext, out int close)) { Emit(call); segText |= ctext; i = close; continue; }
                if (id == "dbo" && i + 1 < end && t.At(i + 1) == ".") { i++; continue; }
                if (l == "top" && (TSql.Is(t, i - 1, "select") || TSql.Is(t, i - 1, "distinct")))
                {
                    int j = t.At(i + 1) == "(" ? TSql.Close(t, i + 1) : i + 1;
                    limit = Expr(t, i + 1, j + 1, out _);
                    i = j; itemStart = true;
                    continue;
                }
                if (l == "with" && t.At(i + 1) == "(") { i = TSql.Close(t, i + 1); continue; }   // table hints
                if (l == "for" && TSql.Is(t, i + 1, "xml")) { i = TSql.Close(t, i + 3); continue; }
                if (l == "collate") { i++; continue; }
                if (l == "unpivot") { i = Unpivot(t, i, sb, groupAt); continue; }
                if (l != null && TSql.Kw.Contains(l))
                {
                    Fin();
                    if (inSel && (l == "from" || l == "into" || l == "where" || l == "union")) { EndItem(); inSel = false; }
                    if (l == "select") { inSel = itemStart = true; if (forXml && sb.Length == 0) alias = "__v"; }
                    if (l == "distinct") itemStart = true;
                    Emit(k.T);
                    seg = sb.Length;
                    continue;
                }
                if (start && inSel && t.At(i + 1) == "=" && t.At(i + 2) != "=") { alias = k.Id; i++; continue; }   // alias = expr
                Emit(k.K == 'q' ? "\"" + k.Id + "\"" : k.T);
                if (i + 1 >= end || t[i + 1].T != "." && t[i + 1].T != "(") cols.Add(k.Id);
            }
            Fin();
            if (inSel) EndItem();
            text = lastText;
            var r = sb.ToString();
            if (limit != null) r += " limit" + limit;
            // FOR XML gives the selected values concatenated as plain text, with no element tags
            // and no escaping of characters such as &, which SQL Server's FOR XML PATH escapes.
            if (forXml) { r = "select group_concat(__v,'') from (" + r + ")"; text = true; }
            return r;
        }

        /// <summary>Whether the string literal at i holds a number and is compared with an expression of numbers (no
        /// string, no text column): SQL Server then compares numbers, SQLite would rank any text above any number.
        /// A lone column is left to SQLite, whose column affinity already does so.</summary>
        bool Number(List<Tok> t, int i, int a, int end)
        {
            int step = Cmp.Contains(t.At(i + 1)) ? 1 : i > a && Cmp.Contains(t[i - 1].T) ? -1 : 0;
            if (step == 0 || !double.TryParse(t[i].T.Substring(t[i].T.IndexOf('\'') + 1).TrimEnd('\''), NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return false;
            var side = new List<Tok>();   // the other side: up to a keyword, comma or comparison outside parentheses
            for (int j = i + 2 * step, d = 0; j >= a && j < end; j += step)
            {
                if (d == 0 && (t[j].T == "," || t[j].T == ";" || Cmp.Contains(t[j].T) || t[j].K == 'w' && TSql.Kw.Contains(t[j].L))) break;
                d += t[j].T == "(" ? step : t[j].T == ")" ? -step : 0;
                side.Add(t[j]);
            }
            return side.Any(x => x.K == 'o' && x.T != ".") && !side.Any(x => x.K == 's' || x.K == 'p' && b.Vars.TryGetValue(x.L, out var v) && v is string || TSql.Name(x) && b.Db.IsText(x.Id));
        }

        /// <summary>Function calls SQLite lacks or spells otherwise, and calls of the scripts' scalar functions.</summary>
        bool Call(List<Tok> t, int i, string name, out string sql, out bool text, out int close)
        {
            sql = null; text = false;
            close = TSql.Close(t, i + 1);
            var args = TSql.Split(t, i + 2, close);
            bool any = false;
            string A(int n) { var s = Expr(t, args[n].a, args[n].b, out bool x); any |= x; return s; }
            if (name == "convert")
                sql = Conv(TSql.Raw(t, args[0].a, args[0].b), A(1), args.Count > 2 ? t[args[2].a].T : null, out text);
            else if (name == "cast")
            {
                int at = TSql.Find(t, args[0].a, args[0].b, j => TSql.Is(t, j, "as"));
                sql = Conv(TSql.Raw(t, at + 1, args[0].b), Expr(t, args[0].a, at, out _), null, out text);
            }
            else if (name == "concat")   // NULL arguments count as ''
            {
                sql = "(" + string.Join(" || ", args.Select((_, n) => "ifnull(" + A(n) + ",'')")) + ")";
                text = true;
            }
            else if (name == "dateadd")
                sql = $"datetime({A(2)}, ({A(1)}) || ' {Units[t[args[0].a].L]}')";
            else if (Fn.TryGetValue(name, out var f))
            {
                sql = string.Format(f, args.Select((_, n) => A(n)).ToArray());
                text = TextFns.Contains(name) || name == "isnull" && any;
            }
            else if (b.Db.Procs.TryGetValue(name, out var p) && p.Fn)
            {
                var rw = new Rw(b) { Used = Used, Subst = new Dictionary<string, (string, bool)>() };
                for (int n = 0; n < p.Names.Count; n++) { var s = A(n); rw.Subst[p.Names[n]] = (s, any); any = false; }
                sql = "(" + rw.Expr(p.Body, 0, p.Body.Count, out text) + ")";
            }
            return sql != null;
        }

        /// <summary>
        /// Only styles 23, 20, 120, 111 and 112 are honoured; any other style, and the length in
        /// varchar(n), are ignored, so CONVERT(varchar(3), 'abcdef') gives 'abcdef' where SQL
        /// Server gives 'abc'.
        /// </summary>
        static string Conv(string type, string x, string style, out bool text)
        {
            type = type.ToLowerInvariant();
            text = Regex.IsMatch(type, "char|text|sysname|uniqueidentifier");
            if (text)
                switch (style)
                {
                    case "23": return $"substr({x},1,10)";
                    case "20": case "120": return $"substr({x},1,19)";
                    case "111": return $"replace(substr({x},1,10),'-','/')";
                    case "112": return $"replace(substr({x},1,10),'-','')";
                    default: return $"cast({x} as text)";
                }
            if (type.Contains("date")) return type == "date" ? $"date({x})" : $"datetime({x})";
            return $"cast({x} as {(Regex.IsMatch(type, "int|bit") ? "integer" : Regex.IsMatch(type, "float|real") ? "real" : "numeric")})";
        }

        /// <summary>(source) p UNPIVOT (v FOR f IN (c1, c2, ...)) becomes a UNION ALL with one SELECT per
        /// column, rows whose column is NULL left out.</summary>
        static int Unpivot(List<Tok> t, int i, StringBuilder sb, int groupAt)
        {
            string src = sb.ToString(groupAt, sb.Length - groupAt), p = src.Substring(src.LastIndexOf(' ') + 1);
            sb.Length = groupAt;
            int g = i + 1, inList = g + 5;
            string v = t[g + 1].Id, f = t[g + 3].Id;
            var cols = TSql.Split(t, inList + 1, TSql.Close(t, inList)).Select(c => t[c.a].Id);
            sb.Append(" (" + string.Join(" union all ", cols.Select(c => $"select {p}.*, '{c}' as \"{f}\", {p}.\"{c}\" as \"{v}\" from {src} where {p}.\"{c}\" is not null")) + ")");
            return TSql.Close(t, g);
        }
    }
}
