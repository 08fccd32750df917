// Stand-in for MahApps.Metro.Controls.MetroWindow: a plain WPF window without the Metro chrome.
// The program derives its main window and dialog windows from it and passes it to the dialogs.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
