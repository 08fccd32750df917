/*
 * Copies a numeric spinner's new value into the setting field matching the control's name, and
 * passes any other sender to the parameterless overload.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Data.SQLite;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Accord.MachineLearning;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Microsoft.Scripting;
using Microsoft.Scripting.Utils;
using Microsoft.Win32;

namespace GarteTix {
    public partial class MainWindow : MetroWindow {

        private void NummericChanged(object sender, RoutedEventArgs e) {
            if ((sender as NumericUpDown).Name == "tsnenup1") {
                // An empty control (null Value) keeps the current setting.
                perplexity = (sender as NumericUpDown).Value ?? perplexity;
            }
            else if ((sender as NumericUpDown).Name == "tsnenup2") {
                theta = (sender as NumericUpDown).Value ?? theta;
            }
            else if ((sender as NumericUpDown).Name == "tsnenup3") {
                // The cast truncates toward zero, so 2.7 becomes 2.
                drreduc = (int)((sender as NumericUpDown).Value ?? drreduc);
            } else {
                NummericChanged();
            }
            // Marking the event handled stops it from reaching further routed handlers.
            e.Handled = true;
        }


    }
}
