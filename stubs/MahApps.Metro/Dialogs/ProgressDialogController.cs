// Stand-in for MahApps.Metro.Controls.Dialogs.ProgressDialogController: drives an open progress
// window (message, progress bar, optional Cancel button). Its methods may be called from any
// thread; the window is updated on its own dispatcher.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly Window window;
        private readonly TextBlock message;
        private readonly ProgressBar bar;

        internal ProgressDialogController(Window window, TextBlock message, ProgressBar bar, Button cancel)
        {
            this.window = window;
            this.message = message;
            this.bar = bar;
            if (cancel != null) cancel.Click += (s, e) => Canceled?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Canceled;

        public double Maximum
        {
            set => window.Dispatcher.Invoke(() => bar.Maximum = value);
        }

        public void SetMessage(string text)
        {
            window.Dispatcher.Invoke(() => message.Text = text);
        }

        public void SetProgress(double value)
        {
            window.Dispatcher.Invoke(() =>
            {
                bar.IsIndeterminate = false;
                bar.Value = value;
            });
        }

        public Task CloseAsync()
        {
            window.Dispatcher.Invoke(window.Close);
            return Task.CompletedTask;
        }
    }
}
