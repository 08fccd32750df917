using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{

    /*
     * Class for LisBox Items Which has an extra field for Position (Cells)
     */
    public class LbListe : INotifyPropertyChanged
    {
        public string Pos                       // Property, called Pos for store Position (Cell) 
        {
            get
            {
                return _pos;
            }
            set
            {
                _pos = value;
                // Only Pos raises a change; replacing Items does not refresh bindings.
                NotifyPropertyChanged("Pos");
            }
        }
        public string[] Items                   // Property for storing Items of the ListBox
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }
        private string[] _items = new string[ReferenceDataAdd.size];
        private string _pos = "";               // Private value for Pos
        public LbListe(string pos, string[] Items)  // Constructor
        {
            _pos = pos;
            _items = Items;
        }
        //Declare the Property changed event
        public event PropertyChangedEventHandler PropertyChanged;
        //Create the OnPropertyChanged method to raise the event
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    public partial class SelectSerie : MahApps.Metro.Controls.MetroWindow
    {
        public List<string[]> list = new List<string[]>();      // For the input of a serie containing strings with database numbers, sample names and comment
        public List<string[]> list2 = new List<string[]>();     // For the input of a dataset containing strings with database numbers and data description
        public string selected = "";                            // Selected serie or data values
        public string selected2 = "";                           // Selected serie second index
        public bool start = true;                              // Chose if the serie is including or excluding RM

        public Serie source = null;
        public Serie target = null;
        public bool addplot = false;

        /* same window used for addplot, adding more series but not the same as the exisiting
         * therefore the content of the window is different
         */
        public SelectSerie()
        {
            InitializeComponent();
        }
        // Window display series
        public void Display()
        {
            var serielist = new List<string>();
            for (int n = 0; n < list.Count; n++)
            {
                // The first field is the text shown and later matched on.
                serielist.Add(list[n].ElementAt(0));
            }
            this.liste.ItemsSource = serielist;
            var datalist = new List<string>();
            for (int n = 0; n < list2.Count; n++)
            {
                datalist.Add(list2[n].ElementAt(0));
            }
            this.listd.ItemsSource = datalist;
        }
        // Display series on ComboBox-close
        public void OnDDClose(object sender, System.EventArgs e)
        {
            // Both combo boxes call this, but it checks only the series list. It does not stop at
            // the first match, so with duplicate names the last entry wins.
            for (int n = 0; n < list.Count; n++)
            {
                if (list[n].ElementAt(0) == this.liste.SelectedItem as string)
                {
                    Target.Visibility = Visibility.Visible;
                    TargetCn.Visibility = Visibility.Visible;
                    // Each series entry needs at least three strings; a fourth is read only when
                    // the test below gets that far.
                    Target.Text = list[n].ElementAt(2);
                    TargetCn.Text = list[n].ElementAt(1);
                    // End is offered only when adding to a plot and the series has the same key as
                    // the source and its fourth field equals the source's Nw text. Otherwise Begin
                    // is forced, so start cannot stay at the end. The source is read only when
                    // addplot is true.
                    if (addplot && TargetCn.Text == SourceCn.Text && list[n].ElementAt(3) == (source.Nw.ToString() ?? ""))
                    {
                        End.IsEnabled = true;
                    }
                    else
                    {
                        End.IsEnabled = false;
                        Begin.IsChecked = true;
                    }
                }
            }
        }

        // Close window 
        public void OnClose(object sender, RoutedEventArgs e)
        {
            selected = this.liste.SelectedItem as string;
            // selected2 changes only while the data list is shown; otherwise it keeps its earlier
            // value.
            if (this.listd.Visibility == Visibility.Visible) selected2 = this.listd.SelectedItem as string;
            // OK without a chosen series closes the window like Cancel.
            if (selected == null)
            {
                DialogResult = false;
            }
            else
            {
                if ((bool)this.Begin.IsChecked) this.start = true;
                else this.start = false;
                DialogResult = true;
            }
        }
        // Cancel window
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
