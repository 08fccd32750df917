using System.Windows;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for SortMenu.xaml: the sort key of the samples of a set. kind is 0 name,
    /// 1 ID, 2 serial number, 3 date, 4 lab value, 5 spectrum value; index is the 0-based
    /// constituent or data point for kinds 4 and 5. range is true when all samples are sorted,
    /// false for the selected ones only; reverse sorts in descending order.
    /// </summary>
    public partial class SortMenu : MahApps.Metro.Controls.MetroWindow
    {
        public bool range = true, reverse = false;
        public int kind = 0;
        public int index = 0;

        public SortMenu()
        {
            InitializeComponent();
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            if (byid.IsChecked == true) kind = 1;
            else if (bysn.IsChecked == true) kind = 2;
            else if (bydate.IsChecked == true) kind = 3;
            else if (bylab.IsChecked == true) { kind = 4; index = (int)labv.Value.Value - 1; }
            else if (byspect.IsChecked == true) { kind = 5; index = (int)spect.Value.Value - 1; }
            else kind = 0;
            range = all.IsChecked == true;
            reverse = myReverse.IsChecked == true;
            DialogResult = true;
        }
    }
}
