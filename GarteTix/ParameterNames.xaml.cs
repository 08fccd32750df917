/*
 * Dialog that edits a list of Constituent2 rows held in an ObservableCollection bound to the
 * DataGrid named Grid. The caller sets the public flags and then calls OnDisplay before showing
 * the window, because the flags are read only there. OnDisplay uses them to hide columns and the
 * Add button and to lock columns. Reordering keeps each row's Pos equal to its 1-based index.
 * OnClose accepts the dialog only when no two names match after trimming and lowercasing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for ParameterNames.xaml
    /// </summary>
    public partial class ParameterNames : MetroWindow
    {
        public bool neu = false;
        public bool delete = false;
        public bool change = false;
        public bool variables = false;
        public String[] todelete = null;

        public ParameterNames()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Column indexes follow the XAML column order, so reordering columns there changes what
        /// each flag hides. The variables check runs after the delete and change checks and hides
        /// columns 2 to 7 whatever those flags say.
        /// </summary>
        public void OnDisplay()
        {
            if (!delete) Grid.Columns[5].Visibility = System.Windows.Visibility.Hidden;
            if (!change)
            {
                Grid.Columns[6].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[7].Visibility = System.Windows.Visibility.Hidden;
            }
            if (!neu) Add.Visibility = System.Windows.Visibility.Hidden;
            if (variables)
            {
                Grid.Columns[1].Width = 300;
                Grid.Columns[2].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[3].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[4].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[5].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[6].Visibility = System.Windows.Visibility.Hidden;
                Grid.Columns[7].Visibility = System.Windows.Visibility.Hidden;
            }
            // In either mode the cell values of columns 1 to 4 cannot be edited.
            if (delete || change)
            {
                Grid.Columns[1].IsReadOnly = true;
                Grid.Columns[2].IsReadOnly = true;
                Grid.Columns[3].IsReadOnly = true;
                Grid.Columns[4].IsReadOnly = true;
            }
        }

        /// <summary>
        /// The new row gets the current row count plus one as its position, which keeps numbering
        /// contiguous when the existing rows are already 1..n.
        /// </summary>
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            ((ObservableCollection<Constituent2>)Grid.ItemsSource).Add(new Constituent2(Grid.Items.Count + 1, "new name", "unit", true, false, false));

        }

        private void Cat_Checked(object sender, RoutedEventArgs e)
        {

        }

        
        /// <summary>
        /// Every ordered pair of rows is compared. The first match shows a message and returns
        /// without setting DialogResult, so the window stays open. For example, 'Fe ' and 'fe'
        /// collide because both become 'fe'.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            for (int a = 0; a < Grid.Items.Count; a++)
            {
                for (int b = 0; b < Grid.Items.Count; b++)
                {
                    if ((((Constituent2)Grid.Items[b]).Name.Trim().ToLower() == ((Constituent2)Grid.Items[a]).Name.Trim().ToLower()) && (b != a))
                    {
                        MessageBox.Show("Constituents with identical names '" + ((Constituent2)Grid.Items[b]).Name + "' and '" + ((Constituent2)Grid.Items[a]).Name + "' exist (case insensitive).\n\nPlease use another name or cancel operation.");
                        return;
                    }
                }
            }
            DialogResult = true;
            Close();
        }
        
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null) textBox.SelectAll();
        }

        private void OnDown(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the row's 1-based Pos as a boxed int. For pos 2 of 3
            // rows, Move(1, 2) swaps rows two and three, so the row now at index 2 gets Pos 3 and
            // the one at index 1 gets Pos 2. The last row is left in place.
            int pos = (int)((Button)sender).Tag;
            if (pos < Grid.Items.Count)
            {
                ((ObservableCollection<Constituent2>)Grid.ItemsSource).Move(pos - 1, pos);
                ((ObservableCollection<Constituent2>)Grid.ItemsSource)[pos].Pos = pos + 1;
                ((ObservableCollection<Constituent2>)Grid.ItemsSource)[pos - 1].Pos = pos;
            }
            // Redraws the rows so the renumbered Pos values are shown.
            Grid.Items.Refresh();
        }

        private void OnUp(object sender, RoutedEventArgs e)
        {
            // This is the mirror of OnDown. For pos 2, Move(1, 0) puts the row first with Pos 1,
            // and the displaced row gets Pos 2. The first row is never moved.
            int pos = (int)((Button)sender).Tag;
            if (pos > 1)
            {
                ((ObservableCollection<Constituent2>)Grid.ItemsSource).Move(pos - 1, pos - 2);
                ((ObservableCollection<Constituent2>)Grid.ItemsSource)[pos - 2].Pos = pos - 1;
                ((ObservableCollection<Constituent2>)Grid.ItemsSource)[pos - 1].Pos = pos;
            }
            Grid.Items.Refresh();
        }

        private void dg_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The row is looked up by the grid's SelectedIndex, and the edit is cancelled when
            // that Constituent2 reports IsReadOnly.
            var index = ((DataGrid)sender).SelectedIndex;
            if (((Constituent2)((DataGrid)sender).Items[index]).IsReadOnly) e.Cancel = true;
        }
    }
}
