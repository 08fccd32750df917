/*
 * Dialog that records the text operation the user picked as a numeric mode, together with its
 * parameters, in public fields. It then closes with DialogResult true so the caller can read them,
 * while Cancel resets mode to 0 and returns false. Each action handler sets mode, copies only the
 * fields that action uses and calls OnClose, so any field an action does not set keeps its earlier
 * value. Desc and Catego relabel and rearrange the same controls for other uses and are meant to
 * be called before the window is shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for SampleNames.xaml
    /// </summary>
    public partial class SampleNames : MetroWindow
    {
        /// <summary>
        /// Action code read by the caller: 1 replace, 2 case change, 3 add text, 4 remove
        /// characters, 5 and 6 renumber, 7 remove from a position, 8 copy, 9 the PC button, and 0
        /// cancelled.
        /// </summary>
        public int mode = 0;
        public string In = "";
        public string Out = "";
        public bool capital = false;
        /// <summary>
        /// Where text is added or removed: 1 beginning, 2 end, 0 all.
        /// </summary>
        public int position = 1;
        public int count = 0;

        public SampleNames()
        {
            InitializeComponent();
            // Starts with the beginning option so that position and the checked radio button
            // agree, even if the user never changes the selection.
            position = 1;
            RBBeg.IsChecked = true;
        }

       

        public void Desc()
        {
            this.Title = "Modify Sample Descriptions";
            Add.Content = "Add text to sample descriptions";
            Remove.Content = "Remove characters from sample descritpions";
            Renumber.Content = "Renumber sample descriptions with 1...n";
            AddTo.Content = "Add to sample descriptions ' __1 ... __n'";
            l7.Visibility = Visibility.Visible;
            CopyTo.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Turns the dialog into a categorical-variable form. It relabels the action buttons and
        /// hides the text-to-add box, the replace button and the case options. It also shows the PC
        /// button and turns TextIn into a bold, read-only caption spanning two grid columns.
        /// </summary>
        public void Catego()
        {
            Title = "Create Categorical Constituent";
            Add.Content = "from N charcters of sample names";
            Remove.Content = "from N characters of sample descriptions";
            Renumber.Content = "from serial number";
            AddTo.Content = "from scan year";
            CopyTo.Content = "from scan date";
            l7.Visibility = Visibility.Visible;
            CopyTo.Visibility = Visibility.Visible;
            CopyTo.Width = 250;
            CopyTo.HorizontalAlignment = HorizontalAlignment.Left;
            CopyTo.Margin = new Thickness(25, 5, 5, 5);
            TextToAdd.Visibility = Visibility.Hidden;
            ReplaBtn.Visibility = Visibility.Hidden;
            l8.Visibility = Visibility.Visible;
            PC.Visibility = Visibility.Visible;
            TextIn.Text = "Name for categorical variable:";
            TextIn.FontWeight = FontWeights.Bold;
            TextIn.FontSize = 12;
            TextIn.IsReadOnly = true;
            TextIn.BorderThickness = new Thickness(0);
            TextIn.HorizontalAlignment = HorizontalAlignment.Left;
            TextIn.Width = 250;                       
            TextIn.Margin = new Thickness(5, 5, 5, 5);
            Grid.SetColumnSpan(TextIn, 2);
            ChangeTo.Content = "Plain";
            RBCap.Visibility = Visibility.Hidden;
            RBLow.Visibility = Visibility.Hidden;
            rn0.Content = "";
            rn1.Content = "1.";
            rn2.Content = "2.";
            rn3.Content = "3.";
            rn5.Content = "4.";
            rn6.Content = "5.";
            l7.Content = "6.";
            myCount.Margin = new Thickness(5, -50, 5, 5);
        }





        void OnReplace(object sender, RoutedEventArgs e)
        {
            mode = 1;
            In = TextIn.Text;
            Out = TextOut.Text;
            OnClose();
        }

        void OnCapital(object sender, RoutedEventArgs e)
        {
            mode = 2;
            if (RBCap.IsChecked == true) capital = true; else capital = false;
            OnClose();
        }

        void OnAdd(object sender, RoutedEventArgs e)
        {
            mode = 3;
            // count is taken from the numeric control as an int. If none of the three position
            // buttons is checked, position keeps its previous value.
            count = (int)myCount.Value;
            In = TextToAdd.Text;
            if (RBBeg.IsChecked == true) position = 1;
            else if (RBEnd.IsChecked == true) position = 2;
            else if (RBAll.IsChecked == true) position = 0;
            OnClose();
        }

        void OnReady(Object sender, RoutedEventArgs e)
        {
            // Handles the position radio buttons. The null check covers calls made during
            // InitializeComponent, before RBAll is connected, and the count control is disabled
            // while the all option is checked.
            if (RBAll == null) return;
            if (RBAll.IsChecked == true)
            {
                myCount.IsEnabled = false;
            }
            else
            {
                myCount.IsEnabled = true;
            }
        }

        void OnRemove(object sender, RoutedEventArgs e)
        {
            mode = 4;
            count = (int)myCount.Value;
            if (RBBeg.IsChecked == true) position = 1;
            else if (RBEnd.IsChecked == true) position = 2;
            else if (RBAll.IsChecked == true) position = 0;
            OnClose();
        }

        void OnRemoveFrom(object sender, RoutedEventArgs e)
        {
            mode = 7;
            // The value comes from the separate position control, not from myCount.
            count = (int)myPosition.Value;
            OnClose();
        }

        void OnRenumber(object sender, RoutedEventArgs e)
        {
            mode = 5;
            OnClose();
        }

        void OnRenumber1(object sender, RoutedEventArgs e)
        {
            mode = 6;
            OnClose();
        }
        private void OnCopy(object sender, RoutedEventArgs e)
        {
            mode = 8;
            OnClose();
        }
        private void OnPC(object sender, RoutedEventArgs e)
        {
            mode = 9;
            OnClose();
        }

        void OnClose()
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog. That
            // call then returns true, and the caller reads mode and its fields.
            this.DialogResult = true;
            Close();
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            mode = 0;
            this.DialogResult = false;
            Close();
        }
    }
}
