/*
 * Shows a grid of rows held in slistt, each read as a string array whose element 1 is a type code,
 * and lets the user pick the one or several mode before confirming. The caller fills slistt and
 * error and then calls display. display binds the grid and enables the Close control only when a
 * PLS row exists and error is zero, and the one option only when a PCA row exists. Several_Checked
 * rewrites the true/false flags at elements 3, 4 and 5 for the chosen mode and rebinds the grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Collections.ObjectModel;

namespace GarteTix
{
    public partial class ISIExport_Questions : MahApps.Metro.Controls.MetroWindow
    {
        public string sMachine = "";
        public DateTime dt = DateTime.Now;
        public ObservableCollection<Client> clients = null;
        public List<string> sMachinesD = new List<string>();
        /// <summary>
        /// Every entry is cast to string[] and indexed up to element 5, so each needs at least six
        /// elements; a non-array entry casts to null and the indexing then throws.
        /// </summary>
        public List<Object> slistt = new List<object>();
        /// <summary>
        /// Any value above zero keeps the Close control disabled in display, even when a PLS row
        /// exists.
        /// </summary>
        public int error = 0;
        public bool encrypt = false;
        public bool importfile = false;

        public ISIExport_Questions()
        {
            InitializeComponent();
        }

        public void display()
        {
            // Setting ItemsSource to null first makes the grid rebuild its rows even though the
            // same list object is assigned again.
            Models.ItemsSource = null;
            Models.AutoGenerateColumns = false;
            Models.ItemsSource = slistt;
            Close.IsEnabled = false;
            one.IsEnabled = false;
            one.IsChecked = true;
            bool exists = false;
            bool exists2 = false;
            for (int i = 0; i < slistt.Count; i++)
            {
                if ((slistt.ElementAt(i) as string[])[1] == "PLS")
                {
                    exists = true;
                }
                if ((slistt.ElementAt(i) as string[])[1] == "PCA")
                {
                    exists2 = true;
                }
            }
            if (exists) Close.IsEnabled = true;
            // With no PCA row, one stays disabled and several is checked instead.
            if (exists2) one.IsEnabled = true; else several.IsChecked = true;
            if (error > 0) Close.IsEnabled = false;
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null) tb.SelectAll();
        }

        private void Several_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves both radio buttons and tells them apart by control Name.
            if ((sender as RadioButton).Name == "several") 
            {
                for (int i = 0; i < slistt.Count; i++)
                {
                    if ((slistt.ElementAt(i) as string[])[1] == "PLS")
                    {
                        (slistt[i] as string[])[3] = "false";
                        (slistt[i] as string[])[5] = "true";
                    }
                    if ((slistt.ElementAt(i) as string[])[1] == "PCA")
                    {
                        (slistt[i] as string[])[4] = "false";
                        (slistt[i] as string[])[5] = "false";
                    }
                }
                // The flags live in plain arrays that raise no change notification, so the grid is
                // rebound to show the new values.
                Models.ItemsSource = null;
                Models.AutoGenerateColumns = false;
                Models.ItemsSource = slistt;
            }
            if ((sender as RadioButton).Name == "one")
            {
                bool first = true;
                for (int i = 0; i < slistt.Count; i++)
                {
                    if ((slistt.ElementAt(i) as string[])[1] == "PLS")
                    {
                        (slistt[i] as string[])[3] = "true";
                        (slistt[i] as string[])[5] = "false";
                    }
                    if ((slistt.ElementAt(i) as string[])[1] == "PCA")
                    {
                        // Only the first PCA row gets element 4 set to true, and later PCA rows
                        // keep their element 4. For rows PCA, PLS, PCA, the third row's element 4
                        // is left unchanged.
                        if (first) (slistt[i] as string[])[4] = "true";
                        (slistt[i] as string[])[5] = "false";
                        first = false;
                    }
                }
                Models.ItemsSource = null;
                Models.AutoGenerateColumns = false;
                Models.ItemsSource = slistt;
            }
        }

    }
}
