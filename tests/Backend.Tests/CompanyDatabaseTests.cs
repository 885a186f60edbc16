/*
 * Checks the database-level helpers on a live SQL Server. It covers creating and populating a
 * company database from master, running stored procedures by name, running a GO-separated script
 * file, and listing a company's earlier years from databases named after it. Each test makes its
 * own uniquely named database, through Server.NewCompany or a name built from DateTime.Now.Ticks,
 * so no two tests share rows. Seeded row counts, NSCCommon.Errors and the returned values are the
 * checks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeDex;
using SyreVan;
using SyreVan.classes;
using Xunit;

namespace Backend.Tests
{
    public class CompanyDatabaseTests
    {
        public CompanyDatabaseTests()
        {
            NSCCommon.DontShowErrors = true;
        }

        [Fact]
        public void L4_NewCompanyDatabaseHoldsItsDefaultRows()
        {
            // Ticks make the name unique. The data files go to a temp folder under the same name,
            // which is where the MDF is looked for.
            string db = "Company" + DateTime.Now.Ticks;
            string files = Path.Combine(Path.GetTempPath(), "backend-tests-companies");
            Directory.CreateDirectory(files);
            // Errors is cleared first, so Assert.Empty sees only errors from this creation.
            NSCCommon.Errors.Clear();
            clCreateDB.CreateDBandPopulate(Server.ConnectionString("master"), db, Path.Combine(files, db), "شرکت آزمایشی");
            Assert.Empty(NSCCommon.Errors);
            Assert.True(File.Exists(Path.Combine(files, db + ".MDF")));

            string cs = Server.ConnectionString(db);
            // 30 accounts and, below, 4 messages are the default rows the creation is expected to
            // insert.
            Assert.Equal(30, NSCCommon.RunSqlScalar(cs, "select count(*) from dbAccount"));
            Assert.Equal("سرپرست", NSCCommon.RunSqlScalar(cs, "select Username from DBUsers u join DBPerson p on p.id = u.PersonId"));
            DataRow company = NSCCommon.RunSqlQuery(cs, "select companyName, connectionString from dbCompany").Tables[0].Rows[0];
            Assert.Equal("شرکت آزمایشی", company[0]);
            // The company row stores the new database's connection string, equal to the one the
            // test builds.
            Assert.Equal(cs, company[1]);
            Assert.Equal(4, NSCCommon.RunSqlScalar(cs, "select count(*) from dbMessages"));
            Assert.True(NSCCommon.DBObjectExists(cs, "dbo.dvOnAccount"));
            Assert.True(NSCCommon.DBObjectExists(cs, "CalculateBoughtPrice"));
        }

        [Fact]
        public void L6_StoredProcedureRunsByNameWithItsParameters()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Procedures"));
            // @suffix defaults to '!', so passing only @from checks that an unset parameter takes
            // its default. id > 1 leaves just the second row.
            NSCCommon.RunSqlNonQuery(cs, "CREATE PROCEDURE [dbo].[ItemsAfter] @from int, @suffix nvarchar(10) = N'!' AS\nBEGIN\n SET NOCOUNT ON;\n SELECT name + @suffix AS name FROM dbItems WHERE id > @from ORDER BY id\nEND");
            DataSet ds = NSCCommon.RunStoreProcQuery(cs, "ItemsAfter", new[] { new SqlParameter("@from", 1) });
            Assert.Equal("second!", ds.Tables[0].Rows.Cast<DataRow>().Single()[0]);
            // A procedure that does not exist yields null rather than an exception.
            Assert.Null(NSCCommon.RunStoreProcQuery(cs, "NoSuchProcedure", null));
        }

        [Fact]
        public void L15_ScriptFileCreatesItsDatabaseOverAnIntegratedLogin()
        {
            string db = "Script" + DateTime.Now.Ticks;
            string script = Path.Combine(Path.GetTempPath(), "backend-tests-" + db + ".sql");
            // One GO stands alone on its line and one has spaces around it; both must split
            // batches. The last batch has no GO after it and must still run, adding ! to both
            // notes.
            File.WriteAllText(script, "CREATE TABLE dbNotes (id int IDENTITY(1,1) NOT NULL, note nvarchar(100) NOT NULL)\nGO\nINSERT INTO dbNotes (note) VALUES (N'one')\nINSERT INTO dbNotes (note) VALUES (N'two')\n  GO  \nUPDATE dbNotes SET note = note + N'!'\n");
            // 0 is the success result here, and the table and rows exist afterwards.
            Assert.Equal(0, new CreateDB(Server.Address, db).createIniTables(script));
            DataTable notes = NSCCommon.RunSqlQuery(Server.ConnectionString(db), "select note from dbNotes order by id").Tables[0];
            Assert.Equal(new[] { "one!", "two!" }, notes.Rows.Cast<DataRow>().Select(r => (string)r[0]));

            // A missing script is an error, after its two message boxes (opening and closing the file).
            for (int i = 0; i < 2; i++)
                UI.WhenShown<Form>(f => f.DialogResult = DialogResult.OK, f => f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None);
            Assert.NotEqual(0, new CreateDB(Server.Address, db).createIniTables(script + ".missing"));
        }

        [Fact]
        public void L2_PreviousYearsAreListedWithTheirNames()
        {
            string db = Server.NewCompany("Years");
            // Year databases are named as the company name plus _yyyy_MM_dd_HH_mm, and each holds
            // a dbCompany row with its year name.
            foreach (string year in new[] { "_2024_03_20_10_00", "_2025_03_21_10_00" })
            {
                NSCCommon.RunSqlNonQuery(Server.ConnectionString("master"), "CREATE DATABASE [" + db + year + "]");
                NSCCommon.RunSqlNonQuery(Server.ConnectionString(db + year), "CREATE TABLE dbCompany (id int IDENTITY(1,1), yearName nvarchar(50), yearComment nvarchar(200))");
                NSCCommon.RunSqlNonQuery(Server.ConnectionString(db + year), "INSERT INTO dbCompany (yearName, yearComment) VALUES (@name, N'closed')", -1, true,
                    new[] { new SqlParameter("@name", "سال " + year.Substring(1, 4)) });
            }
            // A database with the company prefix but no date suffix, which the list is expected to
            // leave out.
            NSCCommon.RunSqlNonQuery(Server.ConnectionString("master"), "CREATE DATABASE [" + db + "x]");
            clInstance company = new clInstance { Id = 1, Name = "Years", ConnStr = Server.ConnectionString(db) };
            // Years come newest first, LastYear is the most recent one, and its DBName is compared
            // in lower case.
            Assert.Equal(new[] { "سال 2025", "سال 2024" }, company.PrevYears().Select(y => y.yearName));
            Assert.Equal("closed", company.LastYear().yearComment);
            Assert.Contains((db + "_2025_03_21_10_00").ToLower(), company.LastYear().DBName);
        }
    }
}
