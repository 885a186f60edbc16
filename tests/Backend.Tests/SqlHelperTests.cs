/*
 * Runs the NSCCommon SQL helpers against a fresh database per test, covering affected-row counts,
 * parameters, scalars, object lookup, and statements on a caller-owned connection and transaction.
 * The failure test first counts what suppressed errors leave in NSCCommon.Errors. It then switches
 * to web-app mode, where the same failures throw, and checks that a one-connection pool still
 * works afterwards. All these flags are static, so the finally block restores them.
 */
using System.Data;
using System.Data.SqlClient;
using AlbeDex;
using Xunit;

namespace Backend.Tests
{
    public class SqlHelperTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the shared flag before every
        /// test, and the failure test relies on it when counting Errors.
        /// </summary>
        public SqlHelperTests()
        {
            NSCCommon.DontShowErrors = true;
        }

        [Fact]
        public void L6_ScalarNonQueryQueryWithParametersAndTransactions()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Helpers"));
            // Both seeded rows match, so the count is 2; the parameterized update below hits only
            // id 2, turning it into third.
            Assert.Equal(2, NSCCommon.RunSqlNonQuery(cs, "update dbItems set name = name + N'!'"));
            Assert.Equal(1, NSCCommon.RunSqlNonQuery(cs, "update dbItems set name = @n where id = @id", -1, true,
                new[] { new SqlParameter("@n", "third"), new SqlParameter("@id", 2) }));
            // Only third matches th%, so one row with id 2 comes back.
            DataSet ds = NSCCommon.RunSqlQuery(cs, "select id, name from dbItems where name like @p order by id", new[] { new SqlParameter("@p", "th%") });
            Assert.Equal(1, ds.Tables[0].Rows.Count);
            Assert.Equal(2, ds.Tables[0].Rows[0]["id"]);
            Assert.Equal(2, NSCCommon.RunSqlScalar(cs, "select count(*) from dbItems"));
            Assert.True(NSCCommon.DBObjectExists(cs, "dbo.dbItems"));
            Assert.False(NSCCommon.DBObjectExists(cs, "dbNothing"));

            SqlConnection conn = NSCCommon.OpenSQLConnection(cs);
            SqlTransaction tr = conn.BeginTransaction();
            // The delete runs inside tr, so the count on the same connection and transaction sees
            // 0; after Rollback, a fresh connection sees both rows again.
            NSCCommon.RunSqlNonQuery(cs, "delete from dbItems", conn, tr);
            Assert.Equal(0, NSCCommon.RunSqlScalar(cs, "select count(*) from dbItems", conn, tr));
            tr.Rollback();
            NSCCommon.CloseSQLConnection(ref conn);
            Assert.Equal(2, NSCCommon.RunSqlScalar(cs, "select count(*) from dbItems"));
        }

        [Fact]
        public void L6_FailuresAreReportedAndMissingDatabaseRefused()
        {
            string cs = Server.ConnectionString(Server.NewCompany("Failures"));
            NSCCommon.Errors.Clear();
            Assert.Equal(-10, NSCCommon.RunSqlNonQuery(cs, "insert into dbNothing values (1)"));
            Assert.Null(NSCCommon.RunSqlScalar(cs, "select x from dbNothing"));
            Assert.Null(NSCCommon.RunSqlQuery(cs, "select x from dbNothing"));
            Assert.Equal(3, NSCCommon.Errors.Count);
            Assert.Contains("dbNothing", NSCCommon.Errors[0]);
            Assert.DoesNotContain("%%%%%", NSCCommon.Errors[0]);

            string error;
            Assert.True(NSCCommon.CanOpenSQLConnection(cs, 1, out error));
            Assert.False(NSCCommon.CanOpenSQLConnection(Server.ConnectionString("NoSuchCompany"), 1, out error));
            Assert.Contains("NoSuchCompany", error);
            Assert.Equal("Data Source=x;Password=*****;User ID=sa", NSCCommon.HidePassword("Data Source=x;Password=%%%%%;User ID=sa"));

            // In a web app ShowError throws; the failed statement's connection is still given back to a pool of one.
            string pooled = cs + "Max Pool Size=1;Connect Timeout=2;";
            NSCCommon.DontShowErrors = false;
            NSCCommon.IsWebApp = true;
            NSCCommon.OpenConnectionDefaultRetryTimes = 0;
            try
            {
                Assert.Throws<System.Exception>(() => NSCCommon.RunSqlScalar(pooled, "select x from dbNothing"));
                Assert.Throws<System.Exception>(() => NSCCommon.RunSqlNonQuery(pooled, "delete from dbNothing"));
                Assert.Throws<System.Exception>(() => NSCCommon.RunSqlQuery(pooled, "select x from dbNothing"));
                // With Max Pool Size=1 and a 2 second timeout, this open would fail if any of the
                // three throwing calls had kept its connection.
                Assert.Equal(2, NSCCommon.RunSqlScalar(pooled, "select count(*) from dbItems"));
            }
            finally
            {
                NSCCommon.IsWebApp = false;
                NSCCommon.DontShowErrors = true;
                NSCCommon.OpenConnectionDefaultRetryTimes = -1;
            }
        }
    }
}
