/*
 * Adds a routed-event handler to MainWindow that forwards factor-list selection events to the
 * parameterless OnFactorListSelect overload.
 */
using PdfSharpCore.Pdf;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Sender and event arguments are discarded, so every raising control runs the same
        /// selection logic.
        /// </summary>
        private void OnFactorListSelect(object sender, RoutedEventArgs e) { OnFactorListSelect(); }
    }
}
