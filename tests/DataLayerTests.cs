/*
 * Exercises the data layer directly, with no web server in between. It covers a generic service's
 * insert, update, read and delete; a two-table form save that must stand or fall as a whole;
 * rollback of an ambient TransactionScope; one-page reads that also report the total; and a run of
 * each view, the function and the procedures from the db scripts. Each test tells its rows apart
 * by a T- marker or a fresh FORMID of its own. The Database collection keeps these tests from
 * running in parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;
using EMSPR.BLL;
using EMSPR.Common;
using EMSPR.Model;
using Xunit;

namespace SPR.WebAPI.Tests
{
    /// <summary>
    /// The data layer as the program joins it: services, PublicClass and the SQL Server stand-in
    /// (through the connection string "SPR" of App.config) on a database built afresh from db/.
    /// </summary>
    [Collection("Database")]
    public class DataLayerTests
    {
        /// <summary>
        /// Runs once, before the first instance of the class is made. App_Data is deleted with all
        /// it holds and created again empty, so no file left there by an earlier run is seen.
        /// </summary>
        static DataLayerTests()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test works with its own
        /// PublicClass.
        /// </summary>
        readonly PublicClass pc = new PublicClass();

        [Fact]
        public void A_service_saves_reads_updates_and_deletes_an_entity()
        {
            var service = new Base_MailService();
            var mail = new Base_Mail { Mail_Category = "T-CRUD", Mail_Sub_Category = "first" };
            // Insert gives 1 here and fills the new key into mail.ID, which the later reads use.
            Assert.Equal(1, service.Insert(mail));
            Assert.True(mail.ID > 0);
            mail.Mail_Sub_Category = "second";
            service.Update(mail);
            Assert.Equal("second", service.FindEntity(mail.ID).Mail_Sub_Category);
            // Delete by predicate gives the number of rows removed, and only the row inserted
            // above carries T-CRUD.
            Assert.Equal(1, service.Delete(u => u.Mail_Category == "T-CRUD"));
            Assert.Null(service.FindEntityByNoTracking(u => u.ID == mail.ID));
        }

        [Fact]
        public void SaveData_saves_a_form_in_one_transaction_and_replaces_its_lines_on_update()
        {
            var service = new Proc_Pre_OrderService();
            Guid formid = Guid.NewGuid();
            // The dictionary keys name the tables of the form. The head and each line carry the
            // same FORMID, which ties them together.
            var form = new Dictionary<string, object>
            {
                { "Proc_Pre_Order", new Proc_Pre_Order { FORMID = formid, Pre_Order_NO = "T-SAVE" } },
                { "Proc_Pre_Order_DT", new List<Proc_Pre_Order_DT> { new Proc_Pre_Order_DT { FORMID = formid, MLFB = "A" }, new Proc_Pre_Order_DT { FORMID = formid, MLFB = "B" } } }
            };
            // SaveData reports success with the string "ok", and the later asserts take anything
            // else as a failure.
            Assert.Equal("ok", service.SaveData(SaveDataOperation.Create, form, formid.ToString()));
            form["Proc_Pre_Order_DT"] = new List<Proc_Pre_Order_DT> { new Proc_Pre_Order_DT { FORMID = formid, MLFB = "C" } };
            Assert.Equal("ok", service.SaveData(SaveDataOperation.Update, form, formid.ToString()));
            // After the update only line C is left under the FORMID, so the update replaces lines
            // A and B rather than adding to them.
            Assert.Equal(new[] { "C" }, new Proc_Pre_Order_DTService().FindList(u => u.FORMID == formid).Select(u => u.MLFB));
            // A failing table undoes the whole form.
            form["Proc_Pre_Order_DT"] = new List<Proc_Pre_Order_DT> { new Proc_Pre_Order_DT { FORMID = formid, MLFB = "D" }, null };
            // The null line makes the save fail, so SaveData gives something other than "ok".
            Assert.NotEqual("ok", service.SaveData(SaveDataOperation.Update, form, formid.ToString()));
            // C still stands alone: neither the removal of the old lines nor the insert of D
            // survived the failed save.
            Assert.Equal("C", new Proc_Pre_Order_DTService().FindList(u => u.FORMID == formid).Single().MLFB);
        }

        [Fact]
        public void A_TransactionScope_left_without_Complete_rolls_back()
        {
            // The scope is disposed without Complete, which rolls back all work enlisted in it.
            using (new TransactionScope())
            {
                pc.ExecuteNonQuery("insert into Base_Mail (Mail_Category) values (@c)", new SqlParameter("@c", "T-ROLLBACK"));
                // Inside the scope the insert is visible and the count is "1". ExecuteScalar gives
                // its result as a string.
                Assert.Equal("1", pc.ExecuteScalar("select count(1) from Base_Mail where Mail_Category=@c", new SqlParameter("@c", "T-ROLLBACK")));
            }
            // After disposal the row is gone, so the count is "0".
            Assert.Equal("0", pc.ExecuteScalar("select count(1) from Base_Mail where Mail_Category=@c", new SqlParameter("@c", "T-ROLLBACK")));
        }

        [Fact]
        public void ExecuteSkipDataTable_reads_one_page_in_order_and_sets_the_total()
        {
            // Makes five rows, T-PAGE-1 to T-PAGE-5. The like pattern T-PAGE-% keeps other tests'
            // rows out of the count.
            for (int i = 1; i <= 5; i++)
                pc.ExecuteNonQuery("insert into Base_Mail (Mail_Category) values (@c)", new SqlParameter("@c", "T-PAGE-" + i));
            var page = new PageInfo { pageNum = 2, pageSize = 2 };
            // The order clause is passed apart from the query. Trace: sorted descending the rows
            // are 5, 4, 3, 2, 1. Page 2 of size 2 skips 5 and 4 and returns 3 and 2, while
            // totalnum counts all 5 matching rows, not only the page.
            var rows = pc.ExecuteSkipDataTable("select Mail_Category from Base_Mail where Mail_Category like @c", " order by Mail_Category desc", page, "", new SqlParameter("@c", "T-PAGE-%"));
            Assert.Equal(5, page.totalnum);
            Assert.Equal(new[] { "T-PAGE-3", "T-PAGE-2" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
        }

        // Every view, the function and each procedure of db/ answer on a fresh database.
        [Fact]
        public void Every_view_function_and_procedure_of_db_answers()
        {
            // Each CREATE VIEW in 03_views.sql under dbo gives its view name, brackets optional,
            // so "CREATE VIEW [dbo].[V1]" gives V1. A select from each must run without throwing;
            // the rows are not checked.
            string scripts = Path.Combine(ServerFixture.Root, "db", "SPR");
            foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(scripts, "03_views.sql")), @"CREATE VIEW \[?dbo\]?\.\[?(\w+)", RegexOptions.IgnoreCase))
                pc.ExecuteDataTable("select * from " + m.Groups[1].Value);
            // One hit and one miss of FN_CheckRepeat: 'b' in ',a,b' gives 1, 'c' gives 0.
            Assert.Equal("1", pc.ExecuteScalar("select dbo.FN_CheckRepeat(',a,b', 'b')"));
            Assert.Equal("0", pc.ExecuteScalar("select dbo.FN_CheckRepeat(',a,b', 'c')"));
            // Each procedure runs with the fixed arguments shown. The test passes when none
            // throws, and no result is checked.
            foreach (string exec in new[] {
                "exec SP_PabOrder_SendMail @FORMIDs='x',@Status=N'2'", "exec spLocalSendMail @Order_NO='x',@Round='1',@Status=N'1'",
                "exec Exec_OfferConvertToOrderQty @formid='x'", "exec Exec_OfferConvertToOrderRemaining @formid='x'",
                "exec Exec_Offer_Reference @formid='x',@start_date='2026-01-01',@type='1'", "exec Exec_Offer_Reference_Export @formid='x',@start_date='2026-01-01',@type='1'",
                "exec Exec_SIP @Year=2026,@Month=1,@RoleMark='admin'", "exec Sync_OrderTechStatus" })
                pc.ExecuteDataTable(exec);
        }
    }
}
