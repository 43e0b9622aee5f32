using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Drives the programs' real windows: a thread-pool timer posts each tick (BeginInvoke) to a control made on the
    /// test thread, so the steps run on the test thread's own message loop while the program's code runs it; a step
    /// returns true when it has done its part. No step runs on, and a failed run closes no window of, another thread (ObreTor's
    /// loading window has its own thread).
    /// </summary>
    public static class Gui
    {
        public static void Run(Action start, params Func<bool>[] steps)
        {
            int next = 0, posted = 0;
            bool done = false;
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(90);
            var pump = new System.Windows.Forms.Control();
            _ = pump.Handle;
            Action tick = () =>
            {
                try
                {
                    if (done)
                        return;
                    // after a failure the program's windows are closed one a tick, the innermost first, until start() returns
                    if (failure != null)
                    {
                        Forms().LastOrDefault(f => !f.InvokeRequired)?.Close();
                        return;
                    }
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("GUI step " + next + " never completed; open: " +
                            string.Join(", ", Forms().Select(f => f.GetType().Name + " '" + f.Text + "'")));
                    if (next < steps.Length && steps[next]())
                        next++;
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    Volatile.Write(ref posted, 0);
                }
            };
            // One tick at a time: the next is posted when the last has run (a step that opens a modal window holds it).
            var timer = new System.Threading.Timer(_ =>
            {
                if (Interlocked.Exchange(ref posted, 1) == 0)
                    pump.BeginInvoke(tick);
            }, null, 150, 150);
            try
            {
                start();
            }
            finally
            {
                using (var stopped = new ManualResetEvent(false))
                {
                    timer.Dispose(stopped);
                    stopped.WaitOne();
                }
                done = true;
                while (Volatile.Read(ref posted) == 1)
                    Application.DoEvents();
                pump.Dispose();
            }
            if (failure != null)
                throw new Exception("GUI run failed", failure);
            Assert.True(next == steps.Length, "GUI steps done: " + next + " of " + steps.Length);
        }

        /// <summary>The open forms, of every thread (Application.OpenForms may change while it is read).</summary>
        static Form[] Forms()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException) when (i < 10)
                {
                    // the list changed while read: another thread opened or closed its window
                }
            }
        }

        /// <summary>The open form of the given type, or null.</summary>
        public static T Find<T>() where T : Form
        {
            return Forms().OfType<T>().LastOrDefault();
        }

        /// <summary>The open form whose type name is given (for internal forms), or null.</summary>
        public static Form Find(string typeName)
        {
            return Forms().LastOrDefault(f => f.GetType().Name == typeName);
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

        /// <summary>Mono's file dialog with the given title: checks the offered name, types one in when given, presses its button.</summary>
        public static Func<bool> FileDialog(string title, string offered, string name)
        {
            return () =>
            {
                var dialog = Find("DialogForm");
                var owner = dialog == null ? null : (FileDialog)dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                if (owner == null || owner.Title != title || !dialog.Visible) return false;
                Func<string, object> field = n => typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
                var box = (ComboBox)field("fileNameComboBox");
                Assert.Equal(offered, box.Text);
                if (name != null) box.Text = name;
                dialog.BeginInvoke((Action)(() => ((Button)field("openSaveButton")).PerformClick()));
                return true;
            };
        }

        /// <summary>Answers the open message box with the given result.</summary>
        public static void Answer(DialogResult result)
        {
            var box = Find("MessageBoxForm");
            box.DialogResult = result;
            box.Close();
        }

        /// <summary>
        /// Closes the form; true once the close is taken. Mono's Form ignores WM_CLOSE while another modal form (a message
        /// box just answered) is still the active one, so a step after a message box asks again on the next tick.
        /// </summary>
        public static bool Close(Form form)
        {
            bool taken = form.IsDisposed || !form.Visible;
            FormClosingEventHandler seen = (s, e) => taken = !e.Cancel;
            form.FormClosing += seen;
            if (!taken)
                form.Close();
            form.FormClosing -= seen;
            return taken;
        }
    }
}
