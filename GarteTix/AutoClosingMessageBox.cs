using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GarteTix
{
    /// <summary>
    /// A message box that closes itself after timeout milliseconds unless the user closes it
    /// first. It is a Windows Forms message box, so it can be shown from the worker threads that
    /// call it; a timer sends the box (found by its dialog class and caption) a close message.
    /// </summary>
    public class AutoClosingMessageBox
    {
        private const int WM_CLOSE = 0x0010;
        private readonly string caption;
        private readonly Timer timer;

        private AutoClosingMessageBox(string text, string caption, int timeout)
        {
            this.caption = caption;
            timer = new Timer(OnTimeout, null, timeout, Timeout.Infinite);
            using (timer)
            {
                System.Windows.Forms.MessageBox.Show(text, caption);
            }
        }

        public static void Show(string text, string caption, int timeout)
        {
            new AutoClosingMessageBox(text, caption, timeout);
        }

        private void OnTimeout(object state)
        {
            IntPtr box = FindWindow("#32770", caption);
            if (box != IntPtr.Zero) SendMessage(box, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            timer.Dispose();
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
