/*
 * Event handlers for the validation page of the main window. They let the user adjust a model's
 * bias and slope from a validation result, choose external model or script files, copy the result
 * table to the clipboard, export the two validation plots as PNG files, and keep the plot and
 * significance options in step with the first entry of defaults. Most handlers read the active
 * result grid, which is myValidationData when it has rows and otherwise myNewValidationData. The
 * button handler OnValidationOpen resets visibility, unbinds the model grids and replaces the
 * validation collections, then calls the parameterless overload, which rebinds the grids and
 * restores the option controls from the saved fields. OnValModelsSelChanged uses the
 * handleSelection flag so that selecting in one model grid clears the others.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Accord;
using Microsoft.Win32;
using Accord.Statistics.Filters;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Legends;
using System.Collections.ObjectModel;
using MathNet.Numerics.LinearAlgebra;
using System.Linq.Expressions;
using Microsoft.SqlServer.Server;
using OxyPlot.Annotations;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SQLite;
using OxyPlot.Wpf;

using Accord.MachineLearning;
using Accord.MachineLearning.Clustering;
using Accord.MachineLearning.Bayes;
using Accord.MachineLearning.Performance;
using Accord.Statistics;
using MathNet.Numerics.LinearAlgebra.Single;
using ClosedXML.Excel;
using Accord.Collections;
using Accord.Statistics.Kernels;
using Exception = System.Exception;
using DataTable = System.Data.DataTable;
using Accord.Statistics.Distributions.Univariate;
using System.Data;
using Accord.Statistics.Analysis;
using Accord.Math;
using Accord.IO;
using Renci.SshNet;
using System.Runtime.CompilerServices;
using MahApps.Metro.Controls;
using System.Runtime.Remoting.Messaging;
using System.Windows.Automation.Peers;
using MahApps.Metro.Controls.Dialogs;
using Renci.SshNet.Common;
using HelixToolkit.Wpf;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Applies a bias or slope correction to the model behind the selected validation row. It
        /// finds that model by type string and UID, pre-fills a BSQuestion dialog with the current
        /// adjustments and suggested changes, and on OK adds the bias step and multiplies the slope
        /// factor. Each applied change clears the model's Validated text and is logged to history.
        /// </summary>
        private void OnValOptions5(object sender, RoutedEventArgs e)
        {
            // The grid is picked by whether it has rows, not by whether it has a selection. If
            // myValidationData has rows but nothing selected, newval stays null and nothing
            // happens, even when myNewValidationData has a selection.
            Validation newval = null;
            if (myValidationData.Items.Count > 0)
                newval = myValidationData.SelectedItem as Validation;
            else if (myNewValidationData.Items.Count > 0)
                newval = myNewValidationData.SelectedItem as Validation;
            else
                return;
            if (newval != null)
            {
                // Only one of the six typed references below gets set. If the type string matches
                // no branch or no model has the UID, all stay null and the dialog still opens with
                // an empty name and zero adjustments.
                string Name = "";
                string UID = "";
                double Bias = 0;
                double Slope = 0;
                MLRModel mlrmodel = null;
                PLSModel plsmodel = null;
                LOCALModel localmodel = null;
                SVMModel svmmodel = null;
                ANNModel annmodel = null;
                DAModel damodel = null;
                // Type is compared case-sensitively with the exact strings MLR, PLS, LOCAL, SVM,
                // ANN and DA. Within a list the first model with a matching UID wins, because of
                // the break.
                if (newval.Model.Type == "MLR")
                {
                    foreach (MLRModel md in mlrmodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = md.Bias_adjustment;
                            Slope = md.Slope_adjustment;
                            mlrmodel = md;
                            break;
                        }
                    }
                }
                else if (newval.Model.Type == "PLS")
                {
                    foreach (PLSModel md in plsmodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = md.Bias_adjustment;
                            Slope = md.Slope_adjustment;
                            plsmodel = md;
                            break;
                        }
                    }
                }
                else if (newval.Model.Type == "LOCAL")
                {
                    foreach (LOCALModel md in localmodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = md.Bias_adjustment;
                            Slope = md.Slope_adjustment;
                            localmodel = md;
                            break;
                        }
                    }
                }
                else if (newval.Model.Type == "SVM")
                {
                    foreach (SVMModel md in svmmodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = md.Bias_adjustment;
                            Slope = md.Slope_adjustment;
                            svmmodel = md;
                            break;
                        }
                    }
                }
                else if (newval.Model.Type == "ANN")
                {
                    foreach (ANNModel md in annmodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = md.Bias_adjustment;
                            Slope = md.Slope_adjustment;
                            annmodel = md;
                            break;
                        }
                    }
                }
                else if (newval.Model.Type == "DA")
                {
                    // DA models are not given bias or slope values here. The dialog shows 0 and 1,
                    // which are the neutral values for an added bias and a multiplied slope, and
                    // confirming only clears Validated.
                    foreach (DAModel md in damodels)
                    {
                        if (md.UID == newval.Model.UID)
                        {
                            Name = md.Name;
                            UID = md.UID;
                            Bias = 0;
                            Slope = 1;
                            damodel = md;
                            break;
                        }
                    }
                }
                // The dialog's label pair is reused to show the model name, and its two numeric
                // inputs carry the bias step (myStart) and the slope factor (myEnd).
                BSQuestion input = new BSQuestion();
                input.Title = "Enter bias and slope adjustments";
                input.SkipLbL.Content = "Model:";
                input.StartLbL.Content = Name;

                // The text field shows the accumulated bias adjustment, while the input defaults
                // to the negated validation bias so that accepting it offsets the observed bias.
                // Example: validation bias 0.25 gives a default of -0.25; with a stored
                // Bias_adjustment of 0.10 the result becomes -0.15.
                input.myID2.Text = Bias.ToString("0.000");
                input.myStart.StringFormat = "N3";
                // The bias step may range from -100000 to 100000, moving by 0.1 per spin.
                input.myStart.Minimum = -100000.0;
                input.myStart.Maximum = 100000.0;
                input.myStart.Interval = 0.1;
                input.myStart.Value = -newval.bias;
                // The slope text shows the stored Slope_adjustment, and the input defaults to the
                // validation slope. The range is -100 to 100 with a spin step of 0.05.
                input.myGroup2.Text = Slope.ToString("0.000");
                input.myEnd.StringFormat = "N3";
                input.myEnd.Minimum = -100.0;
                input.myEnd.Maximum = 100.0;
                input.myEnd.Interval = 0.05;
                input.myEnd.Value = newval.Slope;
                // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or
                // null) applies nothing.
                if (input.ShowDialog() == true)
                {
                    // A step of exactly 0 means no bias change, so no model is touched and no
                    // history entry is written.
                    if (input.myStart.Value.Value != 0)
                    {
                        if (mlrmodel != null)
                        {
                            // The bias is cumulative: the entered step is added to the existing
                            // adjustment, not stored in its place.
                            mlrmodel.Bias_adjustment += input.myStart.Value.Value;
                            Bias = mlrmodel.Bias_adjustment;
                            // Clearing Validated drops the model's earlier validation mark after
                            // its adjustment changed.
                            mlrmodel.Validated = "";
                        }
                        else if (plsmodel != null)
                        {
                            plsmodel.Bias_adjustment += input.myStart.Value.Value;
                            Bias = plsmodel.Bias_adjustment;
                            plsmodel.Validated = "";
                        }
                        else if (localmodel != null)
                        {
                            localmodel.Bias_adjustment += input.myStart.Value.Value;
                            Bias = localmodel.Bias_adjustment;
                            localmodel.Validated = "";
                        }
                        else if (svmmodel != null)
                        {
                            svmmodel.Bias_adjustment += input.myStart.Value.Value;
                            Bias = svmmodel.Bias_adjustment;
                            svmmodel.Validated = "";
                        }
                        else if (annmodel != null)
                        {
                            annmodel.Bias_adjustment += input.myStart.Value.Value;
                            Bias = annmodel.Bias_adjustment;
                            annmodel.Validated = "";
                        }
                        else if (damodel != null)
                        {
                            damodel.Validated = "";
                        }
                        // The history entry records the step that was entered and the new total.
                        // For a DA model, Bias is still the 0 set during lookup.
                        Message newmessage = new Message(Name, UID, "", "bias correction for " + Name + " changed by " + input.myStart.Value.Value.ToString() + " to " + Bias.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(newmessage);
                    }
                    // The slope is multiplicative, so 1 is the neutral value that skips the update
                    // and the log entry.
                    if (input.myEnd.Value.Value != 1)
                    {
                        if (mlrmodel != null)
                        {
                            // The factor compounds: a stored 1.0 confirmed twice with 0.95 becomes
                            // 0.95 and then 0.9025.
                            mlrmodel.Slope_adjustment *= input.myEnd.Value.Value;
                            Slope = mlrmodel.Slope_adjustment;
                            mlrmodel.Validated = "";
                        }
                        else if (plsmodel != null)
                        {
                            plsmodel.Slope_adjustment *= input.myEnd.Value.Value;
                            Slope = plsmodel.Slope_adjustment;
                            plsmodel.Validated = "";
                        }
                        else if (localmodel != null)
                        {
                            localmodel.Slope_adjustment *= input.myEnd.Value.Value;
                            Slope = localmodel.Slope_adjustment;
                            localmodel.Validated = "";
                        }
                        else if (svmmodel != null)
                        {
                            svmmodel.Slope_adjustment *= input.myEnd.Value.Value;
                            Slope = svmmodel.Slope_adjustment;
                            svmmodel.Validated = "";
                        }
                        else if (annmodel != null)
                        {
                            annmodel.Slope_adjustment *= input.myEnd.Value.Value;
                            Slope = annmodel.Slope_adjustment;
                            annmodel.Validated = "";
                        }
                        else if (damodel != null)
                        {
                            damodel.Validated = "";
                        }
                        // The slope entry mirrors the bias one: the factor entered and the
                        // resulting total Slope_adjustment.
                        Message newmessage = new Message(Name, UID, "", "slope correction for " + Name + " changed by " + input.myEnd.Value.Value.ToString() + " to " + Slope.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(newmessage);
                    }
                }
            }
        }
        /// <summary>
        /// Lets the user pick external model or script files for validation, stores their paths in
        /// ValRModel, and clears every project model grid so that only the external files remain
        /// selected.
        /// </summary>
        private void OnRSelect(object sender, RoutedEventArgs e)
        {
            // FilterIndex is 1-based and follows the filter string order: 1 is all three kinds, 2
            // Grams models, 3 R scripts, 4 Python scripts.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Grams models, R and Python Scripts|*.cal;*.r;*.py|Grams models|*.cal|R Scripts|*.r|Python Scripts|*.py";
            dlg.CheckFileExists = true;
            dlg.Multiselect = true;
            // The text is emptied before the dialog opens, so cancelling leaves no earlier file
            // choice behind.
            ValRModel.Text = "";
            if (dlg.ShowDialog() == true)
            {
                if (dlg.FileNames.Length > 1)
                {
                    // With the R or Python filter, only a single file is accepted. With the Grams
                    // filter (index 2), several files pass without further checks.
                    if (dlg.FilterIndex > 2)
                    {
                        OnInformation("Please select only one script.");
                        return;
                    }
                    else if (dlg.FilterIndex == 1)
                    {
                        bool D = true;
                        // With the combined filter, the lowercased extension of the first file,
                        // including the dot, sets the type. Every file must end with it:
                        // a.cal;b.cal passes, while a.cal;b.r is rejected.
                        string ext = dlg.FileNames[0].Substring(dlg.FileNames[0].LastIndexOf(".")).ToLower();
                        for (int i = 0; i < dlg.FileNames.Length; i++)
                            if (!dlg.FileNames[i].ToLower().EndsWith(ext))
                                D = false;
                        if (!D)
                        {
                            OnInformation("Please select only models/scripts of one type (Grams, R, Python).");
                            return;
                        }
                    }
                }
                // Several paths are stored joined by semicolons, for example one.cal;two.cal.
                ValRModel.Text = string.Join(";", dlg.FileNames);
                // Unselecting all eight grids makes the external files the only model choice.
                Valmodels.UnselectAll();
                ValPLSmodels.UnselectAll();
                ValLOCALmodels.UnselectAll();
                ValSVMmodels.UnselectAll();
                ValANNmodels.UnselectAll();
                ValDAmodels.UnselectAll();
                ValPCAmodels.UnselectAll();
                ValMLRmodels.UnselectAll();
            }
        }
        /// <summary>
        /// Copies every row of the active result collection, not just the selected one, to the
        /// clipboard as a text table. The header has twelve columns, and each cell is padded with
        /// spaces around the separator field.
        /// </summary>
        private void OnValidationSave(object sender, EventArgs e)
        {
            // The clipboard is emptied first, so if the method returns early because both grids
            // are empty, nothing stale is left to paste.
            Clipboard.Clear();
            string cp = "";
            ObservableCollection<Validation> myData;
            if (myValidationData.Items.Count > 0)
                myData = myValidationData.ItemsSource as ObservableCollection<Validation>;
            else if (myNewValidationData.Items.Count > 0)
                myData = myNewValidationData.ItemsSource as ObservableCollection<Validation>;
            else return;
            cp += "Name " + separator + " n " + separator + " Mean " + separator + " Min " + separator + " Max " + separator + " SD ";
            cp += separator + " RMSEP " + separator + " bias " + separator + " SEP " + separator + " slope " + separator + " SE " + separator + " R2 " + separator + "\n";
            for (int i = 0; i < myData.Count; i++)
            {
                // Each number is rounded to three places and formatted with 0.000, so 1.23456
                // becomes 1.235. The current culture decides the decimal mark.
                cp += myData[i].Name + " " + separator + " " + myData[i].Ns.ToString() + " " + separator + " " + Math.Round(myData[i].Mean, 3).ToString("0.000");
                cp += " " + separator + " " + Math.Round(myData[i].Min, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].Max, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].SDref, 3).ToString("0.000");
                cp += " " + separator + " " + Math.Round(myData[i].RMSEP, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].bias, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].SEP, 3).ToString("0.000");
                cp += " " + separator + " " + Math.Round(myData[i].Slope, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].SE, 3).ToString("0.000") + " " + separator + " " + Math.Round(myData[i].R2, 3).ToString("0.000") + "\n";
            }
            // The text goes to the clipboard as a string data object.
            Clipboard.SetDataObject(cp);
            OnInformation("Saving validation data to clipboard finished.");
        }
        /// <summary>
        /// Writes the two validation plots for the selected row to PNG files in the pathname
        /// folder.
        /// </summary>
        private void OnValidationPlotSave(object sender, EventArgs e)
        {
            string filename = "";
            Validation selval = null;
            // The file name comes from the selected row's Name. With no selection, the "as" cast
            // yields null and nothing is saved.
            if (myValidationData.Items.Count > 0)
                selval = myValidationData.SelectedItem as Validation;
            else if (myNewValidationData.Items.Count > 0)
                selval = myNewValidationData.SelectedItem as Validation;
            else return;
            if (selval == null) return;
            filename = selval.Name;

            // Both images are 800 by 800 pixels. The file names follow Validation-<row
            // name>-xy-<stamp>.png and Validation-<row name>-xe-<stamp>.png, with the stamp in the
            // form yyyyMMdd-HHmmss. xy holds the myValPlotData model and xe the myValePlot model.
            var pngExporter = new OxyPlot.Wpf.PngExporter { Width = 800, Height = 800 };
            pngExporter.ExportToFile(myValPlotData.Model, pathname + "\\Validation-" + filename + "-xy-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            pngExporter.ExportToFile(myValePlot.Model, pathname + "\\Validation-" + filename + "-xe-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");

            OnInformation("Saving validation plots for constituent '" + filename + "' to files finished.");
        }
        /// <summary>
        /// Turns the style radio buttons into ValPlotStyle 0 or 1. If neither is checked, the value
        /// is left unchanged.
        /// </summary>
        public void OnValPlotStyle_Checked(object sender, EventArgs e)
        {
            if (ValPlotStyle1.IsChecked == true) ValPlotStyle = 0;
            else if (ValPlotStyle2.IsChecked == true) ValPlotStyle = 1;
            // The setting is saved to the first defaults entry only when one exists. Any grid with
            // a selected row is then repainted, both grids if both have one.
            if (defaults.Count > 0)
                defaults.ElementAt(0).ValPlotStyle = ValPlotStyle;
            if (myValidationData.SelectedIndex > -1)
                PaintValPlot(myValidationData.SelectedIndex);
            if (myNewValidationData.SelectedIndex > -1)
                PaintValPlot(myNewValidationData.SelectedIndex);
        }
        /// <summary>
        /// Packs the plot-selection checkboxes into ValPlotSelected as bit flags. Bit 1 is always
        /// set; 8 is select10; 2 is select2, with 16 for select20 added only inside it; 4 is
        /// select3, with 32 for select30 added only inside it. Example: select2, select20 and
        /// select3 checked give 1 + 2 + 16 + 4 = 23.
        /// </summary>
        public void OnValPlotSel_Checked(object sender, EventArgs e)
        {
            ValPlotSelected = 1;
            // These checks return while any of the five checkboxes is still null, which can happen
            // when Checked fires as the window is being built. ValPlotSelected has already been
            // reset to 1 by then.
            if (Valplotselect10 is null) return;
            if (Valplotselect2 is null) return;
            if (Valplotselect20 is null) return;
            if (Valplotselect3 is null) return;
            if (Valplotselect30 is null) return;
            if (Valplotselect10.IsChecked == true)
            {
                ValPlotSelected += 8;
            }
            if (Valplotselect2.IsChecked == true)
            {
                ValPlotSelected += 2;
                // Each sub-option is enabled only while its parent box is checked. A checked
                // sub-option under an unchecked parent is disabled and not counted.
                Valplotselect20.IsEnabled = true;
                if (Valplotselect20.IsChecked == true)
                {
                    ValPlotSelected += 16;
                }
            }
            else
                Valplotselect20.IsEnabled = false;
            if (Valplotselect3.IsChecked == true)
            {
                ValPlotSelected += 4;
                Valplotselect30.IsEnabled = true;
                if (Valplotselect30.IsChecked == true)
                {
                    ValPlotSelected += 32;
                }
            }
            else
                Valplotselect30.IsEnabled = false;
            // As with the plot style, the value goes to the first defaults entry if there is one,
            // and selected rows are repainted with it.
            if (defaults.Count > 0)
                defaults.ElementAt(0).ValPlotSelected = ValPlotSelected;
            if (myValidationData.SelectedIndex > -1)
                PaintValPlot(myValidationData.SelectedIndex);
            if (myNewValidationData.SelectedIndex > -1)
                PaintValPlot(myNewValidationData.SelectedIndex);
        }
        /// <summary>
        /// Maps the combo index to a significance level: 0 → 0.1, 1 → 0.05, 2 → 0.01, 3 → 0.001, 4
        /// → 1.0, 5 → 0.0. Any other index, such as -1 when nothing is selected, keeps the current
        /// sig_level. No plot is repainted here.
        /// </summary>
        public void OnValSig_Level_Selected(object sender, EventArgs e)
        {
            if ((sender as ComboBox).SelectedIndex == 0) sig_level = 0.1;
            else if ((sender as ComboBox).SelectedIndex == 1) sig_level = 0.05;
            else if ((sender as ComboBox).SelectedIndex == 2) sig_level = 0.01;
            else if ((sender as ComboBox).SelectedIndex == 3) sig_level = 0.001;
            else if ((sender as ComboBox).SelectedIndex == 4) sig_level = 1.0;
            else if ((sender as ComboBox).SelectedIndex == 5) sig_level = 0.0;
            if (defaults.Count > 0)
                defaults.ElementAt(0).Sig_Level = sig_level;
        }
        /// <summary>
        /// Prepares the validation page. It shows the model grids, collapses every project-data row
        /// and then reopens only those whose model list is not empty. It also unbinds each grid and
        /// starts new validation collections before the shared setup runs.
        /// </summary>
        private void OnValidationOpen(object sender, RoutedEventArgs e)
        {
            Valmodels.Visibility = Visibility.Visible;
            ValPLSmodels.Visibility = Visibility.Visible;
            ValLOCALmodels.Visibility = Visibility.Visible;
            ValSVMmodels.Visibility = Visibility.Visible;
            ValANNmodels.Visibility = Visibility.Visible;
            ValDAmodels.Visibility = Visibility.Visible;
            ValPCAmodelsTB1.Visibility = Visibility.Visible;
            ValPCAmodels.Visibility = Visibility.Visible;
            ValMLRmodelsTB1.Visibility = Visibility.Visible;
            ValMLRmodels.Visibility = Visibility.Visible;
            ValidationsSP1.Visibility = Visibility.Visible;
            // The vc3 grid length is set to a fixed 5 pixels.
            vc3.Width = new GridLength(5);
            myValSeriesSP.Visibility = Visibility.Visible;
            myPreOptionsBtn.Visibility = Visibility.Visible;

            // Rows 1 to 7 start at height 0. A row that has models then gets double.NaN, which WPF
            // treats as automatic height.
            myProjectValData1.Height = 0;
            myProjectValData2.Height = 0;
            myProjectValData3.Height = 0;
            myProjectValData4.Height = 0;
            myProjectValData5.Height = 0;
            myProjectValData6.Height = 0;
            myProjectValData7.Height = 0;
            // Row pairings used below: 1 with modelsets, 2 PLS, 3 LOCAL, 4 SVM, 7 ANN, 9 DA, 5
            // PCA, 6 MLR, and 8 with the EXPERT flag.
            if (modelsets.Count > 0)
            {
                myProjectValData1.Visibility = Visibility.Visible;
                myProjectValData1.Height = double.NaN;
            }
            else
                myProjectValData1.Visibility = Visibility.Hidden;
            // Setting ItemsSource to null is what lets the parameterless overload rebind this
            // grid, since it binds only grids whose source is null.
            Valmodels.ItemsSource = null;
            if (plsmodels.Count > 0)
            {
                myProjectValData2.Visibility = Visibility.Visible;
                myProjectValData2.Height = double.NaN;
            }
            else
                myProjectValData2.Visibility = Visibility.Hidden;
            ValPLSmodels.ItemsSource = null;
            if (localmodels.Count > 0)
            {
                myProjectValData3.Visibility = Visibility.Visible;
                myProjectValData3.Height = double.NaN;
            }
            else
                myProjectValData3.Visibility = Visibility.Hidden;
            ValLOCALmodels.ItemsSource = null;
            if (svmmodels.Count > 0)
            {
                myProjectValData4.Visibility = Visibility.Visible;
                myProjectValData4.Height = double.NaN;
            }
            else
                myProjectValData4.Visibility = Visibility.Hidden;
            ValSVMmodels.ItemsSource = null;
            if (annmodels.Count > 0)
            {
                myProjectValData7.Visibility = Visibility.Visible;
                myProjectValData7.Height = double.NaN;
            }
            else
                myProjectValData7.Visibility = Visibility.Hidden;
            ValANNmodels.ItemsSource = null;
            if (damodels.Count > 0)
            {
                myProjectValData9.Visibility = Visibility.Visible;
                myProjectValData9.Height = double.NaN;
            }
            else
                myProjectValData9.Visibility = Visibility.Hidden;
            ValDAmodels.ItemsSource = null;
            if (pcamodels.Count > 0)
            {
                myProjectValData5.Visibility = Visibility.Visible;
                myProjectValData5.Height = double.NaN;
            }
            else
                myProjectValData5.Visibility = Visibility.Hidden;
            ValPCAmodels.ItemsSource = null;
            if (mlrmodels.Count > 0)
            {
                myProjectValData6.Visibility = Visibility.Visible;
                myProjectValData6.Height = double.NaN;
            }
            else
                myProjectValData6.Visibility = Visibility.Hidden;
            ValMLRmodels.ItemsSource = null;
            if (EXPERT)
            {
                myProjectValData8.Visibility = Visibility.Visible;
                myProjectValData8.Height = double.NaN;
            }
            else
                myProjectValData8.Visibility = Visibility.Hidden;
            // New empty collections replace the new and saved validations, so results from an
            // earlier session are not carried over.
            newValidations = new ObservableCollection<Validation>();
            savedValidations = new ObservableCollection<Validation>();
            OnValidationOpen();
        }
        /// <summary>
        /// Shared setup for the validation input view. It hides the output tab, builds the series
        /// list, lays out the grid columns, binds unbound model grids to the project lists and sets
        /// the option controls from the saved fields.
        /// </summary>
        private void OnValidationOpen()
        {
            ClearScreen();
            myTC_ValidationOutputLeft.Visibility = Visibility.Hidden;
            myTC_ValidationLeft.Visibility = Visibility.Visible;
            myValidationInput.Visibility = Visibility.Visible;

            // The PCA row and grid are hidden again here, overriding the caller, which made them
            // visible.
            myProjectValData5.Height = 0;
            ValPCAmodelsTB1.Visibility = Visibility.Hidden;
            ValPCAmodels.Visibility = Visibility.Hidden;
            myValListBtn.Visibility = Visibility.Visible;
            // Finish, options and document start disabled each time the view is set up.
            myValFinish.IsEnabled = false;
            myValOptions.IsEnabled = false;
            myValDocument.IsEnabled = false;

            // Only series with Nc above 0 are listed, and each entry is the DeepClone result
            // rather than the project's own Serie object. Any earlier row filter is removed.
            Valseries.Items.Filter = null;
            Valseries.AutoGenerateColumns = false;
            ObservableCollection<Serie> myseries = new ObservableCollection<Serie>();
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Nc > 0)
                {
                    myseries.Add(series[i].DeepClone());
                }
            }
            Valseries.ItemsSource = myseries;
            // Default layout: series columns 1 and 3 are visible, and each model grid has column 1
            // at 200 pixels with column 2 visible.
            Valseries.Columns[1].Visibility = Visibility.Visible;
            Valseries.Columns[3].Visibility = Visibility.Visible;
            Valmodels.Columns[1].Width = new DataGridLength(200);
            Valmodels.Columns[2].Visibility = Visibility.Visible;
            ValPLSmodels.Columns[1].Width = new DataGridLength(200);
            ValPLSmodels.Columns[2].Visibility = Visibility.Visible;
            ValMLRmodels.Columns[1].Width = new DataGridLength(200);
            ValMLRmodels.Columns[2].Visibility = Visibility.Visible;
            ValLOCALmodels.Columns[1].Width = new DataGridLength(200);
            ValLOCALmodels.Columns[2].Visibility = Visibility.Visible;
            ValSVMmodels.Columns[1].Width = new DataGridLength(200);
            ValSVMmodels.Columns[2].Visibility = Visibility.Visible;
            ValANNmodels.Columns[1].Width = new DataGridLength(200);
            ValANNmodels.Columns[2].Visibility = Visibility.Visible;
            ValDAmodels.Columns[1].Width = new DataGridLength(200);
            ValDAmodels.Columns[2].Visibility = Visibility.Visible;
            ValPCAmodels.Columns[1].Width = new DataGridLength(200);
            ValPCAmodels.Columns[2].Visibility = Visibility.Visible;

            // The first defaults entry must exist here, because ElementAt(0) throws on an empty
            // sequence. With SerialCheck 0, series column 1 and each model grid's column 2 are
            // hidden, and column 1 widens to 250.
            if (defaults.ElementAt(0).SerialCheck == 0)
            {
                Valseries.Columns[1].Visibility = Visibility.Hidden;
                Valmodels.Columns[1].Width = new DataGridLength(250);
                Valmodels.Columns[2].Visibility = Visibility.Hidden;
                ValPLSmodels.Columns[1].Width = new DataGridLength(250);
                ValPLSmodels.Columns[2].Visibility = Visibility.Hidden;
                ValMLRmodels.Columns[1].Width = new DataGridLength(250);
                ValMLRmodels.Columns[2].Visibility = Visibility.Hidden;
                ValLOCALmodels.Columns[1].Width = new DataGridLength(250);
                ValLOCALmodels.Columns[2].Visibility = Visibility.Hidden;
                ValSVMmodels.Columns[1].Width = new DataGridLength(250);
                ValSVMmodels.Columns[2].Visibility = Visibility.Hidden;
                ValANNmodels.Columns[1].Width = new DataGridLength(250);
                ValANNmodels.Columns[2].Visibility = Visibility.Hidden;
                ValDAmodels.Columns[1].Width = new DataGridLength(250);
                ValDAmodels.Columns[2].Visibility = Visibility.Hidden;
                ValPCAmodels.Columns[1].Width = new DataGridLength(250);
                ValPCAmodels.Columns[2].Visibility = Visibility.Hidden;
            }
            // A grid is bound only when it is visible and unbound, so calling this overload on its
            // own keeps existing bindings. The PCA grid is not bound here.
            if (Valmodels.Visibility == Visibility.Visible && Valmodels.ItemsSource == null)
            {
                Valmodels.AutoGenerateColumns = false;
                Valmodels.ItemsSource = project.modelsets;
                Valmodels.UnselectAll();
            }
            if (ValPLSmodels.Visibility == Visibility.Visible && ValPLSmodels.ItemsSource == null)
            {
                ValPLSmodels.AutoGenerateColumns = false;
                ValPLSmodels.ItemsSource = project.plsmodels;
                ValPLSmodels.UnselectAll();
            }
            if (ValLOCALmodels.Visibility == Visibility.Visible && ValLOCALmodels.ItemsSource == null)
            {
                ValLOCALmodels.AutoGenerateColumns = false;
                ValLOCALmodels.ItemsSource = project.localmodels;
                ValLOCALmodels.UnselectAll();
            }
            if (ValSVMmodels.Visibility == Visibility.Visible && ValSVMmodels.ItemsSource == null)
            {
                ValSVMmodels.AutoGenerateColumns = false;
                ValSVMmodels.ItemsSource = project.svmmodels;
                ValSVMmodels.UnselectAll();
            }
            if (ValANNmodels.Visibility == Visibility.Visible && ValANNmodels.ItemsSource == null)
            {
                ValANNmodels.AutoGenerateColumns = false;
                ValANNmodels.ItemsSource = project.annmodels;
                ValANNmodels.UnselectAll();
            }
            if (ValDAmodels.Visibility == Visibility.Visible && ValDAmodels.ItemsSource == null)
            {
                ValDAmodels.AutoGenerateColumns = false;
                ValDAmodels.ItemsSource = project.damodels;
                ValDAmodels.UnselectAll();
            }
            if (ValMLRmodels.Visibility == Visibility.Visible && ValMLRmodels.ItemsSource == null)
            {
                ValMLRmodels.AutoGenerateColumns = false;
                ValMLRmodels.ItemsSource = project.mlrmodels;
                ValMLRmodels.UnselectAll();
            }
            // If Use All is not checked, Use One is forced on, so one of the two radio buttons is
            // always set.
            if (UseAll.IsChecked == true)
                flag_all = true;
            else
            {
                UseOne.IsChecked = true;
                flag_all = false;
            }
            // The filter, auto-convert and standardise flags are copied straight from their
            // checkboxes.
            if (ApplyFilter1.IsChecked == true)
                flag_filter_series = true;
            else
                flag_filter_series = false;
            if (ApplyAutoConvert.IsChecked == true)
                flag_autoconvert = true;
            else
                flag_autoconvert = false;
            if (ApplySTD1.IsChecked == true)
                std_on_the_fly = true;
            else
                std_on_the_fly = false;
            if (ValPlotStyle == 0) ValPlotStyle1.IsChecked = true;
            else if (ValPlotStyle == 1) ValPlotStyle2.IsChecked = true;
            // The reverse mapping starts at index 0, so a level outside the six listed values
            // shows as 0.1. Exact double comparison works because the stored values come from the
            // same literals as the selection handler. The second combo mirrors the first.
            Sig_level.SelectedIndex = 0;
            if (sig_level == 0.05) Sig_level.SelectedIndex = 1;
            if (sig_level == 0.01) Sig_level.SelectedIndex = 2;
            if (sig_level == 0.001) Sig_level.SelectedIndex = 3;
            if (sig_level == 1.0) Sig_level.SelectedIndex = 4;
            if (sig_level == 0.0) Sig_level.SelectedIndex = 5;
            Sig_level_Val.SelectedIndex = Sig_level.SelectedIndex;
            // Each test reads one bit of ValPlotSelected. For 23: 23 % 4 = 3 checks select2, 23 %
            // 8 = 7 checks select3, 23 % 16 = 7 leaves select10, 23 % 32 = 23 checks select20, and
            // 23 % 64 = 23 leaves select30. Boxes are only ever set here, never cleared.
            if (ValPlotSelected % 4 >= 2) Valplotselect2.IsChecked = true;
            if (ValPlotSelected % 8 >= 4) Valplotselect3.IsChecked = true;
            if (ValPlotSelected % 16 >= 8) Valplotselect10.IsChecked = true;
            if (ValPlotSelected % 32 >= 16) Valplotselect20.IsChecked = true;
            if (ValPlotSelected % 64 >= 32) Valplotselect30.IsChecked = true;
        }
        /// <summary>
        /// Warns when the neighbourhood-outlier display is on and the chosen series is large. Any
        /// selection change, including clearing the selection, disables NetGraphPlotRMS.
        /// </summary>
        private void OnValSeriesSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Valseries.SelectedItem != null)
            {
                int ix = Valseries.Items.IndexOf(Valseries.SelectedItem);
                Serie myserie = Valseries.Items[ix] as Serie;
                // DisplayOutlier % 4 >= 2 tests bit 2, so 3 warns and 5 does not. More than 5000
                // samples gives the stronger message; more than 1000 gives the milder one, so 1200
                // gets the milder.
                if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && myserie.Ns > 5000)
                {
                    OnInformation("It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the validation sample set has more than 5 000 samples.");
                }
                else if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && myserie.Ns > 1000)
                {
                    OnInformation("It is adviced to disable 'display neighborhood outliers' in the project settings, when the validation sample set has more than 1 000 samples.");
                }
            }
            NetGraphPlotRMS.IsEnabled = false;
        }
        /// <summary>
        /// Keeps a model selection in one grid only by unselecting all the others.
        /// </summary>
        private void OnValModelsSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (handleSelection)
            {
                // UnselectAll on the other grids raises their SelectionChanged, which comes back
                // to this handler. With the flag off, those nested calls do nothing instead of
                // clearing the grid the user just picked.
                handleSelection = false;
                int ix = -1;
                if (sender == Valmodels)
                {
                    ix = Valmodels.SelectedIndex;
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValPLSmodels)
                {
                    ix = ValPLSmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValLOCALmodels)
                {
                    ix = ValLOCALmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValSVMmodels)
                {
                    ix = ValSVMmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValANNmodels)
                {
                    ix = ValSVMmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValDAmodels)
                {
                    ix = ValDAmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValPCAmodels)
                {
                    ix = ValPCAmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValMLRmodels.UnselectAll();
                }
                else if (sender == ValMLRmodels)
                {
                    ix = ValMLRmodels.SelectedIndex;
                    Valmodels.UnselectAll();
                    ValPLSmodels.UnselectAll();
                    ValLOCALmodels.UnselectAll();
                    ValSVMmodels.UnselectAll();
                    ValANNmodels.UnselectAll();
                    ValDAmodels.UnselectAll();
                    ValPCAmodels.UnselectAll();
                }
                else
                {
                    return;
                }
                // The flag is restored only after all the other grids are cleared, so the next
                // user selection is handled again.
                handleSelection = true;
            }
        }
    }
}
