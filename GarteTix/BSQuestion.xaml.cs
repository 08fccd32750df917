using System.Windows;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for BSQuestion.xaml: entry of a bias and a slope adjustment for one
    /// model. myID2 and myGroup2 show the current bias and slope, myStart and myEnd take the
    /// change (bias added, slope multiplied; 0 and 1 mean no change).
    /// </summary>
    public partial class BSQuestion : MahApps.Metro.Controls.MetroWindow
    {
        public BSQuestion()
        {
            InitializeComponent();
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
