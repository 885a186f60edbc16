/*
 * xUnit tests for the shared WinForms helpers: the input box, per-user form placement, one-way
 * password text, settings files, an auto-completing combo box and translated message boxes.
 * Dialogs are answered by handlers registered through UI.WhenShown or UI.AnswerMessages before the
 * call that shows them. Some tests change static state (SampleSettings fields, NSMessageBox.trans,
 * message box captions), which stays changed for later tests unless it is reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeDex;
using NSCalendar;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Static fields that NSSettings saves and loads through the class type in L12; that test
    /// overwrites them, so these starting values hold only until it runs.
    /// </summary>
    public class SampleSettings
    {
        public static int Count = 1;
        public static string Name = "first";
        public static string Nothing = null;
        public static bool Flag = false;
        public static DayOfWeek Day = DayOfWeek.Monday;
        public static DateTime When = new DateTime(2020, 1, 2);
    }

    /// <summary>
    /// Instance settings for the Save and Load overloads that take an object.
    /// </summary>
    public class SampleObjectSettings
    {
        public int Width = 10;
        public string Title = "t";
    }

    public class AlbeDexTests
    {
        /// <summary>
        /// Paths sit in the system temp folder under a fixed prefix, so each run reuses and
        /// overwrites the same files.
        /// </summary>
        static string Temp(string name)
        {
            return Path.Combine(Path.GetTempPath(), "backend-tests-" + name);
        }

        [Fact]
        public void L9_InputBoxReturnsTypedTextOnOkAndEmptyOnCancel()
        {
            // The handler types into the box and presses OK, so the typed text comes back instead
            // of the default.
            UI.WhenShown<fInputBox>(f => { f.textBox1.Text = "typed"; f.AcceptButton.PerformClick(); });
            Assert.Equal("typed", NSCCommon.InputBox("Name?", "Ask", "default"));
            // On Cancel the result is the empty string, not the default that was passed in.
            UI.WhenShown<fInputBox>(f => { Assert.Equal("Name?", f.label1.Text); f.CancelButton.PerformClick(); });
            Assert.Equal("", NSCCommon.InputBox("Name?", "Ask", "default"));
        }

        [Fact]
        public void L10_FormPlacementIsSavedAndLoadedPerUser()
        {
            Form saved = new Form();
            saved.Name = "fPlacement";
            saved.StartPosition = FormStartPosition.Manual;
            saved.SetBounds(30, 40, 300, 200);
            // Bounds are stored for user 7 under the form's Name, which LoadFormProperties uses to
            // find them again.
            NSCCommon.SaveFormProperties(saved, 7);

            Form loaded = new Form();
            loaded.Name = "fPlacement";
            NSCCommon.LoadFormProperties(loaded, 7);
            Assert.Equal(new System.Drawing.Rectangle(30, 40, 300, 200), loaded.Bounds);

            Form otherUser = new Form();
            otherUser.Name = "fPlacement";
            // User 8 has nothing saved, so StartPosition keeps the WinForms default instead of
            // becoming Manual.
            NSCCommon.LoadFormProperties(otherUser, 8);
            Assert.Equal(FormStartPosition.WindowsDefaultLocation, otherUser.StartPosition);
        }

        [Fact]
        public void L11_OneWayPasswordTextIsRepeatablePrintableAndQuoteFree()
        {
            string a = NSCCommon.encryptUnreversableToText("secret'\"pass");
            Assert.Equal(a, NSCCommon.encryptUnreversableToText("secret'\"pass"));
            // Changing only the case of the last letter must change the output.
            Assert.NotEqual(a, NSCCommon.encryptUnreversableToText("secret'\"pasS"));
            Assert.DoesNotContain("secret", a);
            // Every character must be printable ASCII with no single or double quote.
            Assert.All(a, c => Assert.True(c >= 32 && c < 128 && c != '\'' && c != '"'));
        }

        [Fact]
        public void L12_SettingsClassAndObjectAndArrayRoundTrip()
        {
            string file = Temp("settings.xml");
            // With the file deleted, Load returns false yet leaves a file behind.
            File.Delete(file);
            Assert.False(NSSettings.Load(file, typeof(SampleSettings)));
            Assert.True(File.Exists(file));

            SampleSettings.Count = 5; SampleSettings.Name = "second"; SampleSettings.Flag = true;
            SampleSettings.Day = DayOfWeek.Friday; SampleSettings.When = new DateTime(2024, 3, 4, 5, 6, 7);
            Assert.True(NSSettings.Save(file, typeof(SampleSettings)));
            // Nothing goes from null to "x", so the reload checks that a null value is written and
            // restored as null.
            SampleSettings.Count = 0; SampleSettings.Name = ""; SampleSettings.Nothing = "x"; SampleSettings.Flag = false;
            SampleSettings.Day = DayOfWeek.Sunday; SampleSettings.When = DateTime.MinValue;
            Assert.True(NSSettings.Load(file, typeof(SampleSettings)));
            Assert.Equal(5, SampleSettings.Count);
            Assert.Equal("second", SampleSettings.Name);
            Assert.Null(SampleSettings.Nothing);
            Assert.True(SampleSettings.Flag);
            Assert.Equal(DayOfWeek.Friday, SampleSettings.Day);
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), SampleSettings.When);

            SampleObjectSettings o = new SampleObjectSettings { Width = 33, Title = "w" };
            string userFile = NSSettings.UserSpecificFileName(7, "fSales", "grid", "xml");
            Assert.True(NSSettings.Save(userFile, typeof(SampleObjectSettings), o));
            SampleObjectSettings read = new SampleObjectSettings();
            Assert.True(NSSettings.Load(userFile, typeof(SampleObjectSettings), read));
            Assert.Equal(33, read.Width);
            Assert.Equal("w", read.Title);

            object[] array;
            // The array overload writes to the same file; the value with a space must come back
            // unchanged.
            Assert.True(NSSettings.Save(file, new string[] { "a", "b c" }));
            Assert.True(NSSettings.Load(file, out array));
            Assert.Equal(new object[] { "a", "b c" }, array);
            Assert.False(NSSettings.Load(Temp("missing.xml"), out array));
        }

        [Fact]
        public void L16_ComboBoxCompletesTypedTextToAnItem()
        {
            NSComboBox c = new NSComboBox();
            c.Items.AddRange(new object[] { "Apple", "Banana", "Cherry", "Ban" });
            // Both Banana and Ban start with Ba; the completion is Banana, the earlier item at
            // index 1.
            c.Text = "Ba";
            Assert.Equal("Banana", c.Text);
            Assert.Equal(1, c.NSSelectedIndex);
            // Text that matches no item leaves Banana in place.
            c.Text = "Bx";
            Assert.Equal("Banana", c.Text);
            // Choosing by index gives that exact item, even though Ban is also a prefix of Banana.
            c.SelectedIndex = 3;
            Assert.Equal("Ban", c.Text);
            Assert.Equal(3, c.NSSelectedIndex);
        }

        [Fact]
        public void NSMessageBoxTranslatesThroughAnXmlFileWhileEnabled()
        {
            string file = Temp("translate.xml");
            File.WriteAllText(file, "<translations><translate from=\"Hello\" to=\"سلام\" /></translations>");
            NSTranslator t = new NSTranslator();
            t.UseXMLFile(file);
            NSMessageBox.trans = t;
            try
            {
                // texts collects the text of each message box, answered with OK, in the order they
                // are shown.
                var texts = UI.AnswerMessages(DialogResult.OK);
                // The translator is not yet enabled, so this box shows Hello unchanged; after
                // Enabled is set, the XML entry replaces it.
                NSMessageBox.Show("Hello", "Title");
                t.Enabled = true;
                NSMessageBox.Show("Hello", "Title");
                Assert.Equal(new[] { "Hello", "سلام" }, texts);
            }
            finally
            {
                // trans is static, so it is reset here to keep later tests from getting translated
                // boxes.
                NSMessageBox.trans = null;
            }
        }

        [Fact]
        public void NSMessageBoxYesNoDefaultsToTheGivenButtonWithTranslatedCaptions()
        {
            // SetTranslations is static, so these captions stay in effect for later message boxes.
            NSMessageBoxForm.SetTranslations("تایید", "انصراف", "بلی", "خیر", "خروج", "نادیده بگیر", "تلاش مجدد");
            string[] captions = null;
            UI.WhenShown<NSMessageBoxForm>(f =>
            {
                // Only the buttons on the form are collected, so YesNo gives exactly two captions.
                captions = f.Controls.OfType<Button>().Select(b => b.Text).ToArray();
                ((Button)f.AcceptButton).PerformClick();
            });
            // With Button2 as the default, the AcceptButton clicked in the handler is No, so No is
            // returned.
            Assert.Equal(DialogResult.No, NSMessageBox.Show("?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2));
            Assert.Equal(new[] { "بلی", "خیر" }, captions);
        }
    }
}
