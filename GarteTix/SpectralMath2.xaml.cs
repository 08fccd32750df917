/*
 * Grid-based panel built from its XAML, whose only code-behind logic is a numeric-change handler
 * that shows a fixed message box.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for SpectralMath2.xaml
    /// </summary>
    public partial class SpectralMath2 : Grid
    {
        public SpectralMath2()
        {
            InitializeComponent();
            
        }

        private void SMNummericChanged(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("MA");
        }
    }

}
