// Stand-in for MahApps.Metro.Controls.Dialogs.MessageDialogResult: the button a message dialog was answered with.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Negative = 0,
        Affirmative = 1,
        FirstAuxiliary = 2,
        SecondAuxiliary = 3
    }
}
