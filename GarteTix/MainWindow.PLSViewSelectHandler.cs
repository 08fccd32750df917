/*
 * Forwards a mouse-button event to the parameterless OnPLSViewSelect overload without passing on
 * the sender or event arguments.
 */
using MahApps.Metro.Controls;
using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The signature matches a mouse-button event handler, so this method can be attached to
        /// such events.
        /// </summary>
        private void OnPLSViewSelect(object sender, MouseButtonEventArgs e)
        {
            OnPLSViewSelect();
        }
    }
}
