/*
 * Checks the SyreVan company list and accountant settings, both kept as files beside the
 * executable. The list test adds, renames and removes instances through the clInstances singleton.
 * It then parses Instances.xml as JSON to see that every change was written, and checks
 * database-name derivation and default selection. The settings test round-trips BackupDefaultPath
 * through Save and Load, then checks ConnectionString's password handling and reading PCode from a
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using SyreVan;
using Xunit;

namespace Backend.Tests
{
    public class SyreVanTests
    {
        static string BesideExecutable(string name)
        {
            return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), name);
        }

        [Fact]
        public void L1_CompanyListIsKeptInInstancesXml()
        {
            clInstances list = clInstances.Instance;
            int a = list.AddInstance("Alpha", "Data Source=127.0.0.1;Initial Catalog=AlphaDb;User ID=sa;Password=%%%%%;");
            int b = list.AddInstance("Beta", "Data Source=127.0.0.1;Database = BetaDb;User ID=sa;Password=%%%%%;");
            // Back-to-back adds are expected to get consecutive ids.
            Assert.Equal(a + 1, b);
            list.UpdateName(b, "Beta 2");
            list.RemoveInstance(a);

            List<clInstance> saved = new JavaScriptSerializer().Deserialize<List<clInstance>>(File.ReadAllText(BesideExecutable("Instances.xml")));
            Assert.DoesNotContain(saved, i => i.Id == a);
            clInstance beta = saved.Find(i => i.Id == b);
            Assert.Equal("Beta 2", beta.Name);
            // DBName is taken from either Database or Initial Catalog and lowercased: BetaDb gives
            // betadb, and GammaDb gives gammadb.
            Assert.Equal("betadb", beta.DBName);
            Assert.Equal("gammadb", new clInstance { ConnStr = "Data Source=127.0.0.1;Initial Catalog=GammaDb" }.DBName);
            Assert.Equal("data source=127.0.0.1;database = master;user id=sa;password=<db-password>;", beta.GetConnectionString("master", true));

            clInstance listed = list.Instances.Find(i => i.Id == b);
            list.Instances.ForEach(i => i.IsDefault = false);
            // With IsDefault cleared on every listed instance, nothing is chosen here.
            Assert.Null(list.CommandLineOrDefaultInstance);
            listed.IsDefault = true;
            // Same checks that the listed object itself is returned, not a copy.
            Assert.Same(listed, list.CommandLineOrDefaultInstance);
            list.RemoveInstance(b);
        }

        [Fact]
        public void L3_AccountantSettingsSaveLoadPasswordAndPCode()
        {
            string saved = AccountantSettings.BackupDefaultPath;
            try
            {
                AccountantSettings.BackupDefaultPath = "/tmp/backups";
                Assert.True(AccountantSettings.Save(""));
                Assert.True(File.Exists(BesideExecutable("AccountantSettings.xml")));
                // Cleared first, so the equality below proves the value came back from the file.
                AccountantSettings.BackupDefaultPath = "";
                Assert.True(AccountantSettings.Load(""));
                Assert.Equal("/tmp/backups", AccountantSettings.BackupDefaultPath);
            }
            finally
            {
                AccountantSettings.BackupDefaultPath = saved;
                AccountantSettings.Save("");
            }

            AccountantSettings.ConnectionString = "Data Source=.;Password=%%%%%;";
            Assert.Equal("Data Source=.;Password=<db-password>;", AccountantSettings.ConnectionString);
            AccountantSettings.ConnectionString = "Data Source=.;Password=x;";
            Assert.Equal("Data Source=.;Password=x;", AccountantSettings.ConnectionString);

            // This is a relative path, so theme/pcode lands under the current directory rather
            // than beside the executable.
            Directory.CreateDirectory("theme");
            File.WriteAllText(Path.Combine("theme", "pcode"), "42");
            Assert.Equal(42, AccountantSettings.PCode);
        }
    }
}
