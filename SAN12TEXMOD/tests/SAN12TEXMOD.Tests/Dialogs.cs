/*
 * Lets tests answer message boxes: while act runs, a 50 ms timer clicks the named button on every
 * open form and records each form's private text field; tests run serially because open forms are
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAN12TEXMOD.Tests
{
    static class Dialogs
    {
        // Runs act, answers each MessageBox it shows with the button of that text, and returns their texts.
        public static List<string> Answer(string button, Action act)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks on this thread only while messages are pumped, such as
            // inside a modal box's loop during act.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Copied first, since clicking closes the form and changes OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                }
            };
            timer.Start();
            act();
            timer.Stop();
            return shown;
        }
    }
}
