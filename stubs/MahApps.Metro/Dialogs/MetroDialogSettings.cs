// Stand-in for MahApps.Metro.Controls.Dialogs.MetroDialogSettings: the button texts of a dialog
// and which button has the focus when it opens.
namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";

        public string FirstAuxiliaryButtonText { get; set; } = "Cancel";

        public string SecondAuxiliaryButtonText { get; set; } = "Cancel";

        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Affirmative;
    }
}
