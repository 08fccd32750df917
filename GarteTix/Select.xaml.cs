using System.Collections.Generic;
using System.Windows;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for Select.xaml: choice of one transfer model from list for spectra of
    /// instrument sn to target mn. selected is the 1-based position of the chosen model in list;
    /// OK without a choice closes like Cancel.
    /// </summary>
    public partial class Select : MahApps.Metro.Controls.MetroWindow
    {
        public List<TModel> list = new List<TModel>();
        public string mn = "", sn = "";
        public int selected = 0;

        public Select()
        {
            InitializeComponent();
        }

        public void Display()
        {
            InfoLbL.Content = "Transfer models from " + sn + " to " + mn;
            var names = new List<string>();
            foreach (TModel model in list)
            {
                names.Add(model.Name + "\t" + model.Sn + " -> " + model.Mn + "\t" + model.Created.ToString("d"));
            }
            models.ItemsSource = names;
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            selected = models.SelectedIndex + 1;
            DialogResult = selected > 0;
        }
    }
}
