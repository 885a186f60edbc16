/*
 * A Windows Forms dialog that backs up or restores a SQL Server database chosen from the
 * configured instances by running BACKUP or RESTORE T-SQL through NSCCommon.RunSqlNonQuery. The
 * constructor loads translations and fills the instance list, and fillForm seeds both path boxes
 * from AccountantSettings.BackupDefaultPath. cOK_Click takes the database name from the chosen
 * instance's connection string and builds and runs the command. When Auto is set the dialog starts
 * the operation itself, and Silent suppresses the backup success message. SetDefaultPath writes
 * the remembered folder back to the settings file.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using SyreVan;
using NSCalendar;
using System.Resources;
using AlbeDex;
namespace SyreVanBackup
{
    public partial class fBackup : Form
    {
        private void SetDefaultPath()
        {
            // Stores the folder of whichever path field is active (the field itself when it holds a
            // folder, or is empty) and writes the settings file.
            string path = cBackup.Checked ? cBackupPath.Text.Trim() : cRestorePath.Text.Trim();
            // For example, "D:\Bak\x.Bak" is not an existing folder, so "D:\Bak" is stored.
            SyreVan.AccountantSettings.BackupDefaultPath = path == "" || Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            AccountantSettings.Save(AccountantSettings.DefaultSavePath());
        }
        private int result = 0;
        public int Result
        {
            get
            { return result; }
        }

        /// <summary>
        /// Silent is forced to false in the constructor unless Auto is set, so it only has an
        /// effect together with Auto.
        /// </summary>
        private bool Auto = false;
        private bool Silent = false;
        public fBackup(bool auto, bool silent)
        {
            // The translator is set up before construct() so that any message box shown during
            // construction is translated.
            NSTranslator t = new NSTranslator() { UseGlobalSettings = true};
            t.UseXMLFile("NSTranslateClasses.xml");
            t.Enabled = true;
            NSMessageBox.trans = t;
            NSMessageBoxForm.SetTranslations("تایید", "انصراف", "بلی", "خیر", "خروج", "نادیده بگیر", "تلاش مجدد");
            Auto = auto;
            Silent = silent;
            construct();

            // building combobox items
            var currInstance = SyreVan.clInstances.Instance.CommandLineOrDefaultInstance;
            var index = 0;
            // Items are added in the same order as Instances, so cInstance.SelectedIndex can index
            // Instances directly in cOK_Click.
            foreach (var inst in SyreVan.clInstances.Instance.Instances)
            {
                if (inst == currInstance)
                    index = this.cInstance.Items.Count;
                this.cInstance.Items.Add(inst.Name);
            }
            // If no instance matches the current one, the first item is selected; with no
            // instances at all, setting index 0 on an empty ComboBox throws.
            this.cInstance.SelectedIndex = index;

            if (!Auto)
            {
                Silent = false;
            }
            // This runs before the form is shown and before Load, so fillForm must be called here
            // to supply the paths.
            if (Auto & Silent)
            {
                fillForm();
                cOK_Click(null, null);
            }
        }

        private void construct()
        {
            InitializeComponent();
            // File paths are edited left-to-right inside an otherwise right-to-left form.
            cBackupPath.RightToLeft = RightToLeft.No;
            cRestorePath.RightToLeft = RightToLeft.No;
        }

        private void fBackup_Load(object sender, EventArgs e)
        {
            fillForm();
            // In auto mode the operation starts as soon as the form loads, without a click.
            if (Auto)
            {
                cOK_Click(sender, null);
            }
        }

        private void fBackup_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (cRemember.Checked)
            {
                SetDefaultPath();
            }
        }

        private void fillForm()
        {
            // The _yy-MM-dd_HH-mm stamp gives each minute its own name; a second backup in the
            // same minute reuses the name, and INIT overwrites that file.
            string FileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + DateTime.Now.ToString("_yy-MM-dd_HH-mm") + ".Bak";
            cBackupPath.Text = System.IO.Path.Combine(SyreVan.AccountantSettings.BackupDefaultPath, FileName);

            // The restore box gets only the folder, so the File.Exists check in cOK_Click fails
            // until a file is chosen.
            cRestorePath.Text = SyreVan.AccountantSettings.BackupDefaultPath;
        }


        private void fBackup_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter moves focus to the next control, but on a button it is left alone so the
            // button still clicks.
            if (e.KeyChar == '\r' && !(this.ActiveControl is Button))
            {
                SelectNextControl(ActiveControl, true, true, true, true);
                e.Handled = true;
            }
        }

        private void cOK_Click(object sender, EventArgs e)
        {
            string sql = "";
            bool res = true;
            string dbName = "accountant";
            // for xml base config
            SyreVan.AccountantSettings.ConnectionString = SyreVan.clInstances.Instance.Instances[this.cInstance.SelectedIndex].ConnStr;
            SyreVan.AccountantSettings.RefreshConnectionString();

            // Parsing uses a lowercased, space-stripped copy, so "Initial Catalog=Acc;" becomes
            // "initialcatalog=acc;" and the extracted name is "acc"; if no key is found,
            // "accountant" is used.
            string cc = SyreVan.AccountantSettings.ConnectionString.ToLower();
            cc = cc.Replace(" ", "");
            if (cc.Contains("database="))
            {
                int start = cc.IndexOf("database=") + 9;
                int end = cc.IndexOf(';', start);
                // With no trailing ';', the name runs to the end of the string.
                dbName = end < 0 ? cc.Substring(start) : cc.Substring(start, end - start);
            }
            else if (cc.Contains("initialcatalog="))
            {
                int start = cc.IndexOf("initialcatalog=") + 15;
                int end = cc.IndexOf(';', start);
                dbName = end < 0 ? cc.Substring(start) : cc.Substring(start, end - start);
            }

            if (cBackup.Checked)
            {
                cBackupPath.Text = cBackupPath.Text.Trim();
                if (cBackupPath.Text == "")
                {
                    NSMessageBox.Show("مسیر فایل پشتیبان را وارد کنید.", "خطا");
                    cBackupPath.Select();
                    return;
                }
                // The relative path is resolved on this machine, but SQL Server writes the file
                // itself.
                cBackupPath.Text = System.IO.Path.GetFullPath(cBackupPath.Text);
                sql = @"BACKUP DATABASE [AM] TO  DISK = N'[backuppathhere]' WITH NOFORMAT, INIT,  NAME = N'AM-Full Database Backup', SKIP, NOREWIND, NOUNLOAD,  STATS = 10";
                // Quotes are doubled for the N'...' literal and ']' is doubled inside the
                // bracketed identifier.
                sql = sql.Replace("[backuppathhere]", cBackupPath.Text.Replace("'", "''"));
                sql = sql.Replace("[AM]", "[" + dbName.Replace("]", "]]") + "]");
                // A return of -10 from RunSqlNonQuery is treated as failure.
                if (AlbeDex.NSCCommon.RunSqlNonQuery(SyreVan.AccountantSettings.ConnectionString, sql) == -10)
                    res = false;
                // This local check succeeds only if the path the server wrote to is also visible
                // from this machine.
                if (!File.Exists(cBackupPath.Text))
                    res = false;
                if (res)
                {
                    if (!Silent)
                        NSMessageBox.Show("پشتیبانگیری با موفقیت انجام شد.!", "پیغام");
                    // The folder is remembered automatically only when none has been stored yet.
                    if (SyreVan.AccountantSettings.BackupDefaultPath == "")
                        SetDefaultPath();
                    // Setting DialogResult closes the dialog when it is shown modally.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    NSMessageBox.Show("خطا در پشتیبان گیری! از برنامه حسابداری خارج شوید و مجددا سعی کنید.", "خطا");
                }
            }
            else
            {

                cRestorePath.Text = cRestorePath.Text.Trim();
                if (cRestorePath.Text == "")
                {
                    NSMessageBox.Show("مسیر فایل پشتیبان را وارد کنید.", "خطا");
                    cRestorePath.Select();
                    return;
                }
                if (!File.Exists(cRestorePath.Text))
                {
                    NSMessageBox.Show("فایل پشتیبان پیدا نشد. فایل را انتخاب و مجددا تلاش نمایید.", "خطا");
                    cRestorePath.Select();
                    return;
                }

                // Both confirmations default to No (Button2), so pressing Enter cancels the
                // restore.
                if (NSMessageBox.Show("بازیابی اطلاعات باعث می شود که کلیه اطلاعات فعلی شما از بین برود و با اطلاعات موجود در فایل پشتیبان جایگزین شود." +
                      "\r\nآیا می خواهید ادامه دهید؟", "هشدار", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }

                // The backup file's last write time is shown in the configured calendar so the
                // user can confirm it is the intended file.
                NSCalendar.NSDate d = new NSDate(File.GetLastWriteTime(cRestorePath.Text));
                if (NSMessageBox.Show("تاریخ فایل پشتیبان:  " + d.ToString(NSCalendar.NSTranslatorSettings.PrimaryDateType, true) + " " + File.GetLastWriteTime(cRestorePath.Text).ToString("HH:mm:ss") + "می باشد." +
                      "\r\nآیا می خواهید ادامه دهید؟", "هشدار", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
                // USE [master] moves the connection off the target database, and REPLACE
                // overwrites the existing database.
                sql = @"USE [master]; RESTORE DATABASE [AM] FROM  DISK = N'[backuppathhere]' WITH  FILE = 1,  NOUNLOAD,  REPLACE,  STATS = 10";
                sql = sql.Replace("[backuppathhere]", cRestorePath.Text.Replace("'", "''"));
                sql = sql.Replace("[AM]", "[" + dbName.Replace("]", "]]") + "]");
                if (AlbeDex.NSCCommon.RunSqlNonQuery(SyreVan.AccountantSettings.ConnectionString, sql) == -10)
                    res = false;
                if (res)
                {
                    NSMessageBox.Show("داده ها با موفقیت بازیابی شد.", "پیغام");
                    if (SyreVan.AccountantSettings.BackupDefaultPath == "")
                        SetDefaultPath();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    NSMessageBox.Show("خطا در بازیابی اطلاعات!", "خطا");
                }
            }
        }

        private void cClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nsTranslator1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Both radio buttons share this handler and both fire on a switch. The warning is shown
        /// only for cRestore's own event while it is checked, so it appears once.
        /// </summary>
        private void cRestore_CheckedChanged(object sender, EventArgs e)
        {
            cBackupPath.Enabled = cBackup.Checked;
            cBackupSelect.Enabled = cBackup.Checked;
            cRestorePath.Enabled = cRestore.Checked;
            cRestoreSelect.Enabled = cRestore.Checked;
            if (cRestore.Checked && sender == cRestore)
            {
                NSMessageBox.Show("برای بازیابی اطلاعات باید از همه نسخه های حسابداری خارج شوید!\r\nحتی نسخه هایی که در شبکه در حال اجرا می باشند.", "پیغام");
            }
        }

        private void cBackupSelect_Click(object sender, EventArgs e)
        {
            string Path = cBackupPath.Text.Trim();
            if (Path == "")
            {
                string FileName = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath) + DateTime.Now.ToString("_yy-MM-dd_HH-mm") + ".Bak";
                // An empty box is filled with the same timestamped default name as fillForm before
                // the dialog opens.
                cBackupPath.Text = Path = System.IO.Path.Combine(SyreVan.AccountantSettings.BackupDefaultPath, FileName);
            }
            saveFileDialog1.FileName = System.IO.Path.GetFileName(Path);
            // An existing folder is used as is; otherwise the folder part of the file path is
            // used.
            saveFileDialog1.InitialDirectory = Directory.Exists(Path) ? Path : System.IO.Path.GetDirectoryName(Path);
            DialogResult result = saveFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                cBackupPath.Text = saveFileDialog1.FileName;
            }

        }

        private void cRestoreSelect_Click(object sender, EventArgs e)
        {
            // Empty gives no initial folder, an existing folder is used directly, and a file path
            // gives its containing folder.
            openFileDialog1.InitialDirectory = cRestorePath.Text == "" ? "" : (Directory.Exists(cRestorePath.Text) ? cRestorePath.Text : System.IO.Path.GetDirectoryName(cRestorePath.Text));
            openFileDialog1.FileName = "";
            DialogResult result = openFileDialog1.ShowDialog();
            if (result == DialogResult.OK)
            {
                cRestorePath.Text = openFileDialog1.FileName;
            }

        }
    }
}
