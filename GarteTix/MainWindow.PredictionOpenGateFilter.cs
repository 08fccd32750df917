/*
 * Drives the prediction and validation screens of the main window and holds a gate test for float
 * arrays. OnValPlotShow shows the selected validation. For a DA model it builds a table of counts
 * (true label against mapped prediction) in myValDAResults; otherwise it calls PaintValPlot. The
 * click handler OnPredictionOpen shows the model grids, opens a section for each non-empty model
 * list and clears each grid's ItemsSource. It then calls the parameterless overload, which binds
 * only visible grids whose ItemsSource is null, wires the predict button and copies checkbox
 * states into shared flags. ApplyFilter checks an array against up to four gates of a Filter,
 * using the point layout given by spc.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RDotNet;
using System.Dynamic;
using System.Windows.Threading;
using Accord;
using System.Data.SQLite;
using Accord.Statistics.Analysis;
using PlotDLL;
using OxyPlot.Annotations;
using System.Windows.Automation.Peers;
using System.Security.Policy;
using System.Windows.Documents;
using Accord.Statistics.Kernels;
using Accord.Statistics.Filters;
using Accord.Statistics;
using Accord.Math.Decompositions;
using System.Linq;
using System.Windows.Automation;
using MahApps.Metro.Controls;
using System.Windows.Media.Effects;
using System.Management;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Documents.Serialization;
using System.Text.RegularExpressions;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Accord.Math;
using System.Diagnostics.Eventing.Reader;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;
using LinearColorAxis = OxyPlot.Axes.LinearColorAxis;
using RectangleAnnotation = OxyPlot.Annotations.RectangleAnnotation;
using OxyPlot.Annotations;
using ScatterSeries = OxyPlot.Series.ScatterSeries;


using System.Speech.Synthesis;
using Accord.MachineLearning.Bayes;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.MachineLearning.Rules;
using Accord.Math;
using Accord.Math.Distances;
using Accord.Math.Optimization.Losses;
using Accord.Math.Random;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The paths are tried in priority order. A DA model on the first selected item of
        /// myNewValidationData gets the count table. Otherwise the selected items of
        /// myValidationData are plotted, and failing that those of myNewValidationData. DA items
        /// inside those two loops produce no output.
        /// </summary>
        private void OnValPlotShow()
        {
            //reshow

            if (newValidations.Count > 0 && myNewValidationData.SelectedIndex > -1 && (myNewValidationData.SelectedItems[0] as Validation).Model.Type == "DA")
            {
           
                    // Removing columns from the end clears every column left by an earlier call,
                    // so repeated calls don't stack columns.
                    while (myValDAResults.Columns.Count > 0)
                        myValDAResults.Columns.RemoveAt(myValDAResults.Columns.Count - 1);

                    HashSet<int> labels = new HashSet<int>();
                    List<String> labelnames = new List<String>();

                    // Substitution is read one line at a time. Later parsing skips three
                    // characters after each "->", so lines are expected as "a -> b" or "a -> b ->
                    // c", with a space after the arrow.
                    string[] words = (myNewValidationData.SelectedItems[0] as Validation).Model.Substitution.Split('\n');
                    for (int i = 0; i < words.Length; i++)
                    {
                        // Split takes '-' and '>' as separate separators, so "1 -> 3" yields "1 ",
                        // "" and " 3". Int16.Parse accepts the surrounding spaces.
                        string[] subwords = words[i].Split("->".ToCharArray());
                        // Lines of three characters or fewer are skipped. With one arrow, the left
                        // number is the label key. With more arrows, subwords[2] is the key (the
                        // middle number in "a -> b -> c") while subwords[0] still supplies the
                        // name.
                        if (words[i].Length > 3 && words[i].LastIndexOf("->") == words[i].IndexOf("->"))
                        {
                            // A name is appended only when its key is new, so labelnames keeps the
                            // same count as labels and a repeated key on a later line is ignored.
                            if (labels.Add(Int16.Parse(subwords[0])))
                                labelnames.Add(subwords[0]);
                        }
                        else if (words[i].Length > 3)
                        {
                            if (labels.Add(Int16.Parse(subwords[2])))
                                labelnames.Add(subwords[0]);
                        }
                    }
                    // One count column per label. The "[n]" text given here matches position n of
                    // the row arrays built below, so label t uses slot t + 1.
                    for (int t = 0; t < labels.Count; t++)
                        myValDAResults.Columns.Add(AddDataGridTextColumn(labelnames[t] + "", 50, true, "[" + (t + 1) + "]", 0, "", true));


                    // The three summary columns follow the label columns; with 3 labels they use
                    // [4], [5] and [6].
                    myValDAResults.Columns.Add(AddDataGridTextColumn("Good", 40, true, "[" + (labels.Count + 1) + "]", 0, "", true));
                    myValDAResults.Columns.Add(AddDataGridTextColumn("Failed", 40, true, "[" + (labels.Count + 2) + "]", 0, "", true));
                    myValDAResults.Columns.Add(AddDataGridTextColumn("Sensitivity", 50, true, "[" + (labels.Count + 3) + "]", 0, "", true));

                    //Good-Column color
                    Style style = new Style(typeof(DataGridCell));
                    style.Setters.Add(new Setter(Control.BackgroundProperty, this.FindResource("SystemColor") as SolidColorBrush));
                    // Columns.Count - 3 and - 2 point at the Good and Failed columns just added,
                    // so these styles must be set after the three Add calls.
                    myValDAResults.Columns[myValDAResults.Columns.Count - 3].CellStyle = style;

                    //Failed-Column color
                    Style style2 = new Style(typeof(DataGridCell));
                    style2.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.LightSalmon));
                    myValDAResults.Columns[myValDAResults.Columns.Count - 2].CellStyle = style2;


                    // dt[i][k + 1] counts samples whose true value is the i-th label and whose
                    // mapped prediction is the k-th label. dt[i][0] stays 0, so summing a whole
                    // row gives that label's counted samples.
                    int[][] dt = new int[labels.Count][]; //a priori
                    for (int i = 0; i < labels.Count; i++)
                        dt[i] = new int[labels.Count + 1];

                    List<String[]> matrix = new List<String[]>();

                    // Each row holds the row name in slot 0, one slot per label, then three
                    // summary slots.
                    string[] row = new string[labels.Count + 3 + 1]; //zero-row

                    for (int i = 0; i < labels.Count; i++)
                    {
                        dt[i][0] = 0;
                        // Lab and Pre are read in parallel by index j, so Pre needs at least as
                        // many entries as Lab.
                        for (int j = 0; j < (myNewValidationData.SelectedItems[0] as Validation).Lab.Length; j++)
                        {
                            for (int k = 0; k < labels.Count; k++)
                            {
                                // The prediction is truncated to int by the cast and is mapped
                                // again for every (i, k) pair.
                                int pred = (int)(myNewValidationData.SelectedItems[0] as Validation).Pre[j];

                                // The first matching line wins. With "1 -> 3", a prediction of 3
                                // becomes 1; with "1 -> 2 -> 5", a prediction of 5 becomes 2. A
                                // prediction that matches no line keeps its value.
                                for (int l = 0; l < words.Length; l++)
                                {
                                    // Substring(LastIndexOf("->") + 3) skips the arrow and one
                                    // more character, so "1 -> 3" yields "3". The else branch
                                    // below is reached for a matching tail only on lines with more
                                    // than one arrow, because a one-arrow line with a matching
                                    // tail is caught here first.
                                    if (words[l].Length > 3 && words[l].LastIndexOf("->") == words[l].IndexOf("->") && pred == Int16.Parse(words[l].Substring(words[l].LastIndexOf("->") + 3)))
                                    {  //replace
                                        pred = Int16.Parse(words[l].Substring(0, words[l].IndexOf("->")));
                                        break;
                                    }
                                    else if (words[l].Length > 3 && pred == Int16.Parse(words[l].Substring(words[l].LastIndexOf("->") + 3)))
                                    {
                                        // The middle number runs from three characters past the
                                        // first arrow up to the last arrow. In "1 -> 2 -> 5" that
                                        // is "2 ", parsed as 2.
                                        pred = Int16.Parse(words[l].Substring(words[l].IndexOf("->") + 3, words[l].LastIndexOf("->") - (words[l].IndexOf("->") + 3)));
                                        break;
                                    }


                                }



                                // A sample is counted only when its mapped prediction equals one
                                // of the label keys. Any other prediction lands in no cell, so
                                // every total and percentage below leaves it out.
                                if ((myNewValidationData.SelectedItems[0] as Validation).Lab[j] == labels.ElementAt(i)
                                    && pred == labels.ElementAt(k))
                                    dt[i][k + 1]++;




                            }
                        }


                        // A fresh array is needed for each row because matrix keeps references;
                        // reusing one array would make every row show the last values.
                        row = new string[labels.Count + 3 + 1];
                        for (int k = 0; k < labels.Count; k++)
                        {
                            // Zero counts stay null, so those cells show empty rather than "0".
                            if (dt[i][k + 1] > 0)
                                row[k + 1] = dt[i][k + 1] + "";
                        }

                        row[0] = labelnames.ElementAt(i) + "";
                        // Good is the diagonal count, Failed is the row total minus the diagonal,
                        // and the last slot is the diagonal as a percent of the row total, rounded
                        // by the "0" format. Example: 8 correct and 2 predicted as another label
                        // give 8, 2 and "80". The percent stays empty when the row total is 0,
                        // which avoids dividing by zero.
                        row[labels.Count + 1] = (dt[i][i + 1]) + "";
                        row[labels.Count + 2] = (Accord.Math.Matrix.Sum(dt[i]) - (dt[i][i + 1])) + "";
                        if (Accord.Math.Matrix.Sum(dt[i]) > 0)
                            row[labels.Count + 3] = ((((double)dt[i][i + 1]) * 100.0) / Accord.Math.Matrix.Sum(dt[i])).ToString("0") + "";
                        matrix.Add(row);
                    }

                    // Three footer rows follow, each filled column by column.
                    row = new string[labels.Count + 3 + 1];
                    row[0] = "Good";
                    // sensitivity[j] ends up as the column total: every sample whose mapped
                    // prediction is label j, over all true labels.
                    int[] sensitivity = new int[labels.Count];
                    for (int j = 0; j < labels.Count; j++)
                    {
                            row[j + 1] = dt[j][j + 1] + "";
                            
                        for (int i = 0; i < labels.Count; i++)
                        {
                            sensitivity[j] += dt[i][j + 1];
                        }
                    }
                    matrix.Add(row);
                    row = new string[labels.Count + 3 + 1];
                    row[0] = "Failed";
                    for (int j = 0; j < labels.Count; j++)
                    {
                            // Failed per column counts predictions into label j whose true value
                            // was another label.
                            row[j + 1] = (sensitivity[j] - dt[j][j + 1]) + "";
                       
                    }
                    matrix.Add(row);

                    row = new string[labels.Count + 3 + 1];
                    // Gives the percent of predictions into label j that were correct. A column
                    // total of 5 with 3 on the diagonal gives "60". The cell is left empty when
                    // nothing was predicted as j.
                    row[0] = "Specificity";
                    for (int j = 0; j < labels.Count; j++)
                    {
                        if (sensitivity[j] > 0)
                            row[j + 1] = ((((double)dt[j][j + 1]) * 100.0) / (double)sensitivity[j]).ToString("0") + "";
                    }

                matrix.Add(row);

                // With AutoGenerateColumns off, only the columns built above appear, each reading
                // its fixed slot from the string arrays in matrix.
                myValDAResults.AutoGenerateColumns = false;
                myValDAResults.ItemsSource = matrix;

                    myValDAResults.Visibility = Visibility.Visible;

            }
            else
            if (validations.Count > 0 && myValidationData.SelectedIndex > -1)
            {
                // Every selected validation is plotted except DA ones, which are passed over here.
                foreach (Validation v in myValidationData.SelectedItems)
                {
                    if (v.Model.Type == "DA")
                    {
                    }
                    else
                        PaintValPlot(v, 0.0001f);
                }
            }



            else if (newValidations.Count > 0 && myNewValidationData.SelectedIndex > -1)
            {
                foreach (Validation v in myNewValidationData.SelectedItems)
                {

                    // validations is set to newValidations before plotting. On later calls,
                    // validations.Count is then above 0, so the previous branch runs whenever
                    // myValidationData has a selection.
                    validations = newValidations;
                    if (v.Model.Type == "DA")
                    {
                    }
                    else
                        PaintValPlot(v, 0.0001f);
                }
            }



        }



        /// <summary>
        /// Prepares the layout for prediction. All model grids are made visible, ValidationsSP1 is
        /// collapsed and vc3 gets zero width. The nine myProjectValData sections are reset to
        /// height 0, and only those backed by a non-empty model list are reopened.
        /// </summary>
        private void OnPredictionOpen(object sender, RoutedEventArgs e)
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

            ValidationsSP1.Visibility = Visibility.Collapsed;
            vc3.Width = new GridLength(0, GridUnitType.Pixel);

            myValSeriesSP.Visibility = Visibility.Visible;

            myPreOptionsBtn.Visibility = Visibility.Visible;
            // In WPF content the underscore marks the next letter as the access key, so Alt+P
            // triggers this button.
            myPreListBtn.Content = "_Predict";
            myProjectValData1.Height = 0;
            myProjectValData2.Height = 0;
            myProjectValData3.Height = 0;
            myProjectValData4.Height = 0;
            myProjectValData5.Height = 0;
            myProjectValData6.Height = 0;
            myProjectValData7.Height = 0;
            myProjectValData8.Height = 0;
            myProjectValData9.Height = 0;



            // A Height of NaN is WPF's Auto, so an opened section sizes to its content. A skipped
            // section stays collapsed with height 0.
            if (modelsets.Count > 0)
            {
                myProjectValData1.Visibility = Visibility.Visible;
                myProjectValData1.Height = Double.NaN;
            }
            else
                myProjectValData1.Visibility = Visibility.Collapsed;
            // Clearing ItemsSource is what makes the parameterless OnPredictionOpen rebind this
            // grid, because that method binds only grids whose ItemsSource is null.
            Valmodels.ItemsSource = null;


            if (plsmodels.Count > 0)
            {
                myProjectValData2.Visibility = Visibility.Visible;
                myProjectValData2.Height = Double.NaN;
            }
            else
                myProjectValData2.Visibility = Visibility.Collapsed;
            ValPLSmodels.ItemsSource = null;



            if (localmodels.Count > 0)
            {
                myProjectValData3.Visibility = Visibility.Visible;
                myProjectValData3.Height = Double.NaN;
            }
            else
                myProjectValData3.Visibility = Visibility.Collapsed;
            ValLOCALmodels.ItemsSource = null;


            if (svmmodels.Count > 0)
            {
                myProjectValData4.Visibility = Visibility.Visible;
                myProjectValData4.Height = Double.NaN;
            }
            else
                myProjectValData4.Visibility = Visibility.Collapsed;
            ValSVMmodels.ItemsSource = null;

            // Section numbers don't follow the order in the code: ANN uses 7, DA uses 9, PCA uses
            // 5, MLR uses 6 and section 8 depends on EXPERT.
            if (annmodels.Count > 0)
            {
                myProjectValData7.Visibility = Visibility.Visible;
                myProjectValData7.Height = Double.NaN;
            }
            else
                myProjectValData7.Visibility = Visibility.Collapsed;
            ValANNmodels.ItemsSource = null;



            if (damodels.Count > 0)
            {
                myProjectValData9.Visibility = Visibility.Visible;
                myProjectValData9.Height = Double.NaN;
            }
            else
                myProjectValData9.Visibility = Visibility.Collapsed;
            ValDAmodels.ItemsSource = null;

            if (pcamodels.Count > 0)
            {
                myProjectValData5.Visibility = Visibility.Visible;
                myProjectValData5.Height = Double.NaN;
            }
            else
                myProjectValData5.Visibility = Visibility.Collapsed;
            ValPCAmodels.ItemsSource = null;


            if (mlrmodels.Count > 0)
            {
                myProjectValData6.Visibility = Visibility.Visible;
                myProjectValData6.Height = Double.NaN;
            }
            else
                myProjectValData6.Visibility = Visibility.Collapsed;
            ValMLRmodels.ItemsSource = null;



            // Section 8 depends on the EXPERT flag rather than on a model count, and no grid's
            // ItemsSource is reset for it.
            if (EXPERT)
            {
                myProjectValData8.Visibility = Visibility.Visible;
                myProjectValData8.Height = Double.NaN;
            }
            else
                myProjectValData8.Visibility = Visibility.Collapsed;



            // This can only turn UseAll on; an unchecked myAutoAdd leaves UseAll unchanged. It
            // must run before the overload, which copies UseAll into flag_all.
            if (myAutoAdd.IsChecked == true)
                UseAll.IsChecked = true;
            // The shared setup runs last because it relies on the visibilities and ItemsSource
            // resets made above.
            OnPredictionOpen();
        }

        /// <summary>
        /// Holds the setup common to opening the prediction view: it clears the screen, binds the
        /// series grid and any unbound visible model grid, restores the active series and copies
        /// option checkboxes into flags.
        /// </summary>
        private void OnPredictionOpen()
        {
            ClearScreen();

            myTC_ValidationLeft.Visibility = Visibility.Visible;
            myValidationInput.Visibility = Visibility.Visible;

            Valseries.Visibility = Visibility.Visible;
            // Single selection means at most one series is chosen for prediction at a time.
            Valseries.SelectionMode = DataGridSelectionMode.Single;
            // The limit is 100 less than the window's Height at the time of this call; later
            // resizing doesn't update it.
            Valseries.MaxHeight = this.Height - 100;

            // Removing a handler that isn't attached does nothing. Removing both first keeps
            // repeated calls from attaching OnPreListSelect more than once, and drops
            // OnNetPreListSelect if it was attached, so a click runs only OnPreListSelect.
            myPreListBtn.Click -= OnPreListSelect;
            myPreListBtn.Click -= OnNetPreListSelect;

            myPreListBtn.Click += OnPreListSelect;

            myPreListBtn.Visibility = Visibility.Visible;

            // These three buttons start disabled on opening; nothing in this method enables them.
            myValFinish.IsEnabled = false;
            myValOptions.IsEnabled = false;
            myValDocument.IsEnabled = false;

            // Removing any filter left on the view lets every entry of project.series show.
            Valseries.Items.Filter = null;

            Valseries.AutoGenerateColumns = false;

            Valseries.ItemsSource = project.series;

            // Columns are addressed by fixed index; Valseries needs at least four columns and each
            // model grid at least three, otherwise these lines throw.
            Valseries.Columns[1].Visibility = Visibility.Visible;
            Valseries.Columns[3].Visibility = Visibility.Collapsed;

            Valmodels.Columns[1].Width = 200;
            Valmodels.Columns[2].Visibility = Visibility.Visible;

            ValPLSmodels.Columns[1].Width = 200;
            ValPLSmodels.Columns[2].Visibility = Visibility.Visible;

            ValMLRmodels.Columns[1].Width = 200;
            ValMLRmodels.Columns[2].Visibility = Visibility.Visible;

            ValLOCALmodels.Columns[1].Width = 200;
            ValLOCALmodels.Columns[2].Visibility = Visibility.Visible;

            ValSVMmodels.Columns[1].Width = 200;
            ValSVMmodels.Columns[2].Visibility = Visibility.Visible;

            ValANNmodels.Columns[1].Width = 200;
            ValANNmodels.Columns[2].Visibility = Visibility.Visible;

            ValDAmodels.Columns[1].Width = 200;
            ValDAmodels.Columns[2].Visibility = Visibility.Visible;

            ValPCAmodels.Columns[1].Width = 200;
            ValPCAmodels.Columns[2].Visibility = Visibility.Visible;

            // ElementAt(0) requires defaults to have at least one entry. When its SerialCheck is
            // 0, the series column 1 and each model grid's column 2 are hidden, and the model name
            // column widens from 200 to 250.
            if (defaults.ElementAt(0).SerialCheck == 0)
            {
                Valseries.Columns[1].Visibility = Visibility.Collapsed;

                Valmodels.Columns[1].Width = 250;
                Valmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValPLSmodels.Columns[1].Width = 250;
                ValPLSmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValMLRmodels.Columns[1].Width = 250;
                ValMLRmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValLOCALmodels.Columns[1].Width = 250;
                ValLOCALmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValSVMmodels.Columns[1].Width = 250;
                ValSVMmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValANNmodels.Columns[1].Width = 250;
                ValANNmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValDAmodels.Columns[1].Width = 250;
                ValDAmodels.Columns[2].Visibility = Visibility.Collapsed;

                ValPCAmodels.Columns[1].Width = 250;
                ValPCAmodels.Columns[2].Visibility = Visibility.Collapsed;
            }

            // The grid is bound only when it is visible and unbound. handleSelection is cleared
            // while UnselectAll runs, so code that consults it can tell this reset apart from a
            // user's selection.
            if (Valmodels.Visibility == Visibility.Visible && Valmodels.ItemsSource == null)
            {
                Valmodels.AutoGenerateColumns = false;
                Valmodels.ItemsSource = project.modelsets;
                handleSelection = false;
                Valmodels.UnselectAll();
                handleSelection = true;
            }

            if (ValPLSmodels.Visibility == Visibility.Visible && ValPLSmodels.ItemsSource == null)
            {
                ValPLSmodels.AutoGenerateColumns = false;
                ValPLSmodels.ItemsSource = project.plsmodels;
                handleSelection = false;
                ValPLSmodels.UnselectAll();
                handleSelection = true;
            }

            if (ValLOCALmodels.Visibility == Visibility.Visible && ValLOCALmodels.ItemsSource == null)
            {
                ValLOCALmodels.AutoGenerateColumns = false;
                ValLOCALmodels.ItemsSource = project.localmodels;
                handleSelection = false;
                ValLOCALmodels.UnselectAll();
                handleSelection = true;
            }

            if (ValSVMmodels.Visibility == Visibility.Visible && ValSVMmodels.ItemsSource == null)
            {
                ValSVMmodels.AutoGenerateColumns = false;
                ValSVMmodels.ItemsSource = project.svmmodels;
                handleSelection = false;
                ValSVMmodels.UnselectAll();
                handleSelection = true;
            }

            if (ValANNmodels.Visibility == Visibility.Visible && ValANNmodels.ItemsSource == null)
            {
                ValANNmodels.AutoGenerateColumns = false;
                ValANNmodels.ItemsSource = project.annmodels;
                handleSelection = false;
                ValANNmodels.UnselectAll();
                handleSelection = true;
            }



            if (ValDAmodels.Visibility == Visibility.Visible && ValDAmodels.ItemsSource == null)
            {
                ValDAmodels.AutoGenerateColumns = false;
                ValDAmodels.ItemsSource = project.damodels;
                handleSelection = false;
                ValDAmodels.UnselectAll();
                handleSelection = true;



            }

            if (ValPCAmodels.Visibility == Visibility.Visible && ValPCAmodels.ItemsSource == null)
            {
                ValPCAmodels.AutoGenerateColumns = false;
                ValPCAmodels.ItemsSource = project.pcamodels;
                handleSelection = false;
                ValPCAmodels.UnselectAll();
                handleSelection = true;
            }



            if (ValMLRmodels.Visibility == Visibility.Visible && ValMLRmodels.ItemsSource == null)
            {
                ValMLRmodels.AutoGenerateColumns = false;
                ValMLRmodels.ItemsSource = project.mlrmodels;
                handleSelection = false;
                ValMLRmodels.UnselectAll();
                handleSelection = true;
            }



            // Reselects the active series by matching both Name and Group. The loop doesn't stop
            // at a match, so if several entries match, the last one ends up selected.
            if (aktiveserie != null)
            {
                for (int sp = 0; sp < Valseries.Items.Count; sp++)
                {
                    if (aktiveserie.Name == (Valseries.Items[sp] as Serie).Name &&
                        aktiveserie.Group == (Valseries.Items[sp] as Serie).Group)
                    {
                        Valseries.SelectedIndex = sp;
                    }
                }
            }



            // IsChecked is a bool?, and comparing with true treats an indeterminate (null) state
            // like false. These flags are copied once each time the view opens.
            if (UseAll.IsChecked == true)
                flag_all = true;
            else
                flag_all = false;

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
        }

        /// <summary>
        /// Lets the parameterless OnPreListSelect be attached as the predict button's Click
        /// handler.
        /// </summary>
        private void OnPreListSelect(object sender, RoutedEventArgs e)
        {
            OnPreListSelect();
        }

        /// <summary>
        /// Returns false at the first check the array fails and true otherwise; a null filter
        /// accepts every array. gates[0] is read without a count check, so a non-null filter needs
        /// at least one gate. A misconfigured gate raises OnWarning and skips that check instead of
        /// rejecting the array.
        /// </summary>
        bool ApplyFilter(float[] spect, Filter filter)
        {
            if (filter == null)
                return true;

            bool usetunnel1 = filter.gates[0].tunnel;
            bool usetunnel2 = false;
            bool usetunnel3 = false;

            double ofs_max = filter.gates[0].Max;
            double ofs_min = filter.gates[0].Min;
            double ofs_wl = filter.gates[0].Wl;

            // Gates that aren't present default to Max 8, Min 0 and Wl 0. A Wl of 0 switches off
            // the point check, and tunnels replace a 0 position with spc.sw or spc.ew. So with one
            // gate and tunnel on, the band runs from gate 1's limits to 0..8 at spc.ew.
            double ofs_max2 = 8f;
            double ofs_min2 = 0;
            double ofs_wl2 = 0;


            double ofs_max3 = 8f;
            double ofs_min3 = 0;
            double ofs_wl3 = 0;

            double ofs_max4 = 8f;
            double ofs_min4 = 0;
            double ofs_wl4 = 0;

            if (filter.gates.Count > 1)
            {
                usetunnel2 = filter.gates[1].tunnel;

                ofs_max2 = filter.gates[1].Max;
                ofs_min2 = filter.gates[1].Min;
                ofs_wl2 = filter.gates[1].Wl;
            }
            if (filter.gates.Count > 2)
            {
                usetunnel3 = filter.gates[2].tunnel;

                ofs_max3 = filter.gates[2].Max;
                ofs_min3 = filter.gates[2].Min;
                ofs_wl3 = filter.gates[2].Wl;
            }
            // The fourth gate's tunnel flag is never read; gate 4 only serves as the far end of
            // tunnel 3.
            if (filter.gates.Count > 3)
            {
                ofs_max4 = filter.gates[3].Max;
                ofs_min4 = filter.gates[3].Min;
                ofs_wl4 = filter.gates[3].Wl;
            }



            // A gate that is an end of an active tunnel gets no point check. Gate 1 is checked
            // when tunnel 1 is off, gate 2 when tunnels 1 and 2 are off, gate 3 when tunnels 2 and
            // 3 are off, and gate 4 when tunnel 3 is off.
            if (!usetunnel1)
            {
                if (ofs_wl > 0)
                {

                    // Reversed limits produce a warning and skip this gate; the array is not
                    // rejected for it.
                    if (ofs_min > ofs_max)
                    {
                        OnWarning("Lower limit ('" + ofs_min + "') is higher than upper limit ('" + ofs_max + "').");
                    }
                    else
                    {
                        // ofs measures ofs_wl from spc.sw in steps of (spc.ew - spc.sw) / (spc.nw
                        // - 1). With spc.sw 400, spc.ew 1000 and spc.nw 301 the step is 2, so
                        // ofs_wl 455 gives 27.5, and ofs_point truncates that to 27.
                        double ofs = (ofs_wl - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                        int ofs_point = (int)ofs;
                        // Positions outside index 0 to spc.nw - 1 only warn. With the numbers
                        // above, 1001 gives 300.5, which is past 300, so the check is skipped.
                        if (ofs < 0 || ofs > spc.nw - 1)
                        {
                            OnWarning("Wavelength position ('" + ofs_wl + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                        }
                        else
                        {
                            // A whole-number position tests one sample. A fractional one requires
                            // both neighbours (27 and 28 for 27.5) to lie within Min and Max
                            // inclusive. In that case ofs is below spc.nw - 1, so ofs_point + 1
                            // stays in range.
                            if (ofs % 1 == 0)
                            {
                                if (spect[ofs_point] > ofs_max)
                                    return false;
                                if (spect[ofs_point] < ofs_min)
                                    return false;
                            }
                            else
                            {
                                if (spect[ofs_point] > ofs_max)
                                    return false;
                                if (spect[ofs_point + 1] > ofs_max)
                                    return false;
                                if (spect[ofs_point] < ofs_min)
                                    return false;
                                if (spect[ofs_point + 1] < ofs_min)
                                    return false;
                            }
                        }
                    }
                }
            }

            // The gate 2 point check uses the same steps as gate 1.
            if (!usetunnel1 && !usetunnel2)
            {
                if (ofs_wl2 > 0)
                {

                    if (ofs_min2 > ofs_max2)
                    {
                        OnWarning("Lower limit ('" + ofs_min2 + "') is higher than upper limit ('" + ofs_max2 + "').");
                    }
                    else
                    {
                        double ofs = (ofs_wl2 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                        int ofs_point = (int)ofs;
                        if (ofs < 0 || ofs > spc.nw - 1)
                        {
                            OnWarning("Wavelength position ('" + ofs_wl2 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                        }
                        else
                        {
                            if (ofs % 1 == 0)
                            {
                                if (spect[ofs_point] > ofs_max2)
                                    return false;
                                if (spect[ofs_point] < ofs_min2)
                                    return false;
                            }
                            else
                            {
                                if (spect[ofs_point] > ofs_max2)
                                    return false;
                                if (spect[ofs_point + 1] > ofs_max2)
                                    return false;
                                if (spect[ofs_point] < ofs_min2)
                                    return false;
                                if (spect[ofs_point + 1] < ofs_min2)
                                    return false;
                            }
                        }
                    }
                }
            }

            // The gate 3 point check is skipped when gate 3 ends tunnel 2 or starts tunnel 3.
            if (!usetunnel2 && !usetunnel3)
            {
                if (ofs_wl3 > 0)
                {

                    if (ofs_min3 > ofs_max3)
                    {
                        OnWarning("Lower limit ('" + ofs_min3 + "') is higher than upper limit ('" + ofs_max3 + "').");
                    }
                    else
                    {

                        double ofs = (ofs_wl3 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                        int ofs_point = (int)ofs;
                        if (ofs < 0 || ofs > spc.nw - 1)
                        {
                            OnWarning("Wavelength position ('" + ofs_wl3 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                        }
                        else
                        {
                            if (ofs % 1 == 0)
                            {
                                if (spect[ofs_point] > ofs_max3)
                                    return false;
                                if (spect[ofs_point] < ofs_min3)
                                    return false;
                            }
                            else
                            {
                                if (spect[ofs_point] > ofs_max3)
                                    return false;
                                if (spect[ofs_point + 1] > ofs_max3)
                                    return false;
                                if (spect[ofs_point] < ofs_min3)
                                    return false;
                                if (spect[ofs_point + 1] < ofs_min3)
                                    return false;
                            }
                        }
                    }
                }
            }

            // The gate 4 point check depends only on tunnel 3 being off.
            if (!usetunnel3)
            {
                if (ofs_wl4 > 0)
                {

                    if (ofs_min4 > ofs_max4)
                    {
                        OnWarning("Lower limit ('" + ofs_min4 + "') is higher than upper limit ('" + ofs_max4 + "').");
                    }
                    else
                    {

                        double ofs = (ofs_wl4 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                        int ofs_point = (int)ofs;
                        if (ofs < 0 || ofs > spc.nw - 1)
                        {
                            OnWarning("Wavelength position ('" + ofs_wl4 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                        }
                        else
                        {
                            if (ofs % 1 == 0)
                            {
                                if (spect[ofs_point] > ofs_max4)
                                    return false;
                                if (spect[ofs_point] < ofs_min4)
                                    return false;
                            }
                            else
                            {
                                if (spect[ofs_point] > ofs_max4)
                                    return false;
                                if (spect[ofs_point + 1] > ofs_max4)
                                    return false;
                                if (spect[ofs_point] < ofs_min4)
                                    return false;
                                if (spect[ofs_point + 1] < ofs_min4)
                                    return false;
                            }
                        }
                    }
                }
            }

            // Tunnel 1 is a band from gate 1's position to gate 2's, along which the upper and
            // lower limits change linearly. Missing positions default to spc.sw at the start and
            // spc.ew at the end.
            if (usetunnel1)
            {
                if (ofs_wl == 0)
                    ofs_wl = spc.sw;
                if (ofs_wl2 == 0)
                    ofs_wl2 = spc.ew;

                // Reversed or out-of-range positions only warn, and checking goes on with the
                // computed indexes. If ofs_point2 is below ofs_point, no index qualifies and the
                // tunnel passes.
                if (ofs_wl2 < ofs_wl)
                {
                    OnWarning("The 2. wavelength position ('" + ofs_wl2 + "') needs to be larger than the 1. ('" + ofs_wl + "').");
                }

                double ofs = (ofs_wl - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }

                ofs = (ofs_wl2 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point2 = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl2 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }
                // Only indexes from 0 to spc.nw - 1 are visited, so ends outside that range are
                // clipped, and spect needs at least spc.nw entries. With ofs_point 10, ofs_point2
                // 20, ofs_max 1.0 and ofs_max2 2.0, the upper bound at i = 15 is 1.5. If both
                // points are equal, the fraction is 0/0 = NaN, both comparisons are false, and
                // that index never rejects.
                for (int i = 0; i < spc.nw; i++)
                {
                    if ((i >= ofs_point && i <= ofs_point2))
                    {
                        if (spect[i] > ofs_max + ((ofs_max2 - ofs_max) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                        if (spect[i] < ofs_min + ((ofs_min2 - ofs_min) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                    }
                }
            }

            // Tunnel 2 runs from gate 2 to gate 3. It reads ofs_wl2 after tunnel 1 may have set it
            // to spc.ew, and here a zero ofs_wl2 also becomes spc.ew. With tunnels 1 and 2 on,
            // gate 2 is the shared corner of one band from gate 1 through gate 2 to gate 3.
            if (usetunnel2)
            {
                if (ofs_wl2 == 0)
                    ofs_wl2 = spc.ew;
                if (ofs_wl3 == 0)
                    ofs_wl3 = spc.ew;

                if (ofs_wl3 < ofs_wl2)
                {
                    OnWarning("The 3. wavelength position ('" + ofs_wl3 + "') needs to be larger than the 2. ('" + ofs_wl2 + "').");
                }

                double ofs = (ofs_wl2 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl2 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }

                ofs = (ofs_wl3 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point2 = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl3 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }

                for (int i = 0; i < spc.nw; i++)
                {
                    if ((i >= ofs_point && i <= ofs_point2))
                    {
                        if (spect[i] > ofs_max2 + ((ofs_max3 - ofs_max2) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                        if (spect[i] < ofs_min2 + ((ofs_min3 - ofs_min2) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                    }
                }
            }

            // Tunnel 3 runs from gate 3 to gate 4, and a zero position at either end becomes
            // spc.ew.
            if (usetunnel3)
            {
                if (ofs_wl3 == 0)
                    ofs_wl3 = spc.ew;
                if (ofs_wl4 == 0)
                    ofs_wl4 = spc.ew;

                if (ofs_wl4 < ofs_wl3)
                {
                    OnWarning("The 4. wavelength position ('" + ofs_wl4 + "') needs to be larger than the 3. ('" + ofs_wl3 + "').");
                }

                double ofs = (ofs_wl3 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl3 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }

                ofs = (ofs_wl4 - spc.sw) / ((spc.ew - spc.sw) / (spc.nw - 1));
                int ofs_point2 = (int)ofs;
                if (ofs < 0 || ofs > spc.nw - 1)
                {
                    OnWarning("Wavelength position ('" + ofs_wl4 + "') not inside spectrum ('" + spc.sw + "-" + spc.ew + "').");
                }

                for (int i = 0; i < spc.nw; i++)
                {
                    if ((i >= ofs_point && i <= ofs_point2))
                    {
                        if (spect[i] > ofs_max3 + ((ofs_max4 - ofs_max3) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                        if (spect[i] < ofs_min3 + ((ofs_min4 - ofs_min3) * ((float)(i - ofs_point) / (float)(ofs_point2 - ofs_point))))
                        {
                            return false;
                        }
                    }
                }
            }


            // Reached when every active check either passed or was skipped with a warning.
            return true;
        }
    }
}
