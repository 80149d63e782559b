using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Transactions;
using SPR.Stubs.SqlServer;
using Xunit;

// The SQL Server stand-in on a fresh database built from a small scripts folder: App (main) and
// Wf (the workflow engine's database, named by three-part names).
public class SqlServerStandInTests : IDisposable
{
    const string AppScripts = @"
CREATE TABLE [dbo].[Person](
  [ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Login_ID] [nvarchar](50) NULL, [Name] nvarchar(max) NULL, [Age] int NULL, [Active] bit NULL,
  [Born] datetime NULL, [Salary] decimal(18,2) NULL, [FormID] uniqueidentifier NULL, [Created] datetime DEFAULT (getdate()))
GO
CREATE TABLE Node(WF_Definition_id int, node1 nvarchar(50), node2 nvarchar(50), node3 nvarchar(50))
GO
INSERT INTO Person(Login_ID, Name, Age, Active, Born, Salary, FormID) VALUES (N'Ann', N'Ann Lee', 30, 1, '2020-05-06 07:08:09', 10.5, '6F9619FF-8B86-D011-B42D-00C04FC964FF');
INSERT INTO Person(Login_ID, Name, Age, Active) VALUES ('bob', 'Bob', 40, 0)
INSERT INTO Node VALUES (1, 'a', NULL, 'c')
GO
CREATE VIEW [dbo].[V_Task] AS SELECT p.Login_ID, t.STEPLABEL FROM Person p JOIN Wf.dbo.Tasks t ON t.ASSIGNEDTOUSER = p.Login_ID
GO
CREATE FUNCTION [dbo].[FN_CheckRepeat](@list nvarchar(max), @item nvarchar(max)) RETURNS int AS BEGIN RETURN (CHARINDEX(@item, @list)) END
GO
CREATE PROCEDURE [dbo].[SP_Rename] @Login nvarchar(50), @Name nvarchar(50) = N'X', @Old nvarchar(50) OUTPUT AS
BEGIN
  SET NOCOUNT ON;
  SELECT @Old = Name FROM Person WHERE Login_ID = @Login
  IF @Old IS NOT NULL
  BEGIN
    UPDATE Person SET Name = @Name WHERE Login_ID = @Login
  END
  ELSE
    INSERT INTO Person(Login_ID, Name) VALUES (@Login, @Name)
  SELECT Name FROM Person WHERE Login_ID = @Login
END
GO";
    const string WfScripts = @"
CREATE TABLE Tasks (ID int IDENTITY(1,1) PRIMARY KEY, ASSIGNEDTOUSER nvarchar(50), STEPLABEL nvarchar(50), STATUS int)
GO
INSERT INTO Tasks (ASSIGNEDTOUSER, STEPLABEL, STATUS) VALUES ('ANN', 'Approve', 1)
GO";

