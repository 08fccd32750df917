/*
 * Collects averaging options in a modal dialog. The caller fills lblrange and lblrule, calls
 * readin before showing the window, and after a true DialogResult reads groupSize, kind and range,
 * which OnClose copies from the controls. SelectFullText keeps the radio buttons in step with
 * whichever input the user enters.
 */
using System;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows;

namespace GarteTix
{
	/// <summary>
	/// Interaction logic for AverageMenu.xaml
	/// </summary>
	public partial class AverageMenu : MetroWindow
	{
        public int    groupSize = 2;
        public bool   range = true;
        /// <summary>
        /// Grouping mode written by OnClose: 0 byname, 1 groups, 2 catego, 3 all0. If no radio
        /// button is checked, the previous value is kept.
        /// </summary>
        public int    kind      = 0;
        public string title     = "";
        public string lblrange  = "";
        public string lblrule   = "";
        public AverageMenu()
		{
			this.InitializeComponent();
		}

        public void readin()
        {
           RangeLbl.Content = lblrange;
           RuleLbl.Content = lblrule;

            this.myDerCB.ItemsSource = new System.Collections.Generic.List<String>()
            {
                "0,0,1,1", "1,1,1,1", "1,6,6,1", "2,1,1,1", "2,6,6,1"
            };
            // The first fixed choice is preselected so the box never starts empty.
            this.myDerCB.SelectedIndex = 0;
        }

        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            NumericUpDown numeric = sender as NumericUpDown;
            ComboBox combo =sender as ComboBox;
            // Entering the group-size box means grouping by size, and entering the combo box means
            // the catego mode, so the matching radio button is checked.
            if (numeric != null) 
            {
                numeric.SelectAll();
                groups.IsChecked = true;
            }
            else if (combo != null)
            {
                catego.IsChecked = true;
            }
            
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            groupSize = (int) group.Value;

            if (byname.IsChecked.Value) kind = 0;
            else if (groups.IsChecked.Value) kind = 1;
            else if (catego.IsChecked.Value) kind = 2;
            else if (all0.IsChecked.Value)   kind = 3;

            if (all.IsChecked.Value) range = true;
            else                     range = false;

            this.DialogResult = true;
        }
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
