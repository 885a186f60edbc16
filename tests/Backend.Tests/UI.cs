/*
 * Lets tests answer modal windows by polling Application.OpenForms on 100 ms WinForms timers,
 * which tick on the UI thread and so keep running inside a modal dialog's message loop. WhenShown
 * hands the first visible matching form to act once. AnswerMessages keeps one shared timer
 * answering every NSMessageBoxForm and recording its text. Parallel test runs are disabled because
 * this state is static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            WhenShown(act, f => true);
        }

        public static void WhenShown<T>(Action<T> act, Func<T, bool> which) where T : Form
        {
            // Clearing texts makes the answering timer skip its ticks until AnswerMessages is
            // called again.
            texts = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is T && f.Visible && which((T)f))
                    {
                        // The timer is stopped before act, so a modal form opened by act is not
                        // matched again on a later tick.
                        timer.Stop();
                        timer.Dispose();
                        act((T)f);
                        return;
                    }
            };
            timer.Start();
        }

        static Timer answering;
        static List<string> texts;
        static DialogResult answer;

        /// <summary>From now on every NSMessageBox is answered with answer; its text goes into the list returned.</summary>
        public static List<string> AnswerMessages(DialogResult answerWith)
        {
            answer = answerWith;
            texts = new List<string>();
            // Only one answering timer is ever made; later calls just swap answer and texts.
            if (answering == null)
            {
                answering = new Timer();
                answering.Interval = 100;
                answering.Tick += delegate
                {
                    if (texts == null) return;
                    foreach (Form f in Application.OpenForms)
                        if (f is NSCalendar.NSMessageBoxForm && f.Visible && f.DialogResult == DialogResult.None)
                        {
                            texts.Add(f.Controls.OfType<Label>().First().Text);
                            f.DialogResult = answer;
                            return;
                        }
                };
                answering.Start();
            }
            return texts;
        }
    }
}
