using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObreTor
{
    public class LoadFormHandler
    {
        private const uint WM_SHOWWINDOW = 0x0018;

        public static ThreadStart threadStartDelegate;
        public static Thread loadingFormThread;
        public static LoadingForm loadForm;
        public static IntPtr FormWindowHandle;
        public static bool isShown = false;

        // user32's SendMessage only prints a trace under Mono, so WM_SHOWWINDOW is carried out on
        // the form itself: wParam 1 shows it, 0 closes it, which ends its thread's message loop (a
        // hidden window whose thread still reads X events can stall the other windows under Mono).
        static IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null) form.BeginInvoke((MethodInvoker)delegate { if (wParam != 0) form.Show(); else form.Close(); });
            return IntPtr.Zero;
        }

        /// <summary>
        /// The form is created on the calling thread before the new thread starts, so loadForm is
        /// set when formLoadStarted reads it. The thread apartment is not set here.
        /// </summary>
        public static void StartThread()
        {
            threadStartDelegate = formLoadStarted;
            loadingFormThread = new Thread(threadStartDelegate);
            loadingFormThread.IsBackground = true;

            loadForm = new LoadingForm();
            loadingFormThread.Start();
        }

        /// <summary>
        /// WM_SHOWWINDOW with wParam 0 asks the loading window to go away. Its thread then ends, so
        /// the next StartThread shows a new window (isShown false).
        /// </summary>
        public static void StopThread()
        {
            try
            {
                int result = (int)SendMessage(FormWindowHandle, WM_SHOWWINDOW, 0, 0);
                isShown = false;
            }
            catch
            {
            }
        }

        private static void HardThreadKill()
        {
            try
            {
                if (loadingFormThread != null)
                {
                    if (loadingFormThread.IsAlive)
                    {
                        loadingFormThread.Abort();
                    }
                }
            }
            catch
            {
            }
        }

        [STAThread]
        public static void formLoadStarted()
        {
            // The first call after a stop runs the window's message loop. Later calls send
            // WM_SHOWWINDOW with wParam 1 to show the window again.
            if (!isShown)
            {
                isShown = true;
                FormWindowHandle = loadForm.Handle;
                Application.Run(loadForm);
            }
            else
            {
                if (!loadForm.Visible)
                {
                    SendMessage(FormWindowHandle, WM_SHOWWINDOW, 1, 0);
                }
            }
        }
    }
}
