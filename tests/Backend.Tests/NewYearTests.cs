/*
 * Runs Backup.exe newyear in a child process against a company registered in a private copy of the
 * program folder. It then checks that a dated copy of the company database was attached and that
 * the accountant program was started with the expected arguments. Those arguments are read from
 * accountant-started.txt, which the test polls for after the process exits.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeDex;
using Xunit;

namespace Backend.Tests
{
    public class NewYearTests
    {
        [Fact]
        public void B6_NewYearAttachesACopyAndStartsTheAccountant()
        {
            NSCCommon.DontShowErrors = true;
            string db = Server.NewCompany("Year");
            // fNewYear lower-cases its own path to find accountant.exe, so it runs from a lower-case folder.
            string folder = Path.Combine(Path.GetTempPath(), "backend-tests-newyear-" + DateTime.Now.Ticks);
            Directory.CreateDirectory(folder);
            string bin = Path.GetDirectoryName(Application.ExecutablePath);
            // Only the program's assemblies and config files are copied. Instances.xml is written
            // fresh, so this run sees only instance 5.
            foreach (string f in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
            // The database entry stands last, with no ';' after it.
            File.WriteAllText(Path.Combine(folder, "Instances.xml"), "[{\"Id\":5,\"Name\":\"Year company\",\"ConnStr\":\"Data Source="
                + Server.Address + ";User ID=sa;Password=%%%%%;Initial Catalog=" + db + "\",\"IsDefault\":false}]");

            // instanceid=5 picks the company written above, and UserId=3 is expected to be passed
            // on to the accountant.
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Backup.exe") + "\" newyear instanceid=5 UserId=3") { UseShellExecute = false });
            Assert.True(p.WaitForExit(60000));

            string started = null;
            // Polls up to 100 times, 100 ms apart, about ten seconds in all. If the file never
            // appears, started stays null and the next comparison fails.
            for (int i = 0; i < 100 && started == null; i++, System.Threading.Thread.Sleep(100))
                if (File.Exists(Path.Combine(folder, "accountant-started.txt"))) started = File.ReadAllText(Path.Combine(folder, "accountant-started.txt")).Trim();
            DataTable years = NSCCommon.RunSqlQuery(Server.ConnectionString("master"),
                "select name from master.sys.databases where name like @name", new[] { new SqlParameter("@name", db + "_%") }).Tables[0];
            // Single asserts that exactly one database name matches the company name followed by
            // an underscore.
            string newDb = (string)years.Rows.Cast<DataRow>().Single()[0];
            Assert.Equal("instanceid=5 CloseYear=72 DBName=" + newDb + " UserId=3", started);
            // The prefix is the lower-cased company name, then _ and today's date as yyyy_MM_dd_:
            // 1 + 11 = 12 characters after db.Length.
            Assert.Equal(db.ToLower() + "_" + DateTime.Now.ToString("yyyy_MM_dd_"), newDb.Substring(0, db.Length + 12));
            DataTable rows = NSCCommon.RunSqlQuery(Server.ConnectionString(newDb), "select name from dbItems order by id").Tables[0];
            // The copy holds the same items as the source company.
            Assert.Equal(new[] { "first", "second" }, rows.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }
    }
}