    readonly string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));

    public SqlServerStandInTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "db", "App"));
        Directory.CreateDirectory(Path.Combine(dir, "db", "Wf"));
        File.WriteAllText(Path.Combine(dir, "db", "App", "01.sql"), AppScripts);
        File.WriteAllText(Path.Combine(dir, "db", "Wf", "01.sql"), WfScripts);
        SqlServerStandInFactory.Register();
    }

    public void Dispose() => Directory.Delete(dir, true);

    DbConnection Open(string db = "App")
    {
        var c = DbProviderFactories.GetFactory("SPR.Stubs.SqlServer").CreateConnection();
        c.ConnectionString = $"Data Source={dir}/{db}.db;Scripts={dir}/db";
        c.Open();
        return c;
    }

    DbCommand Cmd(DbConnection c, string sql, params (string, object)[] ps)
    {
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in ps) { var p = cmd.CreateParameter(); p.ParameterName = n; p.Value = v; cmd.Parameters.Add(p); }
        return cmd;
    }

    DataTable Table(string sql, params (string, object)[] ps)
    {
        using (var c = Open())
        {
            var a = SqlServerStandInFactory.Instance.CreateDataAdapter();
            a.SelectCommand = Cmd(c, sql, ps);
            var dt = new DataTable();
            a.Fill(dt);
            return dt;
        }
    }

    object Scalar(string sql, params (string, object)[] ps) { using (var c = Open()) return Cmd(c, sql, ps).ExecuteScalar(); }

    [Fact]
    public void BuildsTablesWithSqlServerTypesAndCaseInsensitiveText()
    {
        var r = Table("select * from [dbo].[Person] where login_id = 'ANN' and Name like 'ann%'").Rows.Cast<DataRow>().Single();
        Assert.Equal(1, r["ID"]);
        Assert.Equal(true, r["Active"]);
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), r["Born"]);
        Assert.Equal(10.5m, r["Salary"]);
        Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"), r["FormID"]);
        Assert.Equal(DateTime.Today, ((DateTime)r["Created"]).Date);
        Assert.Equal(1, Scalar("select count(*) from Person where FormID = @g", ("@g", new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff"))));
    }

    [Fact]
    public void RewritesFunctionsConversionsAndStringConcatenation()
    {
        var r = Table(@"select ISNULL(Salary, 0) s0, LEN(Name) n1, CHARINDEX('Lee', Name) n2, RIGHT('0000' + Login_ID, 5) s1, LEFT(Name, 3) s2,
            SUBSTRING(Name, 5, 3) s3, CONVERT(nvarchar(20), Born, 23) d23, CONVERT(varchar(100), Born, 120) d120, CONVERT(varchar(10), Born, 111) d111,
            CONVERT(varchar(8), Born, 112) d112, right('000' + CONVERT(NVARCHAR(8), CONVERT(INT, SUBSTRING('KA0000041', 7, 3)) + 1), 3) ka,
            CAST(Age as nvarchar(max)) + N'y' s4, Age + 1 n3, Name + ' ' + Login_ID s5, file = Login_ID + cast(ID as nvarchar(10)),
            YEAR(Born) y, MONTH(Born) m, DAY(Born) d, CONVERT(varchar(10), dateadd(dd, -6, Born), 23) d1, dateadd(mm, 1, Born) d2,
            case when Born < GETDATE() then 1 else 0 end past, dbo.FN_CheckRepeat(',a,b,', ',' + 'b' + ',') fn, Login_ID + Name s6
            from Person where Login_ID = @l", ("@l", "ann")).Rows[0];
        var expect = new object[] { 10.5m, 7, 5, "00Ann", "Ann", "Lee", "2020-05-06", "2020-05-06 07:08:09", "2020/05/06", "20200506", "042",
            "30y", 31, "Ann Lee Ann", "Ann1", 2020, 5, 6, "2020-04-30", "2020-06-06 07:08:09", 1, 3, "AnnAnn Lee" };
        Assert.Equal(expect.Select(Convert.ToString), r.ItemArray.Select(Convert.ToString));
        Assert.Equal("file", r.Table.Columns[14].ColumnName);
    }

    [Fact]
    public void RewritesQueryShapes()
    {
        Assert.Equal("bob", Scalar("select top 1 Login_ID from Person with (nolock) where Login_ID in (select top (1) Login_ID from dbo.Person order by ID desc) order by ID"));
        Assert.Equal("Approve", Scalar("select u.STEPLABEL from Wf.dbo.Tasks t with(nolock) join [Wf].[dbo].[Tasks] u on t.ID = u.ID"));
        Assert.Equal("Approve", Scalar("select STEPLABEL from V_Task where Login_ID = 'ann'"));
        Assert.Equal("Ann Lee,Bob", Scalar("SELECT STUFF((SELECT ',' + x.Name FROM Person x WHERE x.Age > isnull(A.Age, 0) - 100 ORDER BY x.Name FOR XML PATH('')), 1, 1, '') FROM Person A where A.ID = 1"));
        Assert.Equal(new[] { "2:1", "1:2" }, Table("select ID, row_number() over(order by Age desc) rn from Person order by ID").Rows.Cast<DataRow>().Select(x => x["rn"] + ":" + x["ID"]));
        var nodes = Table(@"select * from ( select WF_Definition_id,filed,value from
            (select WF_Definition_id,node1,node2,node3 from Node where WF_Definition_id=1) p
            UNPIVOT (value FOR filed IN (node1,node2,node3)) AS unpvt ) as a where cast(value as nvarchar(max))!=''");
        Assert.Equal(new[] { "node1=a", "node3=c" }, nodes.Rows.Cast<DataRow>().Select(x => x["filed"] + "=" + x["value"]));
        using (var c = Open("Wf")) Assert.Equal(1, Cmd(c, "select count(*) from dbo.Tasks where ASSIGNEDTOUSER = 'ann'").ExecuteScalar());
    }

    [Fact]
    public void RunsBatchesWithTempTablesVariablesAndJoinedUpdates()
    {
        const string batch = @" if object_id('TMP_1') is not null Begin drop table TMP_1 End;
            CREATE TABLE TMP_1 ([ID] [int] IDENTITY(1,1) NOT NULL, Login NVARCHAR(100), Age INT);
            insert into TMP_1 (Login, Age) values (N'ANN', 31); insert into TMP_1 (Login, Age) values (N'zed', 1);
            update p set p.Age = a.Age from TMP_1 a inner join Person p on a.Login = p.Login_ID;
            delete TMP_1 from TMP_1 inner join Person on Login = Login_ID;
            select Login, SCOPE_IDENTITY() last from TMP_1;";
        using (var c = Open())
        {
            var r = Cmd(c, batch).ExecuteReader();
            Assert.True(r.Read());
            Assert.Equal("zed", r["Login"]);
            Assert.Equal(2, r["last"]);
            Assert.Equal(31, Cmd(c, "select Age from Person where ID = 1").ExecuteScalar());
            Assert.Equal(3, Cmd(c, "declare @LoginID nvarchar(50);\nselect @LoginID = Login_ID from Person where ID = @id;\nupdate TMP_1 set Login = @LoginID;\n" +
                "update Person set Age = Age + 1", ("@id", 2)).ExecuteNonQuery());
            Assert.Equal("bob", Cmd(c, "select Login from TMP_1").ExecuteScalar());
            Assert.Equal(3, Cmd(c, "select * into TMP_2 from Person; delete from TMP_2 where Login_ID = 'BOB'").ExecuteNonQuery());
            Assert.Equal(1, Cmd(c, "select count(*) from TMP_2").ExecuteScalar());
        }
    }

    [Fact]
    public void ParameterValuesRoundTrip()
    {
        var when = new DateTime(2021, 2, 3, 4, 5, 6, 789);
        var id = Guid.NewGuid();
        using (var c = Open())
        {
            Cmd(c, "insert into Person(Login_ID, Name, Active, Born, Salary, FormID) values(@l, @n, @a, @b, @s, @g)",
                ("@l", "cy"), ("n", DBNull.Value), ("@a", true), ("@b", when), ("@s", 12.25m), ("@g", id)).ExecuteNonQuery();
            var r = Table("select * from Person where FormID = @g and Active = @a", ("@g", id), ("@a", true)).Rows[0];
            Assert.Equal(new object[] { DBNull.Value, when, 12.25m, id }, new[] { r["Name"], r["Born"], r["Salary"], r["FormID"] });
        }
    }

    [Fact]
    public void RunsProceduresFromScripts()
    {
        using (var c = Open())
        {
            var cmd = Cmd(c, "SP_Rename", ("@Login", "ann"), ("@Name", "Anne"), ("@Old", null));
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters[2].Direction = ParameterDirection.Output;
            Assert.Equal("Anne", cmd.ExecuteScalar());
            Assert.Equal("Ann Lee", cmd.Parameters[2].Value);
            Assert.Equal("X", Cmd(c, "exec SP_Rename @Login='dan', @Old=@o output").ExecuteScalar());
            Assert.Equal("Y", Cmd(c, "exec dbo.SP_Rename @l, N'Y', @o", ("@l", "dan")).ExecuteScalar());
            Assert.Equal(3, Cmd(c, "select count(*) from Person").ExecuteScalar());
        }
    }

    [Fact]
    public void SharesOneTransactionPerTransactionScope()
    {
        const string insert = "insert into Person(Login_ID) values(@l)";
        using (var s = new TransactionScope())
        {
            using (var c = Open()) Cmd(c, insert, ("@l", "t1")).ExecuteNonQuery();
            using (var c = Open("Wf")) Cmd(c, "update dbo.Tasks set STATUS = 2; " + insert, ("@l", "t2")).ExecuteNonQuery();
            s.Complete();
        }
        using (var s = new TransactionScope())
        using (var c = Open()) Cmd(c, insert, ("@l", "t3")).ExecuteNonQuery();
        using (var c = Open())
        {
            var t = c.BeginTransaction();
            Cmd(c, insert, ("@l", "t4")).ExecuteNonQuery();
            t.Rollback();
        }
        Assert.Equal(2, Scalar("select count(*) from Person where Login_ID like 'T%'"));
        Assert.Equal(2, Scalar("select STATUS from Wf.dbo.Tasks"));
    }
}
