/*
 * Lets the user pick a model type. Each model button stores a fixed code string in kind, sets
 * DialogResult to true and closes the window, while OnCancel clears kind and returns false. The
 * caller should read kind only after a true result. OnHelp opens a help page without closing the
 * dialog.
 */
using System.Windows;
using System.Diagnostics;
using MahApps.Metro.Controls;

namespace GarteTix
{
	/// <summary>
	/// Interaction logic for KindOfModel.xaml
	/// </summary>
	public partial class KindOfModel : MetroWindow
	{
        public string kind = "";
        /// <summary>
        /// Base address for help pages; OnHelp appends a path that begins with a slash.
        /// </summary>
        public string helppage = "http://www.calibration-help.example/alligator";

        public KindOfModel()
		{
			this.InitializeComponent();
		}
        
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cleared so that a caller reading kind regardless of DialogResult sees no model.
            this.kind = "";
            this.DialogResult = false;
            this.Close();
        }

        public void OnDA(object sender, RoutedEventArgs e)
        {
            // The caller receives exactly these strings, so "MLRfast", "PLSfast" and "PCAfast" are
            // codes separate from their plain forms.
            this.kind = "DA";
            this.DialogResult = true;
            this.Close();
        }

        public void OnANN(object sender, RoutedEventArgs e)
        {
            this.kind = "ANN";
            this.DialogResult = true;
            this.Close();
        }

        public void OnMS(object sender, RoutedEventArgs e)
        {
            this.kind = "MS";
            this.DialogResult = true;
            this.Close();
        }

        public void OnMLR(object sender, RoutedEventArgs e)
        {
            this.kind = "MLR";
            this.DialogResult = true;
            this.Close();
        }

        public void OnMLRfast(object sender, RoutedEventArgs e)
        {
            this.kind = "MLRfast";
            this.DialogResult = true;
            this.Close();
        }

        public void OnPLS(object sender, RoutedEventArgs e)
        {
            this.kind = "PLS";
            this.DialogResult = true;
            this.Close();
        }

        public void OnPLSfast(object sender, RoutedEventArgs e)
        {
            this.kind = "PLSfast";
            this.DialogResult = true;
            this.Close();
        }

        public void OnSVM(object sender, RoutedEventArgs e)
        {
            this.kind = "SVM";
            this.DialogResult = true;
            this.Close();
        }

        public void OnPCA(object sender, RoutedEventArgs e)
        {
            this.kind = "PCA";
            this.DialogResult = true;
            this.Close();
        }

        public void OnPCAfast(object sender, RoutedEventArgs e)
        {
            this.kind = "PCAfast";
            this.DialogResult = true;
            this.Close();
        }

        public void OnLocal(object sender, RoutedEventArgs e)
        {
            // This code is all uppercase, unlike the handler name.
            this.kind = "LOCAL";
            this.DialogResult = true;
            this.Close();
        }

        public void OnTM(object sender, RoutedEventArgs e)
        {
            // Last of the model codes; every selection handler follows the same sequence of
            // setting kind, accepting and closing.
            this.kind = "TM";
            this.DialogResult = true;
            this.Close();
        }

        private void OnHelp(object sender, System.EventArgs e)
        {
            // Process.Start is given a URL and relies on the shell to open it in the default
            // browser.
            string professionalPageURL = helppage + "/alligator-calibration-methods";
            Process.Start(professionalPageURL);
        }
    }
}
