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

        // user32's SendMessage only prints a trace under Mono, so WM_SHOWWINDOW with wParam 0 is carried
        // out by the window's thread: it closes the window and ends while the caller waits. Mono's X11
        // driver takes no second thread reading X events at once (it takes the event a TreeView scroll
        // of the main thread waits for in XIfEvent, and both hang), so that thread runs no message loop:
        // it shows the window while StartThread waits and closes it while StopThread waits.
        static readonly AutoResetEvent windowDone = new AutoResetEvent(false), closeAsked = new AutoResetEvent(false);
        static IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam)
        {
            if (wParam == 0 && isShown)
            {
                closeAsked.Set();
                windowDone.WaitOne();
                loadingFormThread.Join();
            }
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
            windowDone.WaitOne();
        }

        /// <summary>
        /// WM_SHOWWINDOW with wParam 0 asks the loading window to go away. Its thread then ends, so
        /// the next StartThread shows a new window (isShown false).
        /// </summary>
        public static void StopThread()
        {
            try
            {
                SendMessage(FormWindowHandle, WM_SHOWWINDOW, 0, 0);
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
            // The first call after a stop shows the window until StopThread. Later calls send
            // WM_SHOWWINDOW with wParam 1 to show the window again.
            if (!isShown)
            {
                isShown = true;
                LoadingForm form = loadForm;
                FormWindowHandle = form.Handle;
                form.Show();
                Application.DoEvents();
                windowDone.Set();
                closeAsked.WaitOne();
                form.Close();
            }
            else
            {
                if (!loadForm.Visible)
                {
                    SendMessage(FormWindowHandle, WM_SHOWWINDOW, 1, 0);
                }
            }
            windowDone.Set();
        }
    }
}
