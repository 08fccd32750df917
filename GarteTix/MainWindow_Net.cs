/*
 * Runs the network view of the main window. It offers a math-treatment dialog whose choices go to
 * OnNetGraphPlot, and it copies the network plot or client-versus-master statistics to the
 * clipboard. Two pairs of menu handlers switch standardization flags, and the rest keeps clients
 * and user groups in the Netdg2 grid. The grid's first three columns are fixed; each later column
 * is a checkbox bound to Memships[j] of a Client2 row, so column j + 3, usergroups[j] and
 * Memships[j] must stay aligned, and grid row i is read as clients[i]. Membership is stored in
 * each group's Clients string as semicolon-separated codes, which OnNetworkOrganize reads into the
 * grid and OnClientsSave writes back.
 */
using Accord.MachineLearning;
using Accord.Statistics;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Linear;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using OxyPlot.Wpf;
using RDotNet;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Opens the math-treatment dialog with only the single-sample series (Ns == 1) to choose
        /// from. After OK, it turns the dialog's list positions back into indices into series
        /// before plotting.
        /// </summary>
        private void OnNetMathTreatment(object sender, RoutedEventArgs e)
        {
            var dialog = new Math_Treatment();
            if (EXPERT) dialog.EXPERT = true;
            var instruments = new List<string>();
            // The dialog works on names, so only series with Ns == 1 are offered, sorted
            // alphabetically. The sorted order is why positions must be mapped back later.
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Ns == 1) instruments.Add(series.ElementAt(i).Name);
            }
            dialog.liste= instruments.OrderBy(x => x).ToList();
            dialog.max = 0;
            dialog.readin();
            dialog.mySpectroscopic.IsEnabled = false;
            dialog.myScatter.IsChecked = true;
            dialog.myMTSmooth.Visibility = Visibility.Visible;
            dialog.myMTSma.IsChecked = true;
            dialog.mySmMA.Visibility = Visibility.Visible;
            dialog.myOthers.IsEnabled = false;
            if ((bool)dialog.ShowDialog())
            {
                // param[0] holds a position in the sorted liste, not in series. This loop replaces
                // it with the index of the first Ns == 1 series of that name. For example, with
                // liste ["A","B"] and series [B, A], position 1 ("B") becomes series index 0.
                if (dialog.kind == 13 || dialog.kind == 13)
                {
                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Ns == 1 && dialog.liste[dialog.param[0]] == series.ElementAt(i).Name)
                        {
                            dialog.param[0] = i; break;
                        }
                    }
                }
                // For kind 2 with param[0] == 5, param[1] is also a list position and is mapped to
                // a series index in the same way.
                if (dialog.kind == 2 && dialog.param[0] == 5)
                {
                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Ns == 1 && dialog.liste[dialog.param[1]] == series.ElementAt(i).Name)
                        {
                            dialog.param[1] = i; break;
                        }
                    }
                }
                // The last argument is passed as false for a plot started from this dialog.
                OnNetGraphPlot(dialog.kind, dialog.param, false);
            }
        }
        /// <summary>
        /// Opening the button's own context menu on a left click lets a plain button act as a
        /// drop-down of options.
        /// </summary>
        private void OnNGOptions(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (sender as Button).ContextMenu;
            cm.IsOpen = true;
        }
        private void OnNGOutput(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (sender as Button).ContextMenu;
            cm.IsOpen = true;
        }
        /// <summary>
        /// Forces a white background on the plot model before rendering, so the 1200×800 bitmap is
        /// not transparent. The model keeps the white background after the export.
        /// </summary>
        private async void OnNGOutput1(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.Clear();
            var pngExporter = new PngExporter { Width = 1200, Height = 800 };
            this.myNetGraphPlot.Model.Background = OxyPlot.OxyColors.White;
            var bitmap = pngExporter.ExportToBitmap(this.myNetGraphPlot.Model);
            System.Windows.Clipboard.SetImage(bitmap);
            OnInformation("Done copying plot to clipboard.");
        }
        /// <summary>
        /// Builds a tab-separated table that compares every selected series with a reference and
        /// puts it on the clipboard. The reference is either one selected series or, when the X
        /// selection index equals the number of series, the per-row average of all series. Each row
        /// gives RMSED, bias, SED, slope, SE and R² against that reference.
        /// </summary>
        private async void OnNGOutput2(object sender, RoutedEventArgs e)
        {
            // tt is indexed [sample i, series j]; column j belongs to NetSeries.SelectedItems[j].
            // A null result means there is nothing to export.
            var tt = OnNetGraphScatter(0, new int[] { });
            if (tt == null) return;
            System.Windows.Clipboard.Clear();
            var outp = "";
            outp = (NetSeries.SelectedItems[0] as Serie).yUnit + " data of client vs. master at data point "+nupanet.Value+ " " + wlnupanet.Text+ "\n\n";
            outp += "Master\tclient\t\tUnit\tRMSED\tbias\tSED\tslope\tSE\tR²\n";
            int ns = tt.GetLength(0);
            int nl = tt.GetLength(1);
            int pos = 0;
            outp += "\n";
            var xvalue = CB_PrePlotX.SelectedIndex;
            // With no reference chosen in CB_PrePlotX (SelectedIndex -1), nothing is copied.
            if (pos < 0 || xvalue < 0) return;
            float[] ave = new float[ns];
            float[] avel = new float[nl];
            // ave[i] is the mean of sample i across all nl series. It serves as the reference
            // value when the average is selected.
            for(int i=0;i<ns;i++)
            {
                for(int j=0;j<nl;j++)
                {
                    ave[i] += tt[i, j];
                }
            }
            for (int i = 0; i < ns; i++)
            {
                ave[i]=ave[i]/nl;
            }
            var names = new string[nl];
            // avel[j] is the sum, not the mean, of series j over all samples. Later dividing a
            // difference of sums by ns gives a mean difference.
            for (int j = 0; j < nl; j++)
            {
                for (int i = 0; i < ns; i++)
                {
                    avel[j] += tt[i, j];
                }
            } 
            float[] sd = new float[nl];

            // sd[j] accumulates the squared differences between series j and the reference, over
            // all samples. When xvalue == nl the reference is ave[i]; otherwise it is column
            // xvalue.
            if (xvalue == nl)
            {
                for (int j = 0; j < nl; j++)
                {
                    for (int i = 0; i < ns; i++)
                    {
                        sd[j] += (ave[i] - tt[i, j]) * (ave[i] - tt[i, j]);
                    }
                }
            }
            else
            {
                for (int j = 0; j < nl; j++)
                {
                    for (int i = 0; i < ns; i++)
                    {
                        sd[j] += (tt[i, xvalue] - tt[i, j]) * (tt[i, xvalue] - tt[i, j]);
                    }
                }
            }
            for (int j = 0; j < nl; j++)
            {
                double[] x = new double[ns];
                double[] y = new double[ns];
                float sl = 0;
                float r2 = 1;
                // x is the reference and y is series j, both over the same ns samples.
                for (int i = 0; i < ns; i++)
                {
                    if (xvalue == nl)
                        x[i] = ave[i];
                    else
                        x[i] = tt[i, xvalue];
                    y[i] = tt[i, j];
                }
                // vsum6 is Sxx, vsum5 is Syy and vsum8 is Sxy, the centred sums of squares and
                // products. They feed the residual standard error below.
                double vsum5 = 0;
                double vsum6 = 0;
                double vsum8 = 0;
                for (int i = 0; i < ns; i++)
                {
                    vsum5 += (y[i] - Measures.Mean(y)) * (y[i] - Measures.Mean(y));
                    vsum6 += (x[i] - Measures.Mean(x)) * (x[i] - Measures.Mean(x));
                    vsum8 += (y[i] - Measures.Mean(y)) * (x[i] - Measures.Mean(x));
                }
                var values = new string[10];
                names[j] = (NetSeries.SelectedItems[j] as Serie).Name;
                values[0] = CB_PrePlotX.SelectedValue.ToString();
                values[1] = names[j];
                values[2] = (NetSeries.SelectedItems[j] as Serie).Group;
                values[3] = "";
                // With no spread in x (vsum6 == 0), the regression and statistics are not
                // computed, and values[4] to values[9] stay null in the joined row.
                if(vsum6==0)
                {
                    
                }
                else
                {
                    var ols = new OrdinaryLeastSquares();
                    SimpleLinearRegression reg = ols.Learn(x, y);
                    // If slope or R² cannot be obtained, the error is logged and shown. sl and r2
                    // keep their starting values of 0 and 1, and the row is still written.
                    try
                    {
                        sl = (float)(reg.Slope);
                        r2 = (float)(reg.CoefficientOfDetermination(x, y));
                    }
                    catch (System.Exception ee)
                    {
                        string strr = ee.Message + "\n\n" + ee.StackTrace.ToString();
                        WriteErrorLog(strr);
                        System.Windows.MessageBox.Show(ee.GetBaseException().ToString());
                    }
                    // RMSED = sqrt(sd / ns). Example with reference x = [1,2,3] and y = [2,3,4]:
                    // sd = 3, ns = 3, RMSED = 1.
                    values[4] = Math.Round(Math.Sqrt(sd[j] / ns), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    // The bias is the mean difference from the reference. For the average
                    // reference, avel.Average() / ns is the grand mean of all data. Example above:
                    // (9 − 6) / 3 = 1.
                    if (xvalue == nl)
                        values[5] = Math.Round((avel[j] - avel.Average()) / ns, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    else
                        values[5] = Math.Round((avel[j] - avel[xvalue]) / ns, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    // SED removes the bias from RMSED: sqrt(RMSED² − bias²). Example above: sqrt(1
                    // − 1) = 0, a pure offset.
                    if (xvalue == nl)
                        values[6] = Math.Round(Math.Sqrt(sd[j] / ns - (avel[j] - avel.Average()) / ns * ((avel[j] - avel.Average()) / ns)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    else
                        values[6] = Math.Round(Math.Sqrt(sd[j] / ns - (avel[j] - avel[xvalue]) / ns * ((avel[j] - avel[xvalue]) / ns)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    values[7] = Math.Round((double)sl, 2).ToString("N2");
                    // SE is the residual standard error of y regressed on x: sqrt((Syy − Sxy²/Sxx)
                    // / (ns − 2)), so it corrects for both slope and bias. Example above: Syy =
                    // Sxx = Sxy = 2 gives 0.
                    values[8] = Math.Round(Math.Sqrt((vsum5 - vsum8 * vsum8 / vsum6) / (ns - 2)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                    values[9] = Math.Round((double)r2, 2).ToString("N3");
                }
                // The reference series compared with itself gives no information, so its row is
                // left out. With the average reference, xvalue == nl matches no j, so every series
                // is written.
                if (j != xvalue)
                    outp += string.Join("\t", values) + "\n";
            }
            outp += "\n";
            outp += "All results relative to sample set: " + CB_PrePlotX.SelectedValue.ToString();
            outp += "\n\nSE: The standard error after correction for slope AND bias.";
            System.Windows.Clipboard.SetDataObject(outp);
            OnInformation("Done copying data to clipboard.");
        }
        /// <summary>
        /// Asks for a master number, stores the answer in targetsn and turns NetGraphSTD on. The
        /// two menu items are swapped so that only the matching "off" entry can be clicked.
        /// </summary>
        private async void OnNGOptStd0(object sender, RoutedEventArgs e)
        {
            targetsn = await DialogManager.ShowInputAsync(this, "", "Enter master number for standardization:");
            NetGraphSTD = true;
            NGOpt1.IsEnabled = false;
            NGOpt2.IsEnabled = true;
        }
        private void OnNGOptStdOff(object sender, RoutedEventArgs e)
        {
            NetGraphSTD = false;
            NGOpt1.IsEnabled = true;
            NGOpt2.IsEnabled = false;
        }
        /// <summary>
        /// std_on_the_fly is switched here and in the next handler. NGOpt3 and NGOpt4 are toggled
        /// in opposite directions so that only one of the two actions is available at a time.
        /// </summary>
        private void OnNGOptStd(object sender, RoutedEventArgs e)
        {
            std_on_the_fly = true;
            NGOpt3.IsEnabled = false;
            NGOpt4.IsEnabled = true;
        }
        private void OnNGOptOffStd(object sender, RoutedEventArgs e)
        {
            std_on_the_fly = false;
            NGOpt3.IsEnabled = true;
            NGOpt4.IsEnabled = false;
        }
        /// <summary>
        /// Rebuilds the client/group grid from usergroups and clients. Any client code that appears
        /// in a group but is not in clients is added first, with an empty name and serial number.
        /// </summary>
        private void OnNetworkOrganize(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNetOrganize.Visibility = Visibility.Visible;
            myProjectDataLeft.Visibility = Visibility.Visible;
            // Removing from the end keeps the three fixed columns and drops every group column
            // added earlier. Without this, each call would add the group columns again.
            for (int i = Netdg2.Columns.Count; i > 3; i--) Netdg2.Columns.RemoveAt(i - 1);
            Netdg2.AutoGenerateColumns = false;
            for (int j = 0; j < usergroups.Count; j++)
            {
                string[] cs = usergroups[j].Clients.Split(';');
                for (int i = 0; i < cs.Length; i++)
                {
                    // Empty parts, such as the one after the trailing ';' that OnClientsSave
                    // writes, are skipped.
                    if (cs[i].Length > 0)
                    {
                        bool ad = true;
                        for (int k = 0; k < clients.Count; k++)
                        {
                            if (cs[i] == clients[k].Code) ad = false;
                        }
                        if (ad)
                        {
                            clients.Add(new Client("", cs[i],""));
                        }
                    }
                }
                // Column j is bound to Memships[j], so the group order in usergroups sets both the
                // column order and the flag index.
                var colmn = new DataGridCheckBoxColumn();
                colmn.Header = usergroups[j].Name;
                colmn.Width = 60;
                colmn.Binding = new System.Windows.Data.Binding("Memships[" + j + "]");
                Netdg2.Columns.Add(colmn);
            }
            ObservableCollection<Client2> clientRows = new ObservableCollection<Client2>();
            for (int i = 0; i < clients.Count; i++)
            {
                bool[] memberships = new bool[usergroups.Count];
                for (int j = 0; j < usergroups.Count; j++)
                {
                    // Membership is found by a substring check of the client's code within the
                    // group's Clients string. A client with an empty code is never marked as a
                    // member.
                    if (usergroups.Count > j && usergroups[j] != null && usergroups[j].Clients.Contains(clients[i].Code) && clients[i].Code.Length>0) memberships[j] = true;
                }
                clientRows.Add(new Client2(clients[i].Name,clients[i].Code1, clients[i].SN, memberships));
            }
            Netdg2.ItemsSource = clientRows;
        }
        /// <summary>
        /// The NetAddClient button adds a client with no preset code. Any other sender passes the
        /// selected value of myInstruments2 as the code, and the value "common" does nothing.
        /// </summary>
        private void OnAddClient(object sender, RoutedEventArgs e)
        {
            if (sender == NetAddClient) OnAddClient("");
            else
            {
                string inst = myInstruments2.SelectedValue.ToString();
                if (inst == "common")
                {
                }
                else
                    OnAddClient(inst);
            }
        }
        /// <summary>
        /// Asks for the name, machine code and serial number of a new client. The machine code is
        /// stored as 24 uppercase hex digits with a '.' after the first 16. A caller-supplied
        /// 24-character code is treated as hex and shown to the user in Base64 form, and that field
        /// is locked.
        /// </summary>
        private void OnAddClient(string code)
        {
            var inputdialog = new Question();
            inputdialog.SkipLbL.Content = "Name";
            inputdialog.mySkip.Visibility = Visibility.Hidden;
            inputdialog.myName.Visibility = Visibility.Visible;
            inputdialog.StartLbL.Content = "Machine Code";
            inputdialog.myStart.Visibility = Visibility.Hidden;
            inputdialog.myID.Visibility = Visibility.Visible;
            inputdialog.GroupLbL.Content = "Instrument sn";
            inputdialog.GroupLbL.Visibility = Visibility.Visible;
            inputdialog.myGroup.Visibility = Visibility.Visible;
            inputdialog.Title = "New client to add";
            // The 24 hex digits are converted in pairs into 12 bytes and then to Base64. After OK,
            // the Base64 is converted back to hex, so the stored code is the input uppercased with
            // the dot inserted.
            if (code.Length == 24)
            {
                byte[] raw = new byte[12];
                for (int j = 0; j < 8; j += 1)
                {
                    raw[j] = Convert.ToByte(code.Substring(2 * j, 2), 16);
                }
                for (int j = 8; j < 12; j += 1)
                {
                    raw[j] = Convert.ToByte(code.Substring(2 * j, 2), 16);
                }
                inputdialog.myID.Text = Convert.ToBase64String(raw);
                inputdialog.myID.IsEnabled = false;
            }
            else if (code.Length > 10)
            {
                DialogManager.ShowMessageAsync(this, "Warning", "Client exists already registered.", MessageDialogStyle.Affirmative, null);
                return; 
            }
            if ((bool)inputdialog.ShowDialog())
            {
                if (inputdialog.myName.Text.Contains(",") || inputdialog.myName.Text.Contains(";") || inputdialog.myName.Text.Contains("."))
                {
                    OnError("Characters ',;.' are not allowed in name.");
                    return;
                }
                if (inputdialog.myID.Text.Contains(","))
                {
                    OnError("Wrong machine code.");
                    return;
                }
                if (inputdialog.myGroup.Text.Contains(","))
                {
                    OnError("Character ',' is not allowed in serial number.");
                    return;
                }
                var mcode = inputdialog.myID.Text;
                // A code that already contains '.' is kept exactly as typed. Any other code must
                // be valid Base64 of at least 12 bytes.
                if(!inputdialog.myID.Text.Contains("."))
                {
                    byte[] data = null;
                    try
                    {
                        data = Convert.FromBase64String(inputdialog.myID.Text.Trim());
                    }
                    catch (System.Exception ee)
                    {
                        string strr = ee.Message + "\n\n" + ee.StackTrace.ToString();
                        WriteErrorLog(strr);
                        OnInformation("No valid machine code.");
                        return;
                    }
                    var hex = new StringBuilder();
                    foreach (byte b in data)
                        hex.Append(b.ToString("X2"));
                    if (hex.Length < 24)
                    {
                        OnInformation("No valid machine code.");
                        return;
                    }
                    // The dot goes after 16 hex digits, which is 8 bytes. 12 bytes give 24 digits
                    // plus the dot, so a valid code has at least 25 characters.
                    hex.Insert(16, ".");
                    mcode = hex.ToString();
                    if (mcode.Length < 25)
                    {
                        OnInformation("No valid machine code.");
                        return;
                    }
                }
                // A duplicate is found by comparing the converted code with Code, or the raw text
                // with Code1. On a duplicate, a warning is shown and nothing is added.
                foreach (Client cl in clients)
                {
                    if (mcode == cl.Code || inputdialog.myID.Text==cl.Code1)
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Client exists already registered as " + cl.Name, MessageDialogStyle.Affirmative, null);
                        return;
                    }
                }
                var d = new Client(inputdialog.myName.Text, mcode, inputdialog.myGroup.Text);
                clients.Add(d);
                // The grid is rebuilt from clients so that the new client appears as a row.
                OnNetworkOrganize(null, null);
            }
        }
        /// <summary>
        /// Removes one client after a yes/no question in which "no" has the focus by default. The
        /// selected row is matched to a client by name and Code1, and only the first match is
        /// removed.
        /// </summary>
        private async void OnRemoveClient(object sender, RoutedEventArgs e)
        {
            if (!(Netdg2.SelectedItem is Client2))
                return;
            if (Netdg2.SelectedItems.Count > 1)
            {
                MessageBox.Show("Please select only one entry for deletion.");
                return;
            }
            Client2 cl = Netdg2.SelectedItem as Client2;
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "yes",
                NegativeButtonText = "no",
                DefaultButtonFocus = MessageDialogResult.Negative
            };
            // The grid is rebuilt even if no client matched or the user answered no.
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients[i].Code1 == cl.Code && clients[i].Name == cl.Name)
                {
                    MessageDialogResult ans = await DialogManager.ShowMessageAsync(this, "Question", "Shall the client with the name '" + cl.Name + "' and machine code '" + cl.Code + "' be removed from the list?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (ans != MessageDialogResult.Affirmative)
                    {
                        break;
                    }
                    clients.Remove(clients[i]);
                    break;
                }
            }
            OnNetworkOrganize(null, null);
        }
        /// <summary>
        /// Edits the client that matches the selected row by name and Code1. The new code goes
        /// through the same conversion as when adding, and the client at the same index is
        /// replaced.
        /// </summary>
        private void OnChangeClient(object sender, RoutedEventArgs e)
        {
            if (!(Netdg2.SelectedItem is Client2))
                return;
            if (Netdg2.SelectedItems.Count > 1)
            {
                MessageBox.Show("Please select only one entry for editing.");
                return;
            }
            Client2 cl = Netdg2.SelectedItem as Client2;
            int ix = -1;
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients.ElementAt(i).Name == cl.Name && clients.ElementAt(i).Code1 == cl.Code)
                {
                    ix = i; break;
                }
            }
            // If no client matches the selected row, nothing is changed.
            if (ix < 0) return;
            var inputdialog = new Question();
            inputdialog.SkipLbL.Content = "Name";
            inputdialog.mySkip.Visibility = Visibility.Hidden;
            inputdialog.myName.Visibility = Visibility.Visible;
            inputdialog.myName.Text = cl.Name;
            inputdialog.StartLbL.Content = "Machine Code";
            inputdialog.myStart.Visibility = Visibility.Hidden;
            inputdialog.myID.Visibility = Visibility.Visible;
            inputdialog.myID.Text = cl.Code;
            inputdialog.GroupLbL.Content = "Instrument sn";
            inputdialog.GroupLbL.Visibility = Visibility.Visible;
            inputdialog.myGroup.Visibility = Visibility.Visible;
            inputdialog.myGroup.Text = cl.SN;
            inputdialog.Title = "Edit client's data";
            if ((bool)inputdialog.ShowDialog())
            {
                if (inputdialog.myName.Text.Contains(","))
                {
                    OnError("Character ',' in Name not allowed.");
                    return;
                }
                if (inputdialog.myID.Text.Contains(","))
                {
                    OnError("Wrong machine code.");
                    return;
                }
                if (inputdialog.myGroup.Text.Contains(","))
                {
                    OnError("Character ',' in serial number not allowed.");
                    return;
                }
                var mcode = inputdialog.myID.Text;
                if (!inputdialog.myID.Text.Contains("."))
                {
                    byte[] data = null;
                    try
                    {
                        data = Convert.FromBase64String(inputdialog.myID.Text.Trim());
                    }
                    catch (FormatException)
                    {
                        OnInformation("No valid machine code.");
                        return;
                    }
                    var hex = new StringBuilder();
                    foreach (byte b in data)
                        hex.Append(b.ToString("X2"));
                    if (hex.Length < 24)
                    {
                        OnInformation("No valid machine code.");
                        return;
                    }
                    hex.Insert(16, ".");
                    mcode = hex.ToString();
                    if (mcode.Length < 25)
                    {
                        OnInformation("No valid machine code.");
                        return;
                    }
                }
                var d = new Client(inputdialog.myName.Text, mcode, inputdialog.myGroup.Text);
                clients[ix]= d;
                OnNetworkOrganize(null, null);
            }
        }
        /// <summary>
        /// Adds a group with an empty member list. It also adds a checkbox column and one extra
        /// false flag to every row, so the grid shows the group without a full rebuild.
        /// </summary>
        private void OnAddUserGroup(object sender, RoutedEventArgs e)
        {
            var inputdialog = new Question();
            inputdialog.Title = "Enter name of new group";
            inputdialog.SkipLbL.Content = "Name";
            inputdialog.mySkip.Visibility = Visibility.Hidden;
            inputdialog.myName.Visibility = Visibility.Visible;
            inputdialog.StartLbL.Content = "Machine Code"; inputdialog.StartLbL.Visibility = Visibility.Hidden;
            inputdialog.myStart.Visibility = Visibility.Hidden;
            inputdialog.myID.Visibility = Visibility.Hidden;
            inputdialog.GroupLbL.Content = "Instrument sn";
            inputdialog.GroupLbL.Visibility = Visibility.Hidden;
            inputdialog.myGroup.Visibility = Visibility.Hidden;
            if ((bool)inputdialog.ShowDialog())
            {
                // A name needs at least 3 characters and must not contain "free" in any letter
                // case or a comma.
                if (inputdialog.myName.Text.Length < 3)
                {
                    OnError("Group name needs to be longer than 2 characters.");
                    return;
                }
                if (inputdialog.myName.Text.ToLower().Contains("free"))
                {
                    OnError("Group name may not incldue the term 'free'.");
                    return;
                }
                if (inputdialog.myName.Text.Contains(","))
                {
                    OnError("Character ',' in group name not allowed.");
                    return;
                }
                var colmn= new DataGridCheckBoxColumn();
                colmn.Header = inputdialog.myName.Text;
                colmn.Width = 60;
                // usergroups.Count, read before the group is added, equals the new group's index.
                // This keeps the column bound to the flag the new group will own.
                colmn.Binding = new System.Windows.Data.Binding("Memships[" + usergroups.Count + "]");
                Netdg2.Columns.Add(colmn);
                ObservableCollection<Client2> clientRows = new ObservableCollection<Client2>();
                // Rows are taken by client index, which assumes the grid holds exactly one row per
                // client in the same order. Each row's Memships array is copied into one that is
                // one element longer, and the new last flag is false.
                for (int i=0;i<clients.Count;i++)
                {
                    if(Netdg2.Items[i] is Client2)
                    {
                        bool[] old = (Netdg2.Items[i] as Client2).Memships;
                        (Netdg2.Items[i] as Client2).Memships = new bool[old.Length + 1];
                        for(int j=0;j<old.Length;j++)
                        {
                            (Netdg2.Items[i] as Client2).Memships[j] = old[j];
                        }
                    }
                    clientRows.Add(Netdg2.Items[i] as Client2);
                }
                Netdg2.AutoGenerateColumns = false;
                // Setting ItemsSource to null and back makes the grid read the new column and the
                // longer arrays.
                Netdg2.ItemsSource = null;
                Netdg2.ItemsSource = clientRows;
                UserGroup a = new UserGroup(inputdialog.myName.Text,"");
                usergroups.Add(a);
            }
        }
        private void OnRemoveUserGroup(object sender, RoutedEventArgs e)
        {
            var names = new List<string>();
            for (int i = 0; i < usergroups.Count; i++)
            {
                names.Add(usergroups[i].Name);
            }
            // With no groups there is nothing to choose, so no dialog is shown.
            if (names.Count == 0) return;
            var inputdialog = new Question();
            inputdialog.Title = "Select a group to remove";
            inputdialog.SkipLbL.Content = "Name";
            inputdialog.mySkip.Visibility = Visibility.Hidden;
            inputdialog.myNames.Visibility = Visibility.Visible;
            inputdialog.myNames.ItemsSource = names;
            inputdialog.StartLbL.Content = "New name";
            inputdialog.StartLbL.Visibility = Visibility.Hidden;
            inputdialog.myStart.Visibility = Visibility.Hidden;
            inputdialog.myID.Visibility = Visibility.Hidden;
            inputdialog.GroupLbL.Content = "Instrument sn";
            inputdialog.GroupLbL.Visibility = Visibility.Hidden;
            inputdialog.myGroup.Visibility = Visibility.Hidden;
            if ((bool)inputdialog.ShowDialog())
            {
                // The group and its grid column are removed at the same index. The + 3 skips the
                // fixed columns. Each row drops the group's flag and the later columns are bound
                // one index lower, so group j keeps column j + 3 and Memships[j].
                int r = inputdialog.myNames.SelectedIndex;
                usergroups.RemoveAt(r);
                Netdg2.Columns.RemoveAt(r + 3);
                foreach (Client2 row in Netdg2.Items.OfType<Client2>())
                    row.Memships = row.Memships.Where((m, j) => j != r).ToArray();
                for (int j = r; j < usergroups.Count; j++)
                    (Netdg2.Columns[j + 3] as DataGridCheckBoxColumn).Binding = new System.Windows.Data.Binding("Memships[" + j + "]");
                // Resetting ItemsSource makes the grid rebind its rows to the shifted columns.
                var rows = Netdg2.ItemsSource;
                Netdg2.ItemsSource = null;
                Netdg2.ItemsSource = rows;
            }
        }
        /// <summary>
        /// Renames a group. The new name is read from the myID field, which is shown for this
        /// dialog, and the header of column index + 3 is updated to match.
        /// </summary>
        private void OnChangeUserGroup(object sender, RoutedEventArgs e)
        {
            var names = new List<string>();
            for (int i = 0; i < usergroups.Count; i++)
            {
                names.Add(usergroups[i].Name);
            }
            if (names.Count == 0) return;
            var inputdialog = new Question();
            inputdialog.Title = "Select a group and enter new name";
            inputdialog.SkipLbL.Content = "Name";
            inputdialog.mySkip.Visibility = Visibility.Hidden;
            inputdialog.myNames.Visibility = Visibility.Visible;
            inputdialog.myNames.ItemsSource = names;
            inputdialog.StartLbL.Content = "New name";
            inputdialog.myStart.Visibility = Visibility.Hidden;
            inputdialog.myID.Visibility = Visibility.Visible;
            inputdialog.GroupLbL.Content = "Instrument sn";
            inputdialog.GroupLbL.Visibility = Visibility.Hidden;
            inputdialog.myGroup.Visibility = Visibility.Hidden;
            if ((bool)inputdialog.ShowDialog())
            {
                if (inputdialog.myID.Text.Contains(","))
                {
                    OnError("Character ',' in group name not allowed.");
                    return;
                }
                if (inputdialog.myID.Text == "")
                {
                    OnError("Emtpy group name not allowed.");
                    return;
                }
                usergroups[inputdialog.myNames.SelectedIndex].Name = inputdialog.myID.Text;
                Netdg2.Columns[inputdialog.myNames.SelectedIndex + 3].Header = inputdialog.myID.Text;
            }
        }
        /// <summary>
        /// Writes the grid's checkboxes back into each group's Clients string as codes that each
        /// end in ';'. For example, checked clients with codes A and B give "A;B;", which
        /// OnNetworkOrganize splits again. Grid row j is taken as clients[j], so the rows must be
        /// in client order.
        /// </summary>
        private void OnClientsSave(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < usergroups.Count; i++)
            {
                string gp = "";
                for (int j = 0; j < clients.Count; j++)
                {
                    if ((Netdg2.Items[j] as Client2).Memships[i]) gp = gp + clients[j].Code + ";";
                }
                usergroups[i].Clients = gp;
            }
        }
    }
}
