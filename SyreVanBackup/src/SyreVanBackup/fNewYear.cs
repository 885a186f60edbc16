/*
 * Copies the current company database into a new, timestamped database and starts the accounting
 * program on it with a CloseYear argument. When the form is first shown, Process asks master for
 * the database's files and copies each one beside the original under the new name. It then
 * attaches the copies as a new database and launches accountant.exe. On a failed connection, copy
 * or attach, or on an exception, Cancel launches accountant.exe for the same instance without
 * those arguments. canClose keeps the window open until one of these paths finishes.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms;
using SyreVan;
using AlbeDex;
using System.Data;
using System.Diagnostics;
using NSCalendar;
using System.IO;
using System.Threading;

namespace SyreVanBackup
{
    public partial class fNewYear : Form
    {
        private clInstance instance;
        private string dbname ;
        private string newDbName;
        private bool canClose = false;
        public fNewYear()
        {
            NSCalendar.NSTranslator t = new NSTranslator();
            t.UseGlobalSettings = true;
            t.UseXMLFile("NSTranslateClasses.xml");
            t.Enabled= true;
            NSMessageBox.trans = t;
            NSCalendar.NSMessageBoxForm.SetTranslations("تایید", "انصراف", "بلی", "خیر", "خروج", "نادیده بگیر", "تلاش مجدد");
            InitializeComponent();
            instance = clInstances.Instance.CommandLineOrDefaultInstance;
        }
        public void Process()
        {
            try
            {
                Application.DoEvents();
                // Same parsing as clInstance.DBName: lower case, no spaces, and a trailing ';' so
                // the last key is terminated.
                string basestring = instance.ConnStr.Replace(" ","").ToLower() + ";";
                if (basestring.Contains("database="))
                {
                    dbname = basestring.Substring(
                        basestring.IndexOf("database=") + 9,
                        basestring.IndexOf(';', basestring.IndexOf("database=")) - basestring.IndexOf("database=") - 9);
                }
                else if(basestring.Contains("initialcatalog="))
                {
                    dbname = basestring.Substring(
                        basestring.IndexOf("initialcatalog=") + 15,
                        basestring.IndexOf(';', basestring.IndexOf("initialcatalog=")) - basestring.IndexOf("initialcatalog=") - 15);
                }

                // For dbname "acc" this gives acc_yyyy_MM_dd_HH_mm with the current time, which
                // also fits the acc[_]% pattern that PrevYears searches for.
                newDbName = dbname + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm");

                // Points the connection at master by replacing the database name in the
                // lower-cased string, and fills in the password placeholder.
                string connectionStringMaster = instance.ConnStr.ToLower().Replace(dbname.ToLower(), "master").Replace("%%%%%", AccountantSettings.DBPassword);
                Application.DoEvents();
                string res;
                if (!AlbeDex.NSCCommon.CanOpenSQLConnection(connectionStringMaster, 1, out res))
                {
                    NSMessageBox.Show(res);
                    Cancel();
                    return;
                }
                Application.DoEvents();
                // Returns every physical file registered for the database in master_files, both
                // data and log.
                DataTable t = NSCCommon.RunSqlQuery(connectionStringMaster,
@"SELECT mf.physical_name
FROM master.sys.databases sd
inner join master.sys.master_files mf
on sd.database_id = mf.database_id
WHERE sd.name = '" + dbname.Replace("'", "''") + @"' ")
.Tables[0];

                List<string> resPath = new List<string>();
                int counter = 0;
                bool done = false;
                // After a failed pass the loop waits 500 ms, drops the collected paths and starts
                // again from the first file. After every 20th failure a Retry/Cancel box asks the
                // user. Cancel ends the loop with done still false.
                do
                {
                    try
                    {
                        foreach (var item in t.Rows)
                        {
                            DataRow row = item as DataRow;
                            if (row == null)
                            {
                                return;
                            }

                            string filePath = row[0].ToString();

                            // Each copy keeps its folder and extension but takes the new name, so
                            // D:\Data\acc.mdf becomes D:\Data\acc_yyyy_MM_dd_HH_mm.mdf. An
                            // existing file is overwritten.
                            string newPath = Path.Combine(Path.GetDirectoryName(filePath), newDbName + Path.GetExtension(filePath));

                            resPath.Add(newPath);

                            File.Copy(row[0].ToString(), newPath, true);
                            Application.DoEvents();
                        }
                        done = true;
                    }
                    catch (Exception ex)
                    {
                        Thread.Sleep(500);
                        resPath.Clear();
                        counter++;
                    }
                } while (!done && (counter % 20 != 0 || NSMessageBox.Show("نسخه دیگری از حسابداری باز می باشد. لطفا آنرا ببندید.", "خطا", MessageBoxButtons.RetryCancel) == DialogResult.Retry));
                if (!done)
                {
                    Cancel();
                    return;
                }

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // The user who copied the files and attaches them gets the rights, beside those the folder has.
                    string identity = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    Application.DoEvents();
                    FileSystemAccessRule accessRule = new FileSystemAccessRule(identity, FileSystemRights.FullControl, AccessControlType.Allow);
                    DirectorySecurity ds = Directory.GetAccessControl(Path.GetDirectoryName(resPath[0]));
                    ds.AddAccessRule(accessRule);
                    Directory.SetAccessControl(Path.GetDirectoryName(resPath[0]), ds);
                    Application.DoEvents();
                    FileSystemAccessRule ifAccessRule = new FileSystemAccessRule(identity, FileSystemRights.FullControl,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                        PropagationFlags.InheritOnly, AccessControlType.Allow);

                    DirectorySecurity ifds = Directory.GetAccessControl(Path.GetDirectoryName(resPath[0]));
                    ifds.AddAccessRule(ifAccessRule);
                    Directory.SetAccessControl(Path.GetDirectoryName(resPath[0]), ifds);
                }
                Application.DoEvents();

                // Builds "CREATE DATABASE [name] ON (FILENAME = N'...'), ... FOR ATTACH" with one
                // entry per copied file. Quotes in paths and ']' in the name are doubled.
                string query = "CREATE DATABASE [{0}] ON ";
                foreach (string item in resPath) 
                {
                    query += " ( FILENAME = N'"+ item.Replace("'", "''") +"' ),";
                }
                query = query.TrimEnd(',');
                query += " FOR ATTACH " ;
                string[] connectionParts = connectionStringMaster.Replace("  ", " ").Split('=',';');
                // The server name is the token after the first "data source" or "server" key. The
                // attach runs over a trusted Windows connection to master, not the stored
                // credentials.
                string serverName = connectionParts[Array.FindIndex(connectionParts, c => c.ToLower().Trim() == "data source" || c.ToLower().Trim() == "server") + 1];

                if (NSCCommon.RunSqlNonQuery("Data Source="+ serverName + "; Initial Catalog=master;Trusted_Connection=True;", string.Format(query, newDbName.Replace("]", "]]"))) == -10)
                {
                    Cancel();
                    return;
                }

                Application.DoEvents();
                string[] args = Environment.GetCommandLineArgs();
                // The match is case-sensitive. When the argument is absent, Find returns null,
                // which adds nothing to the argument string below.
                string userIdArgument = Array.Find(args,a=>a.StartsWith("UserId="));
                string res2;

                // accountant.exe is found by replacing backup.exe in the lower-cased own path.
                // CloseYear is Id * 13 + 7, so instance 3 gets 46.
                NSCCommon.RunCMD(Application.ExecutablePath.ToLower().Replace("backup.exe", "accountant.exe"),
                    "instanceid=" + instance.Id + " CloseYear=" + (instance.Id * 13 + 7) + " DBName=" + newDbName + " "+ userIdArgument,
                    true, "", ProcessWindowStyle.Normal, out res2);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Cancel();
                return;
            }
            canClose = true;
            Close();
        }

        private void Cancel()
        {
            string res;

            NSCCommon.RunCMD(Application.ExecutablePath.ToLower().Replace("backup.exe", "accountant.exe"),
                "instanceid=" + instance.Id, true, "", ProcessWindowStyle.Normal, out res);
            canClose = true;
            Close();
        }

        private void fNewYear_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Title-bar and Alt+F4 closes are refused until Process or Cancel sets canClose.
            if (!canClose)
            {
                e.Cancel= true;
            }
        }

        private void fNewYear_Shown(object sender, EventArgs e)
        {
            // The whole job runs on the UI thread after the form appears, and the
            // Application.DoEvents calls let the window repaint between steps.
            Process();
        }
    }
}
