using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Drives the programs' real windows: a WinForms timer on the test thread polls each step in turn
    /// (a step returns true when it has done its part) while the program's own code runs its message loop.
    /// </summary>
    public static class Gui
    {
        public static void Run(Action start, params Func<bool>[] steps)
        {
            int next = 0;
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(90);
            var timer = new Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                try
                {
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("GUI step " + next + " never completed; open: " +
                            string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "'")));
                    if (next < steps.Length && steps[next]())
                        next++;
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    next = steps.Length;
                    CloseAll();
                }
            };
            timer.Start();
            try
            {
                start();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            if (failure != null)
                throw new Exception("GUI run failed", failure);
            Assert.True(next == steps.Length, "GUI steps done: " + next + " of " + steps.Length);
        }

        /// <summary>The open form of the given type, or null.</summary>
        public static T Find<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        /// <summary>The open form whose type name is given (for internal forms), or null.</summary>
        public static Form Find(string typeName)
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>A control of the form found by its Name, at any depth.</summary>
        public static T Control<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length > 0, "no control " + name + " on " + parent.GetType().Name);
            return (T)found[0];
        }

        /// <summary>Presses the named button of the form.</summary>
        public static void Click(Control parent, string name)
        {
            Control<Button>(parent, name).PerformClick();
        }

        /// <summary>The text of the open message box (Mono's MessageBox window), or null.</summary>
        public static string MessageText()
        {
            var box = Find("MessageBoxForm");
            if (box == null)
                return null;
            var field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return field != null ? (string)field.GetValue(box) : box.Text;
        }

        /// <summary>Answers the open message box with the given result.</summary>
        public static void Answer(DialogResult result)
        {
            var box = Find("MessageBoxForm");
            box.DialogResult = result;
            box.Close();
        }

        public static void CloseAll()
        {
            foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                f.Close();
        }
    }
}
