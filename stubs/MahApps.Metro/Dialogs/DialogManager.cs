// Stand-in for MahApps.Metro.Controls.Dialogs.DialogManager: the message, input and progress
// dialogs, shown as plain WPF windows over the calling window. They are modal and answer with
// the button (or text) the user chose.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var result = window.Dispatcher.Invoke(() =>
            {
                // Closing the window without a button counts as the negative answer, or as the
                // only answer when the dialog has just the affirmative button.
                var answer = style == MessageDialogStyle.Affirmative ? MessageDialogResult.Affirmative : MessageDialogResult.Negative;
                var dialog = DialogWindow.New(window, title, message, out StackPanel buttons);
                DialogWindow.AddButton(dialog, buttons, settings.AffirmativeButtonText, settings.DefaultButtonFocus == MessageDialogResult.Affirmative, () => answer = MessageDialogResult.Affirmative);
                if (style != MessageDialogStyle.Affirmative)
                    DialogWindow.AddButton(dialog, buttons, settings.NegativeButtonText, settings.DefaultButtonFocus == MessageDialogResult.Negative, () => answer = MessageDialogResult.Negative);
                if (style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary || style == MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary)
                    DialogWindow.AddButton(dialog, buttons, settings.FirstAuxiliaryButtonText, settings.DefaultButtonFocus == MessageDialogResult.FirstAuxiliary, () => answer = MessageDialogResult.FirstAuxiliary);
                if (style == MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary)
                    DialogWindow.AddButton(dialog, buttons, settings.SecondAuxiliaryButtonText, settings.DefaultButtonFocus == MessageDialogResult.SecondAuxiliary, () => answer = MessageDialogResult.SecondAuxiliary);
                dialog.ShowDialog();
                return answer;
            });
            // The task is already complete when it is returned, because Dispatcher.Invoke and
            // ShowDialog block until the user answers. In MahApps the task completes later and the
            // caller goes on meanwhile.
            return Task.FromResult(result);
        }

        public static Task<string> ShowInputAsync(this MetroWindow window, string title, string message, MetroDialogSettings settings = null)
        {
            return Task.FromResult(ShowModalInputExternal(window, title, message, settings));
        }

        /// <summary>Asks for a line of text; null when the user cancels.</summary>
        public static string ShowModalInputExternal(this MetroWindow window, string title, string message, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            return window.Dispatcher.Invoke(() =>
            {
                string answer = null;
                var dialog = DialogWindow.New(window, title, message, out StackPanel buttons);
                var input = new TextBox { Margin = new Thickness(0, 8, 0, 0) };
                ((StackPanel)buttons.Parent).Children.Insert(1, input);
                DialogWindow.AddButton(dialog, buttons, settings.AffirmativeButtonText, true, () => answer = input.Text);
                DialogWindow.AddButton(dialog, buttons, settings.NegativeButtonText, false, () => answer = null);
                dialog.Loaded += (s, e) => input.Focus();
                dialog.ShowDialog();
                return answer;
            });
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var controller = window.Dispatcher.Invoke(() =>
            {
                var dialog = DialogWindow.New(window, title, message, out StackPanel buttons);
                var text = (TextBlock)((StackPanel)buttons.Parent).Children[0];
                var bar = new ProgressBar { Height = 16, Margin = new Thickness(0, 8, 0, 0), IsIndeterminate = true };
                ((StackPanel)buttons.Parent).Children.Insert(1, bar);
                Button cancel = null;
                if (isCancelable)
                {
                    cancel = new Button { Content = settings.NegativeButtonText, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                    buttons.Children.Add(cancel);
                }
                dialog.Show();
                return new ProgressDialogController(dialog, text, bar, cancel);
            });
            return Task.FromResult(controller);
        }
    }
}
