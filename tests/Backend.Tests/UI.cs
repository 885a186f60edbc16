using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Answers the program's modal windows: once a form of type T is shown, act gets it (and closes it).
    /// </summary>
    static class UI
    {
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible)
                    {
                        timer.Stop();
                        timer.Dispose();
                        act((T)f);
                        return;
                    }
            };
            timer.Start();
        }

        /// <summary>Collects every NSMessageBox text shown while it is set, answering each with answer.</summary>
        public static System.Collections.Generic.List<string> AnswerMessages(DialogResult answer)
        {
            var texts = new System.Collections.Generic.List<string>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is NSCalendar.NSMessageBoxForm && f.Visible && f.DialogResult == DialogResult.None)
                    {
                        texts.Add(System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<Label>(f.Controls)).Text);
                        f.DialogResult = answer;
                        return;
                    }
            };
            timer.Start();
            return texts;
        }
    }
}
