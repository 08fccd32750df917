/*
 * Event handlers on the main window that export the active PLS model, rename model variables, and
 * adjust bias and slope. The export handlers read the shared aktiveplsmodel and the separator
 * field. They write plots to PNG files under pathname, or write separator-delimited tables to the
 * clipboard. A null UID marks a model imported from an ISI file; most handlers refuse such models,
 * and the b-vector export writes only its first factor. Variable renaming gathers the selected
 * models from each visible model tab, checks that their names agree, edits them in a
 * ParameterNames dialog and writes them back. Corrections walk the selected PLS models with one
 * dialog each and log every change to history.
 */
using HelixToolkit.Wpf;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using PlotDLL;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Threading;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Writes each plot as a PNG named
        /// pathname\Model-&lt;name&gt;-&lt;kind&gt;-&lt;timestamp&gt;.png. DateTime.Now is read
        /// again for every file, so files from one click can carry different seconds if the export
        /// crosses a second boundary.
        /// </summary>
        private void OnPLSModelPlotOut(object sender, EventArgs e)
        {
            // A null UID is the marker for a model imported from an ISI file, and no plots are
            // exported for it.
            if (aktiveplsmodel.UID == null)
            {
                OnInformation("Available for Alligator models only. \nNot supported for models imported from ISI files.");
                return;
            }

            // The file name part comes from the row selected in myModelData, not from
            // aktiveplsmodel.
            string popo = (myModelData.SelectedItem as PLSModel).Name;
            // One exporter serves every plot, so all images are 800 by 800 pixels.
            OxyPlot.Wpf.PngExporter png = new OxyPlot.Wpf.PngExporter { Width = 800, Height = 800 };
            png.ExportToFile(myPLSXyPlot.Model, pathname + "\\Model-" + popo + "-xy-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            png.ExportToFile(myPLSXePlot.Model, pathname + "\\Model-" + popo + "-xe-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            // DisplayOutlier is read as bit flags: x % 16 >= 8 tests the 8 bit. For example, 24
            // gives 24 % 16 = 8, so the le plot is written; 16 gives 0, so it is not.
            if (defaults.ElementAt<Defaults>(0).DisplayOutlier % 16 >= 8)
                png.ExportToFile(myPLSlePlot.Model, pathname + "\\Model-" + popo + "-le-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            // The lx plot needs both the 8 and the 16 bit. With 24, 24 % 32 = 24 >= 16, so it is
            // written; with 16 alone the first test already fails.
            if (defaults.ElementAt<Defaults>(0).DisplayOutlier % 16 >= 8 && defaults.ElementAt<Defaults>(0).DisplayOutlier % 32 >= 16)
                png.ExportToFile(myPLSlXPlot.Model, pathname + "\\Model-" + popo + "-lx-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            // The factor plot and the b-vector plot are written whatever the outlier flags are.
            png.ExportToFile(myPLSFactorGraph.Model, pathname + "\\Model-" + popo + "-FactorPlot-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            png.ExportToFile(myBData.Model, pathname + "\\Model-" + popo + "-bvector-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            OnInformation("Saving model plots for constituent '" + popo + "' to files finished.\r\nCheck folder: '" + pathname + "'.");
        }

        /// <summary>
        /// Builds a tab-like table of regression coefficients. The header row lists wavelengths,
        /// then a "selected" row follows, and for models with a UID one numbered row per factor.
        /// Each row starts with B0 and then the B entries.
        /// </summary>
        private void OnPLSModelBOut(object sender, EventArgs e)
        {
            // The clipboard is emptied first, so a failure while building the text leaves it empty
            // rather than holding stale data.
            System.Windows.Clipboard.Clear();

            string ausg = separator + " b Vector " + separator + " Wavelength [nm] \nFactor " + separator + " B0";
            // Wavelengths lie on an even grid, Sw + i*(Ew-Sw)/(Nw-1), and only points whose Oi
            // flag is exactly 1.0 get a header column. For example, Sw=1000, Ew=1100 and Nw=51
            // give a 2 nm step, so i=10 prints 1020.
            for (int i = 0; i < aktiveplsmodel.Nw; i++)
                if (aktiveplsmodel.Oi[i] == 1.0)
                    ausg = ausg + separator + (aktiveplsmodel.Sw + i * (aktiveplsmodel.Ew - aktiveplsmodel.Sw) / (aktiveplsmodel.Nw - 1)).ToString();
            // ISI-imported models have no factor choice here, so the coefficients of factors[0]
            // are used as the selected row and no per-factor rows follow.
            if (aktiveplsmodel.UID == null)
            {
                ausg = ausg + "\nselected" + separator+ aktiveplsmodel.factors[0].B0.ToString();
                for (int i = 0; i < aktiveplsmodel.factors[0].B.Length; i++)
                    ausg = ausg + separator + aktiveplsmodel.factors[0].B.ElementAt(i).ToString();
                ausg = ausg + "\n";
            }
            else
            {
                // Factor is 1-based, so Factor 3 reads factors[2]. This row repeats the
                // coefficients of the factor count chosen for the model.
                ausg = ausg + "\nselected" + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(aktiveplsmodel.Factor - 1).B0.ToString();
                for (int i = 0; i < aktiveplsmodel.factors.ElementAt<PLSFactor>(aktiveplsmodel.Factor - 1).B.Length; i++)
                    ausg = ausg + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(aktiveplsmodel.Factor - 1).B.ElementAt(i).ToString();

                ausg = ausg + "\n";

                // Rows are numbered 1..Count so that they match the 1-based Factor value used
                // above.
                for (int i = 0; i < aktiveplsmodel.factors.Count; i++)
                {
                    ausg = ausg + "\n" + (i + 1).ToString() + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(i).B0.ToString();
                    for (int j = 0; j < aktiveplsmodel.factors.ElementAt<PLSFactor>(i).B.Length; j++)
                        ausg = ausg + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(i).B.ElementAt(j).ToString();
                }
            }
            // The whole table is placed on the clipboard as one string with "\n" line breaks.
            System.Windows.Clipboard.SetDataObject(ausg);
            OnInformation("Saving b vectors to clipboard finished.");
        }

        /// <summary>
        /// Copies the loadings table: a header row of included wavelengths, then one row per
        /// factor, numbered from 1, holding that factor's Loadings array.
        /// </summary>
        private void OnPLSModelLoadingsOut(object sender, EventArgs e)
        {
            // The clipboard is cleared before the UID check, so refusing an ISI model still leaves
            // the clipboard empty.
            System.Windows.Clipboard.Clear();

            if (aktiveplsmodel.UID == null)
            {
                OnInformation("Available for Alligator models only. \nNot supported for models imported from ISI files.");
                return;
            }

            string ausg = "Loadings" + separator + "Wavelength [nm]\nFactor";
            // Uses the same even wavelength grid and Oi filter as the b-vector export.
            for (int i = 0; i < aktiveplsmodel.Nw; i++)
                if (aktiveplsmodel.Oi[i] == 1.0)
                    ausg = ausg + separator + (aktiveplsmodel.Sw + i * (aktiveplsmodel.Ew - aktiveplsmodel.Sw) / (aktiveplsmodel.Nw - 1)).ToString();
            for (int i = 0; i < aktiveplsmodel.factors.Count; i++)
            {
                ausg = ausg + "\n" + (i + 1).ToString();
                for (int j = 0; j < aktiveplsmodel.factors.ElementAt<PLSFactor>(i).Loadings.Length; j++)
                    ausg = ausg + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(i).Loadings.ElementAt<double>(j).ToString();
            }

            System.Windows.Clipboard.SetDataObject(ausg);
            OnInformation("Saving loadings to clipboard finished.");
        }

        /// <summary>
        /// Copies a sample-by-factor score table: columns are factor numbers 1..Count, and each row
        /// starts with a sample name.
        /// </summary>
        private void OnPLSModelScoresOut(object sender, EventArgs e)
        {
            // Cleared before the UID check, as in the loadings export.
            System.Windows.Clipboard.Clear();

            if (aktiveplsmodel.UID == null)
            {
                OnInformation("Available for Alligator models only. \nNot supported for models imported from ISI files.");
                return;
            }

            string ausg = "Scores" + separator + "Factor\nSample";
            for (int i = 0; i < aktiveplsmodel.factors.Count; i++)
                ausg = ausg + separator + (i + 1).ToString();
            for (int i = 0; i < aktiveplsmodel.samples.Count; i++)
            {
                ausg = ausg + "\n" + aktiveplsmodel.samples.ElementAt<PCASample>(i).Name;
                for (int j = 0; j < aktiveplsmodel.factors.Count; j++)
                    ausg = ausg + separator + aktiveplsmodel.factors.ElementAt<PLSFactor>(j).Scores.ElementAt<double>(i).ToString();
            }
            System.Windows.Clipboard.SetDataObject(ausg);
            OnInformation("Saving scores to clipboard finished.");
        }

        /// <summary>
        /// Collects the variable names of the selected models on every visible model tab into one
        /// editable list. After the dialog is confirmed, it writes the edited names back into those
        /// models by position.
        /// </summary>
        private void OnPLSVariables(object sender, EventArgs e)
        {
            ParameterNames ModDetails = new ParameterNames();
            // Columns are not generated from Constituent2; the dialog's own column setup, run in
            // OnDisplay, decides what is shown.
            ModDetails.Grid.AutoGenerateColumns = false;

            // Rows from every visible tab are appended to this single list, each block numbered
            // again from 1.
            ObservableCollection<Constituent2> newList = new ObservableCollection<Constituent2>();
            ObservableCollection<PLSModel> items1 = new ObservableCollection<PLSModel>();
            // A tab's selection counts only while that tab is visible, so hidden tabs contribute
            // no models and no rows.
            if (myModelData != null && TabControl_PLSs.Visibility == Visibility.Visible)
            {
                foreach (PLSModel model1 in myModelData.SelectedItems)
                {
                    items1.Add(model1);
                }
                if (items1.Count > 1)
                {
                    // Every further selected model must have the same variable count and, by
                    // ordinal string equality, the same name at each position as the first one.
                    // Any difference ends the handler without opening the dialog.
                    bool same = true;
                    for (int v = 0; v < items1[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items1.Count; j++)
                        {
                            // The length test comes before indexing Variables[v], so a model with
                            // fewer names is rejected instead of being indexed past its end.
                            if (items1[0].Variables.Length != items1[j].Variables.Length) same = false;
                            else if (items1[0].Variables[v] != items1[j].Variables[v] ||
                                (NotCaseSensitive && items1[0].Variables[v].ToLower() != items1[j].Variables[v].ToLower())) same = false;
                        }
                        // Stops at the first position with a mismatch; later positions cannot
                        // change the result.
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                // The names of the first selected model stand for the whole group, since the check
                // above made them equal. Each row gets a 1-based number, an empty second string
                // and three false flags.
                if (items1.Count > 0)
                    for (int v = 0; v < items1[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items1[0].Variables[v], "", false, false, false));
            }
            // MLR models go through the same collect, compare and list steps as the PLS block.
            ObservableCollection<MLRModel> items2 = new ObservableCollection<MLRModel>();
            if (myMLRModelList != null && TabControl_MLRs.Visibility == Visibility.Visible)
            {
                foreach (MLRModel model1 in myMLRModelList.SelectedItems)
                {
                    items2.Add(model1);
                }
                if (items2.Count > 1)
                {
                    bool same = true;
                    for (int v = 0; v < items2[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items2.Count; j++)
                        {
                            if (items2[0].Variables.Length != items2[j].Variables.Length) same = false;
                            else if (items2[0].Variables[v] != items2[j].Variables[v] ||
                                (NotCaseSensitive && items2[0].Variables[v].ToLower() != items2[j].Variables[v].ToLower())) same = false;
                        }
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                if (items2.Count > 0)
                    for (int v = 0; v < items2[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items2[0].Variables[v], "", false, false, false));
            }
            // LOCAL models follow the same pattern, using their own grid and tab.
            ObservableCollection<LOCALModel> items3 = new ObservableCollection<LOCALModel>();
            if (myLOCALModelList != null && TabControl_LOCALs.Visibility == Visibility.Visible)
            {
                foreach (LOCALModel model1 in myLOCALModelList.SelectedItems)
                {
                    items3.Add(model1);
                }
                if (items3.Count > 1)
                {
                    bool same = true;
                    for (int v = 0; v < items3[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items3.Count; j++)
                        {
                            if (items3[0].Variables.Length != items3[j].Variables.Length) same = false;
                            else if (items3[0].Variables[v] != items3[j].Variables[v] ||
                                (NotCaseSensitive && items3[0].Variables[v].ToLower() != items3[j].Variables[v].ToLower())) same = false;
                        }
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                if (items3.Count > 0)
                    for (int v = 0; v < items3[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items3[0].Variables[v], "", false, false, false));
            }
            // SVM models follow the same pattern.
            ObservableCollection<SVMModel> items4 = new ObservableCollection<SVMModel>();
            if (mySVMModelList != null && TabControl_SVMs.Visibility == Visibility.Visible)
            {
                foreach (SVMModel model1 in mySVMModelList.SelectedItems)
                {
                    items4.Add(model1);
                }
                if (items4.Count > 1)
                {
                    bool same = true;
                    for (int v = 0; v < items4[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items4.Count; j++)
                        {
                            if (items4[0].Variables.Length != items4[j].Variables.Length) same = false;
                            else if (items4[0].Variables[v] != items4[j].Variables[v] ||
                                (NotCaseSensitive && items4[0].Variables[v].ToLower() != items4[j].Variables[v].ToLower())) same = false;
                        }
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                if (items4.Count > 0)
                    for (int v = 0; v < items4[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items4[0].Variables[v], "", false, false, false));
            }
            // ANN models follow the same pattern.
            ObservableCollection<ANNModel> items5 = new ObservableCollection<ANNModel>();
            if (myANNModelList != null && TabControl_ANNs.Visibility == Visibility.Visible)
            {
                foreach (ANNModel model1 in myANNModelList.SelectedItems)
                {
                    items5.Add(model1);
                }
                if (items5.Count > 1)
                {
                    bool same = true;
                    for (int v = 0; v < items5[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items5.Count; j++)
                        {
                            if (items5[0].Variables.Length != items5[j].Variables.Length) same = false;
                            else if (items5[0].Variables[v] != items5[j].Variables[v] ||
                                (NotCaseSensitive && items5[0].Variables[v].ToLower() != items5[j].Variables[v].ToLower())) same = false;
                        }
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                if (items5.Count > 0)
                    for (int v = 0; v < items5[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items5[0].Variables[v], "", false, false, false));
            }
            // PCA models follow the same pattern.
            ObservableCollection<PCAModel> items6 = new ObservableCollection<PCAModel>();
            if (myPCAModelList != null && TabControl_PCAs.Visibility == Visibility.Visible)
            {
                foreach (PCAModel model1 in myPCAModelList.SelectedItems)
                {
                    items6.Add(model1);
                }
                if (items6.Count > 1)
                {
                    bool same = true;
                    for (int v = 0; v < items6[0].Variables.Length; v++)
                    {
                        for (int j = 1; j < items6.Count; j++)
                        {
                            if (items6[0].Variables.Length != items6[j].Variables.Length) same = false;
                            else if (items6[0].Variables[v] != items6[j].Variables[v] ||
                                (NotCaseSensitive && items6[0].Variables[v].ToLower() != items6[j].Variables[v].ToLower())) same = false;
                        }
                        if (!same) { break; }
                    }
                    if (!same)
                    {
                        OnInformation("Number of independend variables in the selected models deviate or names are different.\nSelect a single model to modify names only!");
                        return;
                    }
                }
                if (items6.Count > 0)
                    for (int v = 0; v < items6[0].Variables.Length; v++)
                        newList.Add(new Constituent2(v + 1, items6[0].Variables[v], "", false, false, false));
            }

            // The list stays empty when no visible tab has a selection, or when the selected
            // models carry no variables.
            if (newList.Count == 0)
            {
                OnInformation("No model selected.");
                return;
            }

            ModDetails.Grid.ItemsSource = newList;
            // The variables flag is set before OnDisplay, so the dialog prepares itself for
            // variable names rather than another kind of parameter list.
            ModDetails.variables = true;
            ModDetails.OnDisplay();
            // Names are written back only when the dialog returns true; closing or cancelling
            // leaves every model unchanged.
            if (ModDetails.ShowDialog() == true)
            {
                // Reads back the collection that was assigned to the grid above and takes each
                // row's Name property as the new variable name.
                ObservableCollection<Constituent2> newnewList = ModDetails.Grid.ItemsSource as ObservableCollection<Constituent2>;
                // Each model in the group receives the names by position. The loop bound comes
                // from the first model, whose length the check above made equal for all models in
                // the group.
                for (int u = 0; u < items1.Count; u++)
                {
                    for (int v = 0; v < items1[0].Variables.Length; v++)
                    {
                        items1[u].Variables[v] = newnewList[v].Name;
                    }
                }
                // The same write-back for the MLR group, reading newnewList from index 0.
                for (int u = 0; u < items2.Count; u++)
                {
                    for (int v = 0; v < items2[0].Variables.Length; v++)
                    {
                        items2[u].Variables[v] = newnewList[v].Name;
                    }
                }
                for (int u = 0; u < items3.Count; u++)
                {
                    for (int v = 0; v < items3[0].Variables.Length; v++)
                    {
                        items3[u].Variables[v] = newnewList[v].Name;
                    }
                }
                for (int u = 0; u < items4.Count; u++)
                {
                    for (int v = 0; v < items4[0].Variables.Length; v++)
                    {
                        items4[u].Variables[v] = newnewList[v].Name;
                    }
                }
                for (int u = 0; u < items5.Count; u++)
                {
                    for (int v = 0; v < items5[0].Variables.Length; v++)
                    {
                        items5[u].Variables[v] = newnewList[v].Name;
                    }
                }
                // The PCA group is the last one written back.
                for (int u = 0; u < items6.Count; u++)
                {
                    for (int v = 0; v < items6[0].Variables.Length; v++)
                    {
                        items6[u].Variables[v] = newnewList[v].Name;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user adjust the bias and slope of each selected PLS model in turn. Each
        /// accepted, non-neutral change clears the model's Validated text and adds a history
        /// message.
        /// </summary>
        private void OnPLSModelCorrection(object sender, EventArgs e)
        {
            ObservableCollection<PLSModel> items = new ObservableCollection<PLSModel>();
            foreach (PLSModel model1 in myModelData.SelectedItems)
            {
                items.Add(model1);
            }
            for (int u = 0; u < items.Count; u++)
            {
                // A new dialog is built for each model, so cancelling one model's dialog skips
                // only that model.
                BSQuestion BSquestion = new BSQuestion();
                BSquestion.Title = "Enter bias and slope adjustments";
                BSquestion.SkipLbL.Content = "Model:";
                BSquestion.StartLbL.Content = items[u].Name;
                // myID2 shows the current bias, while myStart takes the change to apply. It allows
                // -100000 to 100000 in steps of 0.1.
                BSquestion.myID2.Text = items[u].Bias_adjustment.ToString("0.000");
                BSquestion.myStart.StringFormat = "N3";
                BSquestion.myStart.Minimum = -100000;
                BSquestion.myStart.Maximum = 100000;
                BSquestion.myStart.Interval = 0.1;
                // myGroup2 shows the current slope, while myEnd takes a multiplier from -100 to
                // 100 in steps of 0.05. Its default of 1.0 means no change.
                BSquestion.myGroup2.Text = items[u].Slope_adjustment.ToString("0.000");
                BSquestion.myEnd.StringFormat = "N3";
                BSquestion.myEnd.Minimum = -100;
                BSquestion.myEnd.Maximum = 100;
                BSquestion.myEnd.Interval = 0.05;
                BSquestion.myEnd.Value = 1.0;
                if (BSquestion.ShowDialog() == true)
                {
                    // Bias is additive: a current bias of 0.5 with an entered 0.2 becomes 0.7. An
                    // entry of 0 is skipped, so no history entry is written.
                    if (BSquestion.myStart.Value.Value != 0)
                    {
                        items[u].Bias_adjustment += (double)BSquestion.myStart.Value;
                        items[u].Validated = "";
                        // The message records the model name and UID, the entered change and the
                        // new total, key[0].key[1] and the current Windows user name.
                        Message message1 = new Message(items[u].Name, items[u].UID, "",
                            "bias correction for " + items[u].Name + " changed by " + ((double)BSquestion.myStart.Value).ToString() + 
                            " to " + items[u].Bias_adjustment.ToString(),
                            key[0] + "." + key[1], Environment.UserName);
                        history.Add(message1);
                    }
                    // Slope is multiplicative: a current slope of 1.1 with an entered 0.9 becomes
                    // 0.99. An entry of 1 is skipped.
                    if (BSquestion.myEnd.Value.Value != 1)
                    {
                        items[u].Slope_adjustment *= (double)BSquestion.myEnd.Value;
                        // Any change to the adjustments clears Validated, whether it comes from
                        // the bias or the slope step.
                        items[u].Validated = "";
                        Message message1 = new Message(items[u].Name, items[u].UID, "",
                            "slope correction for " + items[u].Name + " changed by " + ((double)BSquestion.myEnd.Value).ToString() +
                            " to " + items[u].Slope_adjustment.ToString(),
                            key[0] + "." + key[1], Environment.UserName);
                        history.Add(message1);
                    }
                }
            }
        }

        /// <summary>
        /// Event entry point that forwards to the parameterless OnPLSModelExpand overload.
        /// </summary>
        private void OnPLSModelExpand(object sender, EventArgs e)
        {
            OnPLSModelExpand();
        }

    }
}
