/*
 * Shows message boxes on top of other windows by giving them a temporary top-most owner form.
 * While a box is open, a running LoadFormHandler loading thread is stopped, then restarted
 * afterwards. The shorter overloads default to an OK button, no icon, and a fixed caption.
 */
using System.Windows.Forms;

namespace ObreTor
{
    public class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            // Thread state is captured once, so the thread is restarted only if it was running
            // before the box opened.
            var isAlive = LoadFormHandler.loadingFormThread != null && LoadFormHandler.loadingFormThread.IsAlive;
            if (isAlive)
            {
                LoadFormHandler.StopThread();
            }
            DialogResult result;
            // The owner form is disposed as soon as the box closes.
            using (Form owner = new Form() { TopMost = true })
            {
                result = System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
            }
            if (isAlive)
            {
                LoadFormHandler.StartThread();
            }
            return result;
        }

        public static DialogResult Show(string text, string caption)
        {

            return Show(text, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
        }

        public static DialogResult Show(string text)
        {
            return Show(text, "КАРМА", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
        }
    }
}
