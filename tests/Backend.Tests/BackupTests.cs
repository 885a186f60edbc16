/*
 * Drives the backup window and the Backup.exe program end to end against test company databases.
 * Each test registers a company in the shared instance list, opens fBackup, fills its fields by
 * name through Server.Field and clicks its buttons, while UI.AnswerMessages or UI.WhenShown
 * answers the message boxes and file dialogs it raises. Results are checked through row 1 of
 * dbItems, the files written under a temp folder, and the message texts recorded in order. The
 * instance list and AccountantSettings are shared static state, so each test sets the default
 * company and backup path it relies on before showing the window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeDex;
using NSCalendar;
using SyreVan;
using SyreVanBackup;
using Xunit;

namespace Backend.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// One temp folder that every test here writes backup files into. It is created in the
        /// constructor and not emptied, so file names must stay distinct between tests and runs.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "backend-tests-backups");

        public BackupTests()
        {
            NSCCommon.DontShowErrors = true;
            Directory.CreateDirectory(Folder);
        }

        /// <summary>A company of Instances.xml made the default, as Backup.exe picks it without instanceid=.</summary>
        static clInstance DefaultCompany(string db)
        {
            int id = clInstances.Instance.AddInstance("Company " + db, Server.ConnectionString(db));
            // Clears IsDefault on every other instance, which leaves the new one as the only
            // default. The Save below writes the list, so a separate Backup.exe process reads the
            // same choice.
            foreach (clInstance i in clInstances.Instance.Instances) i.IsDefault = i.Id == id;
            clInstances.Instance.Save();
            // The instance is looked up again by id in the list, so the caller gets the object the
            // list itself holds.
            return clInstances.Instance.Instances.Find(i => i.Id == id);
        }

        static fBackup Shown()
        {
            // Shows the window modelessly, then pumps the message queue once so its load-time code
            // has run before a test reads or fills its controls.
            fBackup f = new fBackup(false, false);
            f.Show();
            Application.DoEvents();
            return f;
        }

        static string ItemName(string db)
        {
            // Reads the name of item 1, the row the tests change and then expect a restore to put
            // back.
            return (string)NSCCommon.RunSqlScalar(Server.ConnectionString(db), "select name from dbItems where id = 1");
        }

        [Fact]
        public void B1_B2_BackUpThenRestoreACompanyInTheWindow()
        {
            string db = Server.NewCompany("Backup");
            DefaultCompany(db);
            // Starting from an empty remembered path shows that the backup itself stores the
            // backup file's folder as the new default.
            AccountantSettings.BackupDefaultPath = "";
            string bak = Path.Combine(Folder, db + ".Bak");
            // Every message box is answered Yes and its text recorded, so messages.Last() is the
            // latest one shown.
            var messages = UI.AnswerMessages(DialogResult.Yes);
            fBackup f = Shown();
            Assert.Equal("Company " + db, Server.Field<ComboBox>(f, "cInstance").Text);
            Server.Field<TextBox>(f, "cBackupPath").Text = bak;
            Server.Field<Button>(f, "cOK").PerformClick();
            Assert.True(File.Exists(bak));
            Assert.Equal("پشتیبانگیری با موفقیت انجام شد.!", messages.Last());
            Assert.Equal(Folder, AccountantSettings.BackupDefaultPath);

            // Changing the row after the backup gives the restore something to undo; it should
            // come back as first.
            NSCCommon.RunSqlNonQuery(Server.ConnectionString(db), "update dbItems set name = N'changed' where id = 1");
            Assert.Equal("changed", ItemName(db));
            Server.Field<RadioButton>(f, "cRestore").Checked = true;
            Server.Field<TextBox>(f, "cRestorePath").Text = bak;
            Server.Field<Button>(f, "cOK").PerformClick();
            Assert.Equal("first", ItemName(db));
            // The restore message is expected to carry the backup file's last write time in the
            // Persian calendar, so the expected text is built the same way from the file.
            string persianDate = new NSDate(File.GetLastWriteTime(bak)).ToString(NSDateTypes.Persian, true);
            Assert.Contains(messages, m => m.StartsWith("تاریخ فایل پشتیبان:  " + persianDate));
            Assert.Equal("داده ها با موفقیت بازیابی شد.", messages.Last());
            f.Close();
        }

        [Fact]
        public void B1_B2_EmptyPathMissingFileAndNoBackupAreRefused()
        {
            string db = Server.NewCompany("Refused");
            DefaultCompany(db);
            var messages = UI.AnswerMessages(DialogResult.Yes);
            fBackup f = Shown();
            // A path of only spaces counts as empty and is refused before any backup is tried.
            Server.Field<TextBox>(f, "cBackupPath").Text = "  ";
            Server.Field<Button>(f, "cOK").PerformClick();
            Assert.Equal("مسیر فایل پشتیبان را وارد کنید.", messages.Last());

            Server.Field<RadioButton>(f, "cRestore").Checked = true;
            Server.Field<TextBox>(f, "cRestorePath").Text = Path.Combine(Folder, "missing.Bak");
            Server.Field<Button>(f, "cOK").PerformClick();
            Assert.Equal("فایل پشتیبان پیدا نشد. فایل را انتخاب و مجددا تلاش نمایید.", messages.Last());

            // A file that exists but holds plain text passes the missing-file check and fails in
            // the restore itself. Setting the row to kept beforehand shows the database was left
            // unchanged.
            string notBackup = Path.Combine(Folder, "not-a-backup.Bak");
            File.WriteAllText(notBackup, "text");
            NSCCommon.RunSqlNonQuery(Server.ConnectionString(db), "update dbItems set name = N'kept' where id = 1");
            Server.Field<TextBox>(f, "cRestorePath").Text = notBackup;
            Server.Field<Button>(f, "cOK").PerformClick();
            Assert.Equal("خطا در بازیابی اطلاعات!", messages.Last());
            Assert.Equal("kept", ItemName(db));
            f.Close();
        }

        [Fact]
        public void B3_AutoSilentBacksUpTheInstanceIdCompanyWithNoWindow()
        {
            // Another company is made the default, so a correct backup can only be of the company
            // named by instanceid=, not of the one picked by default.
            string other = Server.NewCompany("Other");
            DefaultCompany(other);
            string db = Server.NewCompany("Silent");
            // Added without being made default; its id is what the command line passes.
            int id = clInstances.Instance.AddInstance("Silent company", Server.ConnectionString(db));
            string folder = Path.Combine(Folder, db);
            Directory.CreateDirectory(folder);
            AccountantSettings.BackupDefaultPath = folder;
            // Settings are saved so the separate process reads this folder as its backup
            // destination.
            AccountantSettings.Save("");

            string exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Backup.exe");
            // Runs Backup.exe under mono as a child process. WaitForExit caps the wait at 60
            // seconds, and the test fails if the process runs longer.
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" auto silent instanceid=" + id) { UseShellExecute = false });
            Assert.True(p.WaitForExit(60000));
            // Single() asserts that exactly one file matching Backup_*.Bak was written to the
            // company's own folder.
            string bak = Directory.GetFiles(folder, "Backup_*.Bak").Single();

            NSCCommon.RunSqlNonQuery(Server.ConnectionString(db), "update dbItems set name = N'changed' where id = 1");
            // Messages from this restore are answered but not checked; the restored row is the
            // check.
            UI.AnswerMessages(DialogResult.Yes);
            fBackup f = Shown();
            // Picks the silent company in the combo by its index in the instance list, so the
            // combo is expected to list the instances in the same order.
            Server.Field<ComboBox>(f, "cInstance").SelectedIndex = clInstances.Instance.Instances.FindIndex(i => i.Id == id);
            Server.Field<RadioButton>(f, "cRestore").Checked = true;
            Server.Field<TextBox>(f, "cRestorePath").Text = bak;
            Server.Field<Button>(f, "cOK").PerformClick();
            f.Close();
            Assert.Equal("first", ItemName(db));
        }

        /// <summary>Answers Mono's file dialog: the file name typed into its name box, then its button.</summary>
        static void ChooseInFileDialog(string shownName, string chosen, string button)
        {
            UI.WhenShown<Form>(d =>
            {
                // The name box is found as the combo whose text equals shownName. The chosen path
                // is typed into it, and then the button with the given label is clicked.
                Controls(d).OfType<ComboBox>().First(c => c.Text == shownName).Text = chosen;
                Controls(d).OfType<Button>().First(b => b.Text == button).PerformClick();
            }, d => d.GetType().Name == "DialogForm");
        }

        /// <summary>
        /// Yields every control below parent depth first, each control before its own children, so
        /// controls nested in panels are found too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in Controls(c)) yield return inner;
            }
        }

        [Fact]
        public void B5_BrowseButtonsPutTheChosenFileInTheirFields()
        {
            DefaultCompany(Server.NewCompany("Browse"));
            fBackup f = Shown();
            // The Ticks value keeps the chosen name unique, because the shared folder keeps files
            // from earlier runs.
            string chosen = Path.Combine(Folder, "chosen" + DateTime.Now.Ticks + ".Bak");
            Server.Field<TextBox>(f, "cBackupPath").Text = Path.Combine(Folder, "first.Bak");
            // The save dialog opens with only the file-name part of the current path, first.Bak,
            // in its name box; that text is how the handler finds the box.
            ChooseInFileDialog("first.Bak", chosen, "Save");
            Server.Field<Button>(f, "cBackupSelect").PerformClick();
            Assert.Equal(chosen, Server.Field<TextBox>(f, "cBackupPath").Text);

            // The file must exist for the open dialog to accept it. Message boxes from here on are
            // answered OK.
            File.WriteAllText(chosen, "");
            UI.AnswerMessages(DialogResult.OK);
            Server.Field<RadioButton>(f, "cRestore").Checked = true;
            // The open dialog starts with an empty name box, so an empty shownName is matched.
            ChooseInFileDialog("", chosen, "Open");
            Server.Field<Button>(f, "cRestoreSelect").PerformClick();
            Assert.Equal(chosen, Server.Field<TextBox>(f, "cRestorePath").Text);
            f.Close();
        }

        [Fact]
        public void B4_RememberedFolderIsStoredOnCloseAndFillsBothPaths()
        {
            DefaultCompany(Server.NewCompany("Remember"));
            string folder = Path.Combine(Folder, "remembered");
            fBackup f = Shown();
            // With cRemember checked, closing the window is expected to save the backup path's
            // folder, not the full file path, to the settings file.
            Server.Field<CheckBox>(f, "cRemember").Checked = true;
            Server.Field<TextBox>(f, "cBackupPath").Text = Path.Combine(folder, "x.Bak");
            f.Close();
            // Reads the raw settings file rather than the in-memory value, which proves the folder
            // was actually written.
            Assert.Contains(folder, File.ReadAllText(AccountantSettings.DefaultSavePath()));

            // Clearing the in-memory value first shows that the Load after it is what brings the
            // folder back.
            AccountantSettings.BackupDefaultPath = "";
            AccountantSettings.Load("");
            f = Shown();
            string executable = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // The reopened window fills the backup path as the folder, the executable's name and
            // an underscore, followed by a part not checked here. The restore path holds the
            // folder alone.
            Assert.StartsWith(Path.Combine(folder, executable + "_"), Server.Field<TextBox>(f, "cBackupPath").Text);
            Assert.Equal(folder, Server.Field<TextBox>(f, "cRestorePath").Text);

            // Restoring, the field holds the folder itself, which closing keeps as it is.
            Directory.CreateDirectory(folder);
            UI.AnswerMessages(DialogResult.OK);
            Server.Field<CheckBox>(f, "cRemember").Checked = true;
            Server.Field<RadioButton>(f, "cRestore").Checked = true;
            f.Close();
            AccountantSettings.Load("");
            // Closing in restore mode stores the folder exactly as the field holds it, so the
            // loaded value equals it unchanged.
            Assert.Equal(folder, AccountantSettings.BackupDefaultPath);
        }
    }
}
