/*
 * Builds the per-sample table of the validation view from whichever item is selected. The choices,
 * checked in this order, are a prediction or a variable-selection validation in one grid, or a
 * swipe validation in another. Each branch turns parallel arrays on the selected item (names,
 * predictions, lab values, leverage and outlier figures) into ValSample rows. It then shows,
 * hides, relabels and styles columns by fixed index, so the grid's column order must match these
 * indices. The swipe branch also gathers matching rows from newvValidations and newSubValidations
 * for the factor and group lists, draws a start-factor map for local models and remaps class codes
 * for discriminant models. Shared fields such as defaults, T2limit, GHlimit, NHlimit, toplot and
 * nmdl7 carry settings and results between these steps and other code.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Accord.Statistics;
using System.Collections.ObjectModel;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Accord.Neuro;
using Accord.Neuro.ActivationFunctions;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.MachineLearning.VectorMachines;
using RDotNet;
using System.Windows;
using Accord.Math;
using Newtonsoft.Json;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        #region GUI handling

        /// <summary>
        /// The number formats of the value columns are rebound on every call, before any branch
        /// runs, because the discriminant branch below overwrites Lab, NIRS and L with fixed
        /// formats; without this step those formats would stay for the next selection. The digit
        /// counts come from the first defaults entry, so DecimalsResults 2 gives "N2" and 12.3456
        /// shows as 12.35. Result columns 2 to 4 use DecimalsResults, and outlier columns 6, 7, 9,
        /// 10 and 11 use DecimalsOutlier.
        /// </summary>
        private void OnValListShow()
        {
            ObservableCollection<Validation> DataGridValidations = new ObservableCollection<Validation>();

            //decimal shows
            (myValListData.Columns[2] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Lab") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults.ToString() };
            (myValListData.Columns[3] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("NIRS") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults.ToString() };
            (myValListData.Columns[4] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Diff") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults.ToString() };

            (myValListData.Columns[6] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("H") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier.ToString() };
            (myValListData.Columns[7] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("nH") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier.ToString() };
            (myValListData.Columns[9] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("T2") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier.ToString() };
            (myValListData.Columns[10] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("L") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier.ToString() };
            (myValListData.Columns[11] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Ex") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier.ToString() };

            //Classical datagrid
            if (myValidationData.SelectedItem is Prediction)
            {
                // The branch is picked by the type of the first selected item, but the loop runs
                // over every selected item; each pass builds its own collection and assigns it as
                // ItemsSource, so only the last selected prediction stays on screen.
                foreach (Prediction val in myValidationData.SelectedItems)
                {
                    ObservableCollection<ValSample> valSample = new ObservableCollection<ValSample>();

                    // One ValSample is made per entry of Names, and Pre, lH, lnH and Neighbor are
                    // read at the same index, so they must be at least as long as Names. Lab is
                    // not filled here, and the Lab and Diff columns are hidden below.
                    for (int i = 0; i < val.Names.Length; i++)
                    {
                        ValSample vs = new ValSample();
                        vs.Position = i + 1;
                        vs.Name = val.Names[i];
                        vs.NIRS = val.Pre[i];
                        vs.H = val.lH[i];
                        vs.nH = val.lnH[i];
                        vs.Neighbor = val.Neighbor[i];

                        // Placeholder entries with no name and both NIRS and Lab equal to zero are
                        // skipped, so Position keeps the array index plus one and the list may
                        // have gaps in it.
                        if (vs.Name == null && vs.NIRS == 0 && vs.Lab == 0)
                        {
                            //no addition
                        }
                        else
                            valSample.Add(vs);
                    }

                    myValListData.AutoGenerateColumns = false;
                    // Columns 2 and 4 show Lab and Diff, which this branch never fills, so they
                    // are hidden; the other branches make them visible again.
                    myValListData.Columns[2].Visibility = Visibility.Hidden;
                    myValListData.Columns[4].Visibility = Visibility.Hidden;
                    myValListData.Columns[6].CellStyle = newCellStyleGH("H");
                    myValListData.Columns[7].CellStyle = newCellStyleNH("nH");
                    myValListData.Columns[9].CellStyle = newCellStyleT2("T2");
                    // The header tooltips round the shared GHlimit and NHlimit fields to one
                    // decimal, so a limit of 3.04 shows as "gH limit: 3". Both fields are only
                    // read here.
                    Style ghstyle = new Style(typeof(DataGridColumnHeader));
                    ghstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + System.Math.Round(GHlimit, 1).ToString()));
                    myValListData.Columns[6].HeaderStyle = ghstyle;

                    Style nhstyle = new Style(typeof(DataGridColumnHeader));
                    nhstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + System.Math.Round(NHlimit, 1).ToString()));
                    myValListData.Columns[7].HeaderStyle = nhstyle;

                    myValListData.ItemsSource = valSample;
                }
            }
            //variable selection validation
            else if (myValidationData.SelectedItem is Validation)
            {
                // Rows are built as above, plus reference values and the figures derived from
                // them. As in the prediction branch, each selected validation replaces
                // ItemsSource, which leaves the last one displayed.
                foreach (Validation val in myValidationData.SelectedItems)
                {
                    ObservableCollection<ValSample> valSample = new ObservableCollection<ValSample>();

                    for (int i = 0; i < val.Names.Length; i++)
                    {
                        ValSample vs = new ValSample();
                        vs.Position = i + 1;
                        vs.Name = val.Names[i];
                        vs.Lab = val.Lab[i];
                        vs.NIRS = val.Pre[i];

                        // Lab values at or below 0.0001 count as missing, so Diff and t are left
                        // unassigned for that row. Example: Pre 12.5, Lab 12.0 and SEP 0.25 give
                        // Diff 0.5 and t = 0.5 / 0.25 = 2.
                        if (val.Lab[i] > 0.0001)
                            vs.Diff = val.Pre[i] - val.Lab[i];
                        vs.H = val.lH[i];
                        vs.nH = val.lnH[i];
                        // T2 is derived as leverage times the number of factors, e.g. lH 0.12 with
                        // 5 factors gives 0.6.
                        vs.T2 = val.lH[i] * val.Factors;
                        vs.nH = val.lnH[i];
                        // lL and lEx are optional here: when either array is null, L or Ex is left
                        // unset for every row.
                        if (val.lL != null)
                            vs.L = val.lL[i];
                        if (val.lEx != null)
                            vs.Ex = val.lEx[i];

                        vs.Neighbor = val.Neighbor[i];

                        if (val.Annotations != null)
                            vs.Annotation = val.Annotations[i];

                        // t is computed in float, so an SEP of zero yields infinity or NaN instead
                        // of an exception.
                        if (val.Lab[i] > 0.0001)
                            vs.t = (float)(val.Pre[i] - val.Lab[i]) / (float)val.SEP;

                        if (vs.Name == null && vs.NIRS == 0 && vs.Lab == 0)
                        {
                            //no addition
                        }
                        else
                            valSample.Add(vs);
                    }
                    // The validation's own T2 limit is copied to the shared field before the T2
                    // header tooltip is built from it below, rounded to two decimals.
                    T2limit = val.T2limit;
                    myValListData.AutoGenerateColumns = false;
                    myValListData.Columns[2].Visibility = Visibility.Visible;
                    myValListData.Columns[4].Visibility = Visibility.Visible;
                    myValListData.Columns[6].CellStyle = newCellStyleGH("H");
                    myValListData.Columns[7].CellStyle = newCellStyleNH("nH");
                    myValListData.Columns[9].CellStyle = newCellStyleT2("T2");

                    Style ghstyle = new Style(typeof(DataGridColumnHeader));
                    ghstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + System.Math.Round(GHlimit, 1).ToString()));
                    myValListData.Columns[6].HeaderStyle = ghstyle;

                    Style nhstyle = new Style(typeof(DataGridColumnHeader));
                    nhstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + System.Math.Round(NHlimit, 1).ToString()));
                    myValListData.Columns[7].HeaderStyle = nhstyle;

                    Style t2style = new Style(typeof(DataGridColumnHeader));
                    t2style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\nlimit: " + System.Math.Round(T2limit, 2).ToString()));
                    myValListData.Columns[9].HeaderStyle = t2style;

                    myValListData.ItemsSource = valSample;
                    // Columns 5 to 12 are first all made visible, and then the DisplayOutlier
                    // setting hides some of them, so a column hidden for an earlier selection
                    // comes back when its flag is set.
                    myValListData.Columns[5].Visibility = Visibility.Visible;
                    myValListData.Columns[6].Visibility = Visibility.Visible;
                    myValListData.Columns[7].Visibility = Visibility.Visible;
                    myValListData.Columns[8].Visibility = Visibility.Visible;
                    myValListData.Columns[9].Visibility = Visibility.Visible;
                    myValListData.Columns[10].Visibility = Visibility.Visible;
                    myValListData.Columns[11].Visibility = Visibility.Visible;
                    myValListData.Columns[12].Visibility = Visibility.Visible;
                    // DisplayOutlier is read as a bit mask through remainders: 1 keeps column 6
                    // (H), 2 keeps columns 7 and 8, 4 keeps column 9 (T2), 8 keeps column 10 (L)
                    // and 16 keeps column 11 (Ex). Example: 21 = 16 + 4 + 1 keeps Ex, T2 and H and
                    // hides L, nH and column 8. A negative value gives negative remainders and
                    // hides all of them.
                    if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
                    {
                        myValListData.Columns[11].Visibility = Visibility.Hidden;
                    }
                    if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
                    {
                        myValListData.Columns[10].Visibility = Visibility.Hidden;
                    }
                    if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
                    {
                        myValListData.Columns[9].Visibility = Visibility.Hidden;
                    }
                    if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
                    {
                        myValListData.Columns[8].Visibility = Visibility.Hidden;
                        myValListData.Columns[7].Visibility = Visibility.Hidden;
                    }
                    if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
                    {
                        myValListData.Columns[6].Visibility = Visibility.Hidden;
                    }
                }
            }
            //swipe validation
            else if (myNewValidationData.SelectedItem is Validation)
            {
                // Only the first selected swipe validation is shown; a null first item ends the
                // method before NummericChanged runs.
                Validation val = myNewValidationData.SelectedItems[0] as Validation;
                if (val == null)
                    return;
                ObservableCollection<ValSample> valSample = new ObservableCollection<ValSample>();

                // Rows are built as in the branch above, with T2 taken from the already copied H.
                for (int i = 0; i < val.Names.Length; i++)
                {
                    ValSample vs = new ValSample();
                    vs.Position = i + 1;
                    vs.Name = val.Names[i];
                    vs.Lab = val.Lab[i];
                    vs.NIRS = val.Pre[i];

                    if (val.Lab[i] > 0.0001)
                        vs.Diff = val.Pre[i] - val.Lab[i];
                    vs.H = val.lH[i];
                    vs.nH = val.lnH[i];
                    vs.T2 = vs.H * val.Factors;
                    // Unlike the branch above, lL, lEx and Annotations are read without null
                    // checks, so a swipe validation must carry all three arrays with at least as
                    // many entries as Names.
                    vs.L = val.lL[i];
                    vs.Ex = val.lEx[i];
                    vs.Neighbor = val.Neighbor[i];

                    if (val.Lab[i] > 0.0001)
                        vs.t = (float)(val.Pre[i] - val.Lab[i]) / (float)val.SEP;

                    vs.Annotation = val.Annotations[i];

                    if (vs.Name == null && vs.NIRS == 0 && vs.Lab == 0)
                    {
                        //no addition
                    }
                    else
                        valSample.Add(vs);
                }
                T2limit = val.T2limit;
                myValListData.AutoGenerateColumns = false;
                myValListData.Columns[2].Visibility = Visibility.Visible;
                myValListData.Columns[4].Visibility = Visibility.Visible;
                myValListData.Columns[6].CellStyle = newCellStyleGH("H");
                myValListData.Columns[7].CellStyle = newCellStyleNH("nH");
                myValListData.Columns[9].CellStyle = newCellStyleT2("T2");

                Style ghstyle = new Style(typeof(DataGridColumnHeader));
                ghstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + System.Math.Round(GHlimit, 1).ToString()));
                myValListData.Columns[6].HeaderStyle = ghstyle;

                Style nhstyle = new Style(typeof(DataGridColumnHeader));
                nhstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + System.Math.Round(NHlimit, 1).ToString()));
                myValListData.Columns[7].HeaderStyle = nhstyle;

                Style t2style = new Style(typeof(DataGridColumnHeader));
                t2style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\nlimit: " + System.Math.Round(T2limit, 2).ToString()));
                myValListData.Columns[9].HeaderStyle = t2style;



                // Here column visibility is set before ItemsSource, and the model-type blocks
                // further down may hide columns again, so the DisplayOutlier choice is only the
                // starting point.
                myValListData.Columns[5].Visibility = Visibility.Visible;
                myValListData.Columns[6].Visibility = Visibility.Visible;
                myValListData.Columns[7].Visibility = Visibility.Visible;
                myValListData.Columns[8].Visibility = Visibility.Visible;
                myValListData.Columns[9].Visibility = Visibility.Visible;
                myValListData.Columns[10].Visibility = Visibility.Visible;
                myValListData.Columns[11].Visibility = Visibility.Visible;
                myValListData.Columns[12].Visibility = Visibility.Visible;
                if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
                {
                    myValListData.Columns[11].Visibility = Visibility.Hidden;
                }
                if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
                {
                    myValListData.Columns[10].Visibility = Visibility.Hidden;
                }
                if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
                {
                    myValListData.Columns[9].Visibility = Visibility.Hidden;
                }
                if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
                {
                    myValListData.Columns[8].Visibility = Visibility.Hidden;
                    myValListData.Columns[7].Visibility = Visibility.Hidden;
                }
                if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
                {
                    myValListData.Columns[6].Visibility = Visibility.Hidden;
                }
                myValListData.ItemsSource = valSample;

                // The view moves back to the first tab when the selected tab would be a hidden
                // one. The factor-list check sees the visibility left by the previous call,
                // because that list's visibility is only recomputed further down.
                if (TC_Val.SelectedIndex > 2 && myValidation2D.Visibility == System.Windows.Visibility.Hidden)
                    TC_Val.SelectedIndex = 0;
                else if (TC_Val.SelectedIndex > 1 && myValidationFactorList.Visibility == System.Windows.Visibility.Hidden)
                    TC_Val.SelectedIndex = 0;

                // Every entry of newvValidations with the same Position as the selected validation
                // is collected and scanned: maxf becomes the largest Factors value, any positive
                // Startfactor sets used, and a Startfactor of -1 sets realline.
                ObservableCollection<Validation> factors = new ObservableCollection<Validation>();

                int maxf = 0;
                bool used = false;
                bool realline = false;
                bool mlrline = false;
                bool annline = false;
                bool da = false;
                for (int i = 0; i < newvValidations.Count; i++)
                {
                    if (newvValidations.ElementAt<Validation>(i).Position == val.Position)
                    {
                        factors.Add(newvValidations.ElementAt(i));

                        if (newvValidations.ElementAt(i).Factors > maxf)
                            maxf = newvValidations.ElementAt(i).Factors;
                        if (newvValidations.ElementAt(i).Startfactor > 0)
                            used = true;
                        if (newvValidations.ElementAt(i).Startfactor == -1)
                            realline = true;
                    }
                }

                // The model type is compared in lower case, so "SVM" and "svm" match alike. These
                // flags add to those from the scan, so an SVM model gets realline even without a
                // -1 start factor.
                if ((myNewValidationData.SelectedItem as Validation).Model.Type.ToLower().Equals("svm"))
                    realline = true;
                if ((myNewValidationData.SelectedItem as Validation).Model.Type.ToLower().Equals("ann"))
                    annline = true;
                if ((myNewValidationData.SelectedItem as Validation).Model.Type.ToLower().Equals("mlr"))
                    mlrline = true;
                if ((myNewValidationData.SelectedItem as Validation).Model.Type.ToLower().Equals("local"))
                    used = true;
                if ((myNewValidationData.SelectedItem as Validation).Model.Type.ToLower().Equals("da"))
                    da = true;

                myValFactorList.ItemsSource = null;
                myValidationFactorList.Visibility = System.Windows.Visibility.Hidden;
                // The factor list appears whenever newvValidations holds any entry, even if none
                // matched this Position, in which case it shows an empty list.
                if (newvValidations.Count > 0)
                {
                    myValidationFactorList.Visibility = System.Windows.Visibility.Visible;
                    myValFactorList.AutoGenerateColumns = false;
                    myValFactorList.ItemsSource = factors;
                }

                // The default layout and headers are restored before the type blocks below change
                // them; without this step, a header such as "Cost" or "Group" set for an earlier
                // model would remain for the next selection.
                myValLOCAL.Visibility = System.Windows.Visibility.Hidden;
                myValFactorList.Columns[0].Visibility = System.Windows.Visibility.Hidden;

                myValXY.Visibility = System.Windows.Visibility.Visible;
                myValXE.Visibility = System.Windows.Visibility.Visible;
                myValDA.Visibility = System.Windows.Visibility.Hidden;

                myValListData.Columns[8].Header = "Neighbor";
                myValListData.Columns[10].Header = "L";
                myValFactorList.Columns[1].Header = "Factors";
                myValidationFactorList.Header = "Factor list";
                myValFactorList.Columns[8].Header = "ave H";
                myValFactorList.Columns[9].Header = "ave nH";
                myValFactorList.Columns[8].Width = 50;
                myValFactorList.Columns[9].Width = 50;

                // The group list is cleared and hidden first, then filled with the
                // newSubValidations entries of the same Position whenever that collection is not
                // empty.
                myValGroupList.ItemsSource = null;
                myValidationGroupList.Visibility = System.Windows.Visibility.Hidden;

                if (newSubValidations.Count > 0)
                {
                    ObservableCollection<Validation> submodels = new ObservableCollection<Validation>();

                    for (int i = 0; i < newSubValidations.Count; i++)
                    {
                        if (newSubValidations.ElementAt<Validation>(i).Position == val.Position)
                        {
                            submodels.Add(newSubValidations.ElementAt(i));
                        }
                    }
                    myValidationGroupList.Visibility = System.Windows.Visibility.Visible;
                    myValGroupList.AutoGenerateColumns = false;
                    myValGroupList.ItemsSource = submodels;
                }

                // For realline results the sample grid drops columns 5 to 11. The factor list is
                // shown regardless of the check above, with its headers relabelled Pos, Cost and
                // Gamma.
                if (realline)
                {
                    //head for swipe
                    myValListData.Columns[5].Visibility = Visibility.Hidden;
                    myValListData.Columns[6].Visibility = Visibility.Hidden;
                    myValListData.Columns[7].Visibility = Visibility.Hidden;
                    myValListData.Columns[8].Visibility = Visibility.Hidden;
                    myValListData.Columns[9].Visibility = Visibility.Hidden;
                    myValListData.Columns[10].Visibility = Visibility.Hidden;
                    myValListData.Columns[11].Visibility = Visibility.Hidden;

                    // changes for svm
                    myValFactorList.Columns[1].Header = "Pos";

                    myValidationFactorList.Visibility = System.Windows.Visibility.Visible;
                    myValFactorList.Visibility = System.Windows.Visibility.Visible;
                    myValFactorList.Columns[8].Header = "Cost";
                    myValFactorList.Columns[9].Header = "Gamma";


                }

                // ANN results hide the same columns 5 to 11 but keep the factor-list headers set
                // above.
                if (annline)
                {
                    //head for ann-swipe
                    myValListData.Columns[5].Visibility = Visibility.Hidden;
                    myValListData.Columns[6].Visibility = Visibility.Hidden;
                    myValListData.Columns[7].Visibility = Visibility.Hidden;
                    myValListData.Columns[8].Visibility = Visibility.Hidden;
                    myValListData.Columns[9].Visibility = Visibility.Hidden;
                    myValListData.Columns[10].Visibility = Visibility.Hidden;
                    myValListData.Columns[11].Visibility = Visibility.Hidden;
                }

                // For MLR the factor list becomes a list of terms, shown only when this Position
                // had matching rows; column 5 of the sample grid stays visible while columns 6 to
                // 11 are hidden.
                if (mlrline)
                {
                    if (factors.Count == 0)
                        myValidationFactorList.Visibility = System.Windows.Visibility.Hidden;
                    else
                        myValidationFactorList.Visibility = System.Windows.Visibility.Visible;
                    myValidationFactorList.Header = "List of terms";
                    myValFactorList.Columns[1].Header = "Terms";
                    myValFactorList.Columns[8].Header = "Wavelength";
                    myValFactorList.Columns[9].Header = "Data point";
                    myValFactorList.Columns[8].Width = 80;
                    myValFactorList.Columns[9].Width = 80;

                    myValListData.Columns[6].Visibility = Visibility.Hidden;
                    myValListData.Columns[7].Visibility = Visibility.Hidden;
                    myValListData.Columns[8].Visibility = Visibility.Hidden;
                    myValListData.Columns[9].Visibility = Visibility.Hidden;
                    myValListData.Columns[10].Visibility = Visibility.Hidden;
                    myValListData.Columns[11].Visibility = Visibility.Hidden;
                }

                if (used)
                {
                    myValFactorList.Columns[1].Header = "Stop Factor";
                    myValFactorList.Columns[0].Visibility = System.Windows.Visibility.Visible;

                    myValLOCAL.Visibility = System.Windows.Visibility.Visible;
                    // toplot is a square with maxf − 1 cells per side, indexed by row Factors − 2
                    // and column maxf − Startfactor, so every collected row must have Factors and
                    // Startfactor between 2 and maxf. A maxf of 0 makes the size negative and the
                    // allocation throws. Example: maxf 5 gives a 4 × 4 grid, and a row with
                    // Factors 3 and Startfactor 4 writes its RMSEP to toplot[1, 1].
                    toplot = new float[maxf - 1, maxf - 1];
                    int my = 0, mz = 0;
                    for (int i = 0; i < factors.Count; i++)
                    {

                        toplot[factors.ElementAt(i).Factors - 2, maxf - factors.ElementAt(i).Startfactor] = (float)factors.ElementAt(i).RMSEP;
                        // The selected row's start factor and factor count mark the cell to
                        // outline. If several rows are selected the last one wins, and if none is,
                        // the outline sits at (0, 0).
                        if (factors.ElementAt(i).Selected)
                        {
                            my = factors.ElementAt(i).Startfactor;
                            mz = factors.ElementAt(i).Factors;
                        }
                    }

                    Paint2DCorrelation(myValLOCALData2, toplot, maxf - 1, 2, maxf);
                    // The rectangle spans ±0.5 around (factor count, start factor), covering one
                    // cell, with a fill of alpha 0 so only its border of thickness 2 shows. It is
                    // added after Paint2DCorrelation, so it goes onto the model that call leaves
                    // on the plot view.
                    RectangleAnnotation annsel = new RectangleAnnotation
                    {
                        MinimumX = mz - 0.5,
                        MaximumX = mz + 0.5,
                        MinimumY = my - 0.5,
                        MaximumY = my + 0.5,
                        StrokeThickness = 2,
                        Fill = OxyColor.FromArgb(0, 0, 0, 0),
                    };
                    myValLOCALData2.Model.Annotations.Add(annsel);
                }

                // Discriminant models switch to the DA tab and reuse the sample grid: Lab and NIRS
                // show whole numbers, column 8 is relabelled Group, and column 10 may show L with
                // two decimals under "% Rel.".
                if (da)
                {
                    myValidationFactorList.Visibility = System.Windows.Visibility.Hidden;
                    myValXY.Visibility = System.Windows.Visibility.Hidden;
                    myValXE.Visibility = System.Windows.Visibility.Hidden;
                    myValDA.Visibility = System.Windows.Visibility.Visible;
                    myValListData.Columns[4].Visibility = Visibility.Hidden;
                    myValListData.Columns[5].Visibility = Visibility.Hidden;
                    // The subtype is indexed by the selected row of the validation list, so
                    // nmdl7.subtype must follow that list's order.
                    if (nmdl7.subtype[myNewValidationData.SelectedIndex] == "SIMCA")
                        myValListData.Columns[6].Visibility = Visibility.Visible;
                    else
                        myValListData.Columns[6].Visibility = Visibility.Hidden;
                    myValListData.Columns[7].Visibility = Visibility.Hidden;
                    myValListData.Columns[8].Visibility = Visibility.Visible;
                    myValListData.Columns[8].Header = "Group";
                    myValListData.Columns[9].Visibility = Visibility.Hidden;
                    // SIMCA subtypes keep column 6 and hide column 10; every other subtype hides
                    // column 6 and shows column 10.
                    if (nmdl7.subtype[myNewValidationData.SelectedIndex] == "SIMCA")
                    {
                        myValListData.Columns[10].Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        myValListData.Columns[10].Visibility = Visibility.Visible;
                        myValListData.Columns[10].Header = "% Rel.";
                    }
                    myValListData.Columns[11].Visibility = Visibility.Hidden;

                    myValDA.IsSelected = true;

                    (myValListData.Columns[2] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Lab") { StringFormat = "N0" };
                    (myValListData.Columns[3] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("NIRS") { StringFormat = "N0" };
                    (myValListData.Columns[10] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("L") { StringFormat = "N2" };

                    // Substitution is split into lines that relate class codes with "->", and each
                    // predicted code is looked up in them. max, the ratio of nw to rf for the
                    // selected model, scales the percentage values.
                    string[] mods = myNewValidationData.SelectedItems.Cast<Validation>().First().Model.Substitution.Split('\n');
                    float max = nmdl7.nw[myNewValidationData.SelectedIndex] / nmdl7.rf[myNewValidationData.SelectedIndex];

                    // The loop runs up to val.All and indexes valSample and nmdl7.l_H by i, so no
                    // row may have been dropped by the skip rule above, and l_H must hold an entry
                    // for each sample.
                    for (int i = 0; i < val.All; i++)
                    {
                        ValSample ns = valSample[i];
                        // T2 becomes 100·(max − H)/max truncated to an integer, e.g. max 20 and H
                        // 5 give 75; an H above max gives a negative value.
                        ns.T2 = (int)(100d * (max - ns.H) / max);
                        // The prediction is truncated to a whole class code; if no substitution
                        // line matches it, that code is shown unchanged and Neighbor stays empty.
                        int tnR = (int)val.Pre[i];
                        string neigh = "";
                        for (int s = 0; s < mods.Length; s++)
                        {
                            // Lines longer than three characters are read with three characters
                            // skipped after each arrow, and short.Parse accepts surrounding
                            // spaces. With a single arrow, as in "3 -> 7", a prediction of 7 maps
                            // back to 3. The first and last arrow positions are also equal when a
                            // line has no arrow at all, in which case the text from index 2 on is
                            // parsed.
                            if (mods[s].Length > 3 && mods[s].LastIndexOf("->") == mods[s].IndexOf("->") && tnR == short.Parse(mods[s].Substring(mods[s].LastIndexOf("->") + 3)))
                            {
                                tnR = short.Parse(mods[s].Substring(0, mods[s].IndexOf("->")));
                                // L uses the same percentage scale as T2 but takes the l_H value
                                // of the recovered group, stored at index group − 1.
                                ns.L = (float)(100d * (max - nmdl7.l_H[i][myNewValidationData.SelectedIndex][tnR - 1]) / max);
                                break;
                            }
                            else if (mods[s].Length > 3 && tnR == short.Parse(mods[s].Substring(mods[s].LastIndexOf("->") + 3)))
                            {
                                // With two arrows, as in "X -> 4 -> 9", the number after the last
                                // arrow is matched, the middle number (here 4) becomes the code,
                                // and the text before the first arrow (here "X ") goes to
                                // Neighbor.
                                tnR = short.Parse(mods[s].Substring(mods[s].IndexOf("->") + 3, mods[s].LastIndexOf("->") - mods[s].IndexOf("->") - 3));
                                neigh = mods[s].Substring(0, mods[s].IndexOf("->"));
                                ns.L = (float)(100d * (max - nmdl7.l_H[i][myNewValidationData.SelectedIndex][tnR - 1]) / max);
                                break;
                            }
                        }
                        valSample[i].NIRS = tnR;
                        valSample[i].Neighbor = neigh;
                    }

                    // Rows are edited in place, so the grid is detached and reattached to rebuild
                    // its rows from the changed values.
                    myValListData.ItemsSource = null;
                    myValListData.AutoGenerateColumns = false;
                    myValListData.ItemsSource = valSample;
                }
            }

            // This call runs after whichever branch applied, or after none if no grid has a
            // matching selection; the early return for a null swipe item skips it.
            NummericChanged();
        }


        /// <summary>
        /// This event-handler form ignores its arguments and forwards to the parameterless
        /// OnValPlotShow overload.
        /// </summary>
        private void OnValPlotShow(object sender, EventArgs e)
        {
            OnValPlotShow();
        }

        #endregion
    }
}
