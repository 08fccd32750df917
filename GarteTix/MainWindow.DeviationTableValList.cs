/*
 * Compares several selected sample sets against a reference, constituent by constituent, and
 * drives the validation view of the main window. OnPlotSelChanged reads ll_erg as
 * [constituent][sample][set], computes deviation statistics per set, plots every set and fills
 * dgNetPre with one string-array row per set. OnDetailNetwork repeats the same calculation for
 * every constituent and copies the result as tab-separated text. OnValShow gathers the selected
 * validations into savedValidations before building the list and the plot, while the remove
 * handlers edit project.validations. OnSortDG re-sorts string-array grids in natural order and
 * keeps a direction arrow in the column header.
 */
using Accord.Math;
using ClosedXML.Excel;
using GarteTix.Properties;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Rebuilds the deviation plot and the dgNetPre table for the constituent chosen in
        /// CB_PrePlotConstitutent against the reference chosen in CB_PrePlotX. The d samples come
        /// from aktiveserie and there is one set per item selected in Valseries, so ll_erg must
        /// hold at least that many samples and sets for the chosen constituent.
        /// </summary>
        private void OnPlotSelChanged()
        {
            // Function that is called when the pre-treatmeant plot axes are changed.
            int d = aktiveserie.samples.Count;
            // The reference index runs from 0 to setCount. The value setCount itself, one past the last
            // set, selects the per-sample mean of all selected sets as the reference.
            int setCount = Valseries.SelectedItems.Count;
            // inp holds the chosen constituent as a samples-by-sets matrix; both the statistics
            // below and the plot use it.
            float[,] inp = new float[d, setCount];
            int Icols = CB_PrePlotConstitutent.SelectedIndex;
            int referenceIndex = CB_PrePlotX.SelectedIndex;
            // While either combo box has no selection, nothing is computed and the plot and table
            // keep their previous content.
            if (Icols < 0 || referenceIndex < 0) return;
            // mean[i] is the average over all sets for sample i; it becomes the reference when
            // referenceIndex equals setCount.
            float[] mean = new float[d];
            // colmean[j] collects the sum of set j over all samples, not its mean; the bias below
            // divides differences of these sums by d, which gives the difference of the set means.
            float[] colmean = new float[setCount];
            for (int i = 0; i < d; i++)
            {
                for (int j = 0; j < setCount; j++)
                {
                    mean[i] += ll_erg[Icols][i][j];
                }
            }
            for (int i = 0; i < d; i++)
            {
                mean[i] = mean[i] / setCount;
            }
            var eqa = new List<string[]>();
            string[] rows = new string[setCount];
            for (int j = 0; j < setCount; j++)
            {
                for (int i = 0; i < d; i++)
                {
                    inp[i, j] = ll_erg[Icols][i][j];
                    colmean[j] += inp[i, j];
                }
            }
            // denom[j] is the sum over samples of the squared difference between set j and the
            // reference. Example with d = 3, set [2,4,6] against reference [1,3,5]: denom = 1 + 1
            // + 1 = 3.
            float[] denom = new float[setCount];
            if (referenceIndex == setCount)
            {
                for (int j = 0; j < setCount; j++)
                {
                    for (int i = 0; i < d; i++)
                    {
                        denom[j] += (mean[i] - inp[i, j]) * (mean[i] - inp[i, j]);
                    }
                }
            }
            else
            {
                for (int j = 0; j < setCount; j++)
                {
                    for (int i = 0; i < d; i++)
                    {
                        denom[j] += (inp[i, referenceIndex] - inp[i, j]) * (inp[i, referenceIndex] - inp[i, j]);
                    }
                }
            }
            for (int j = 0; j < setCount; j++)
            {
                // xs holds the reference values, either the per-sample mean or the reference set,
                // and ys holds set j, so set j is regressed on the reference.
                double[] xs = new double[d];
                double[] ys = new double[d];
                float slope = 0;
                float coefdet = 1;
                for (int i = 0; i < d; i++)
                {
                    if (referenceIndex == setCount) xs[i] = mean[i];
                    else xs[i] = inp[i, referenceIndex];
                    ys[i] = inp[i, j];
                }
                // Centred sums of squares and cross-products about the means of xs and ys; only
                // the SE column uses them, while the slope and R² come from the Accord fit.
                double SQyy = 0;
                double SQxx = 0;
                double SQxy = 0;
                for (int i = 0; i < d; i++)
                {
                    SQyy += (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys)) * (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys));
                    SQxx += (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs)) * (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs));
                    SQxy += (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys)) * (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs));
                }
                // Fits ys = slope · xs + intercept by ordinary least squares.
                var ols = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
                var slr = ols.Learn(xs, ys);
                // If reading the slope or R² throws, the error is logged and shown, and the row
                // keeps the slope 0 and R² 1 set above, so the loop goes on with the next set.
                try
                {
                    slope = (float)slr.Slope;
                    coefdet = (float)slr.CoefficientOfDetermination(xs, ys);
                }
                catch (Exception exc)
                {
                    string text = exc.Message + "\n\n" + exc.StackTrace.ToString();
                    WriteErrorLog(text);
                    MessageBox.Show(exc.GetBaseException().ToString());
                }

                // The row layout matches the column bindings added further down: name, group,
                // unit, RMSED, bias, SED, slope, SE, R².
                string[] values = new string[9];
                rows[j] = (Valseries.SelectedItems[j] as Serie).Name;
                values[0] = rows[j];
                values[1] = (Valseries.SelectedItems[j] as Serie).Group;
                // The unit is "%" for mdl, otherwise the constituent's unit from nmdl or nmdl3;
                // with none of them loaded the entry stays null and the cell shows empty.
                if (mdl != null) values[2] = "%";
                else if (nmdl != null) values[2] = nmdl.Unit[Icols];
                else if (nmdl3 != null) values[2] = nmdl3.Unit[Icols];
                // RMSED = sqrt(denom / d), rounded and formatted to DecimalsResults places from
                // the first defaults entry; in the example sqrt(3 / 3) = 1.
                values[3] = Math.Round(Math.Sqrt(denom[j] / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                // Bias is the set mean minus the reference mean. In the mean case, colmean.Sum() /
                // setCount equals the sum of mean[i], so the same formula applies. Example: (12 −
                // 9) / 3 = 1.
                if (referenceIndex == setCount)
                {
                    values[4] = Math.Round(((colmean[j] - colmean.Sum() / setCount) / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                }
                else
                {
                    values[4] = Math.Round(((colmean[j] - colmean[referenceIndex]) / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                }
                // SED takes the bias out of RMSED: sqrt((RMSED² − bias²) · d / (d − 1)). The
                // factor d / (d − 1) turns the population variance of the differences into a
                // sample variance. In the example sqrt((1 − 1) · 3 / 2) = 0, because the set is
                // the reference shifted by a constant.
                if (referenceIndex == setCount) values[5] = Math.Round(Math.Sqrt((denom[j] / d - (colmean[j] - colmean.Sum() / setCount) / d * ((colmean[j] - colmean.Sum() / setCount) / d)) * ((double)d / (d - 1))), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                else values[5] = Math.Round(Math.Sqrt((denom[j] / d - (colmean[j] - colmean[referenceIndex]) / d * ((colmean[j] - colmean[referenceIndex]) / d)) * ((double)d / (d - 1))), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                values[6] = Math.Round(slope, 2).ToString("N2");
                // SE is the residual standard error of the fitted line, sqrt((SQyy − SQxy² / SQxx)
                // / (d − 2)), the spread left after correcting for both slope and bias; for the
                // example, a perfect line, it is 0.
                values[7] = Math.Round(Math.Sqrt((SQyy - SQxy * SQxy / SQxx) / (d - 2)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                values[8] = Math.Round(coefdet, 2).ToString("N3");
                // The reference set's own row would compare the set with itself, so it is left
                // out; when the mean is the reference, every set gets a row.
                if (j != referenceIndex) eqa.Add(values);
            }
            // One extra row puts the loaded model's own cross-validation error in the RMSED column
            // and the error's name in the Bias column; only the first non-null of mdl, nmdl and
            // nmdl3 adds it.
            if (mdl != null)
            {
                string[] values = new string[10];
                values[0] = "Calibration";
                values[2] = "%";
                values[3] = mdl.eqa_secv[Icols].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                values[4] = "SECV";
                eqa.Add(values);
            }
            else if (nmdl != null)
            {
                string[] values = new string[10];
                values[0] = "Calibration";
                values[2] = nmdl.Unit[Icols];
                // nmdl keeps one error per factor count; factor[Icols] − 1 picks the entry for the
                // constituent's chosen factor count, taken as one-based.
                values[3] = nmdl.eqa_secv[Icols][nmdl.factor[Icols] - 1].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                values[4] = "RMSECV";
                eqa.Add(values);
            }
            else if (nmdl3 != null)
            {
                string[] values = new string[10];
                values[0] = "Calibration";
                values[2] = nmdl3.Unit[Icols];
                values[3] = nmdl3.eqa_secv[Icols][0].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                values[4] = "RMSEP";
                eqa.Add(values);
            }

            // The plot receives every set, including the reference, with referenceIndex telling it which one
            // is the reference.
            PaintNetOnCanvas(myPrePlot, inp, d, setCount, rows, referenceIndex);
            // Columns are removed from the last one down, so each RemoveAt index stays valid while
            // the collection shrinks.
            for (int i = dgNetPre.Columns.Count; i > 0; i--) dgNetPre.Columns.RemoveAt(i - 1);
            dgNetPre.Columns.Add(AddDataGridTextColumn("Sample set", 150, true, "[0]", -1));
            dgNetPre.Columns.Add(AddDataGridTextColumn("Group", 100, true, "[1]", -1));
            dgNetPre.Columns.Add(AddDataGridTextColumn("Unit", 50, true, "[2]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("RMSED", 50, true, "[3]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("Bias", 50, true, "[4]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("SED", 50, true, "[5]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("Slope", 50, true, "[6]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("SE", 50, true, "[7]", 0));
            dgNetPre.Columns.Add(AddDataGridTextColumn("RSQ", 50, true, "[8]", 0));
            // With auto-generation off, only the bound columns show; their paths "[0]" to "[8]"
            // index into each string-array row.
            dgNetPre.AutoGenerateColumns = false;
            dgNetPre.ItemsSource = eqa;
        }

        /// <summary>
        /// Copies the statistics of OnPlotSelChanged for every constituent listed in
        /// CB_PrePlotConstitutent to the clipboard as tab-separated text. The constituent name is
        /// added as the first column, and a blank line precedes each constituent's block.
        /// </summary>
        private void OnDetailNetwork(object sender, System.EventArgs e)
        {
            Clipboard.Clear();
            string data = "";
            data = "Constituent\tSample set\tGroup\tUnit\tRMSED\tbias\tSED\tslope\tSE\tR²\n";
            int d = aktiveserie.samples.Count;
            int setCount = Valseries.SelectedItems.Count;
            // inp is allocated once and overwritten for each constituent, since every pass fills
            // all d × setCount cells.
            float[,] inp = new float[d, setCount];
            for (int Icol = 0; Icol < (CB_PrePlotConstitutent.ItemsSource as List<string>).Count; Icol++)
            {
                data = data + "\n";
                int referenceIndex = CB_PrePlotX.SelectedIndex;
                // Icol is never negative here. With no reference selected the method returns after
                // the clipboard has already been cleared, so nothing is copied and no message
                // appears.
                if (Icol < 0 || referenceIndex < 0) return;
                float[] mean = new float[d];
                float[] colmean = new float[setCount];
                for (int i = 0; i < d; i++)
                {
                    for (int j = 0; j < setCount; j++)
                    {
                        mean[i] += ll_erg[Icol][i][j];
                    }
                }
                for (int i = 0; i < d; i++)
                {
                    mean[i] = mean[i] / setCount;
                }
                string[] rows = new string[setCount];
                for (int j = 0; j < setCount; j++)
                {
                    for (int i = 0; i < d; i++)
                    {
                        inp[i, j] = ll_erg[Icol][i][j];
                        colmean[j] += inp[i, j];
                    }
                }
                float[] denom = new float[setCount];
                if (referenceIndex == setCount)
                {
                    for (int j = 0; j < setCount; j++)
                    {
                        for (int i = 0; i < d; i++)
                        {
                            denom[j] += (mean[i] - inp[i, j]) * (mean[i] - inp[i, j]);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < setCount; j++)
                    {
                        for (int i = 0; i < d; i++)
                        {
                            denom[j] += (inp[i, referenceIndex] - inp[i, j]) * (inp[i, referenceIndex] - inp[i, j]);
                        }
                    }
                }
                for (int j = 0; j < setCount; j++)
                {
                    double[] xs = new double[d];
                    double[] ys = new double[d];
                    float slope = 0;
                    float coefdet = 1;
                    for (int i = 0; i < d; i++)
                    {
                        if (referenceIndex == setCount) xs[i] = mean[i];
                        else xs[i] = inp[i, referenceIndex];
                        ys[i] = inp[i, j];
                    }
                    double SQyy = 0;
                    double SQxx = 0;
                    double SQxy = 0;
                    for (int i = 0; i < d; i++)
                    {
                        SQyy += (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys)) * (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys));
                        SQxx += (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs)) * (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs));
                        SQxy += (ys[i] - MathNet.Numerics.Statistics.Statistics.Mean(ys)) * (xs[i] - MathNet.Numerics.Statistics.Statistics.Mean(xs));
                    }
                    var ols = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
                    var slr = ols.Learn(xs, ys);

                    try
                    {
                        slope = (float)slr.Slope;
                        coefdet = (float)slr.CoefficientOfDetermination(xs, ys);
                    }
                    catch (Exception exc)
                    {
                        string text = exc.Message + "\n\n" + exc.StackTrace.ToString();
                        WriteErrorLog(text);
                        MessageBox.Show(exc.GetBaseException().ToString());
                    }
                    // This is the same row as in the table, shifted right by one for the
                    // constituent name, so indices 4 to 9 here correspond to 3 to 8 there.
                    string[] values = new string[10];
                    rows[j] = (Valseries.SelectedItems[j] as Serie).Name;
                    values[0] = (CB_PrePlotConstitutent.ItemsSource as List<string>)[Icol];
                    values[1] = rows[j];
                    values[2] = (Valseries.SelectedItems[j] as Serie).Group;
                    if (mdl != null) values[3] = "%";
                    else if (nmdl != null) values[3] = nmdl.Unit[Icol];
                    else if (nmdl3 != null) values[3] = nmdl3.Unit[Icol];
                    values[4] = Math.Round(Math.Sqrt(denom[j] / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    if (referenceIndex == setCount)
                    {
                        values[5] = Math.Round(((colmean[j] - colmean.Sum() / setCount) / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    }
                    else
                    {
                        values[5] = Math.Round(((colmean[j] - colmean[referenceIndex]) / d), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    }
                    // This SED has no d / (d − 1) factor, so the table shows a value larger than
                    // the copied one by a factor of sqrt(d / (d − 1)).
                    if (referenceIndex == setCount) values[6] = Math.Round(Math.Sqrt(denom[j] / d - (colmean[j] - colmean.Sum() / setCount) / d * ((colmean[j] - colmean.Sum() / setCount) / d)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    else values[6] = Math.Round(Math.Sqrt(denom[j] / d - (colmean[j] - colmean[referenceIndex]) / d * ((colmean[j] - colmean[referenceIndex]) / d)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    values[7] = Math.Round(slope, 2).ToString("N2");
                    values[8] = Math.Round(Math.Sqrt((SQyy - SQxy * SQxy / SQxx) / (d - 2)), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    values[9] = Math.Round(coefdet, 2).ToString("N3");
                    // String.Join writes null entries, such as a missing unit, as empty fields, so
                    // the tab positions stay aligned with the header.
                    if (j != referenceIndex) data = data + String.Join("\t", values) + "\n";
                }
                // The calibration row leaves the group slot null, which becomes an empty field;
                // its error name lands under the bias header.
                if (mdl != null)
                {
                    string[] values = new string[10];
                    values[0] = mdl.nameeqa[Icol];
                    values[1] = "Calibration";
                    values[3] = "%";
                    values[4] = mdl.eqa_secv[Icol].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    values[5] = "SECV";
                    data = data + String.Join("\t", values) + "\n";
                }
                else if (nmdl != null)
                {
                    string[] values = new string[10];
                    values[0] = nmdl.nameeqa[Icol];
                    values[1] = "Calibration";
                    values[3] = nmdl.Unit[Icol];
                    values[4] = nmdl.eqa_secv[Icol][nmdl.factor[Icol] - 1].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    values[5] = "RMSECV";
                    data = data + String.Join("\t", values) + "\n";
                }
                else if (nmdl3 != null)
                {
                    string[] values = new string[10];
                    values[0] = nmdl3.nameeqa[Icol];
                    values[1] = "Calibration";
                    values[3] = nmdl3.Unit[Icol];
                    values[4] = nmdl3.eqa_secv[Icol][0].ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    values[5] = "RMSEP";
                    data = data + String.Join("\t", values) + "\n";
                }
            }
            data = data + "\n";
            // The footer names the reference through the combo box's SelectedValue, which includes
            // the mean entry when that is chosen.
            data = data + "All results relative to sample set: " + CB_PrePlotX.SelectedValue.ToString();
            data = data + "\n\nSE: The standard error after correction for slope AND bias.";
            Clipboard.SetDataObject(data);
            OnInformation("Done copying data to clipboard.");
        }

        private void OnProjectValidationsMouseUp(object sender, EventArgs e)
        {
            OnValShow();
        }

        /// <summary>
        /// Asks for confirmation first. On Yes, the selection is cleared and then every entry is
        /// removed from the end backwards, so each index stays valid.
        /// </summary>
        private async void OnValClearList(object sender, RoutedEventArgs e)
        {
            MetroDialogSettings settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Yes",
                NegativeButtonText = "No"
            };
            MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Question", "Delete all validations from project?", MessageDialogStyle.AffirmativeAndNegative, settings);
            if (res == MessageDialogResult.Affirmative)
            {
                Validations.UnselectAll();
                for (int i = project.validations.Count; i > 0; i--)
                {
                    project.validations.RemoveAt(i - 1);
                }
            }
        }

        private async void OnValRemove(object sender, RoutedEventArgs e)
        {
            if (Validations.SelectedItems.Count > 0)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };
                var res = await DialogManager.ShowMessageAsync(this, "Question", "Delete selected validations from project?", MessageDialogStyle.AffirmativeAndNegative, settings);
                if (res == MessageDialogResult.Affirmative)
                {
                    // Collects the index of every project validation that equals a selected one; a
                    // selected item that matches several entries marks them all.
                    List<int> ilist = new List<int>();
                    foreach (Validation val in Validations.SelectedItems)
                    {
                        for (int ii = 0; ii < project.validations.Count; ii++)
                        {
                            if (val.Equals(project.validations[ii])) ilist.Add(ii);
                        }
                    }
                    // Duplicates are dropped and the indices sorted ascending; removal then starts
                    // at the largest index, so removing an entry never shifts one still waiting.
                    ilist = ilist.Distinct().OrderBy(x => x).ToList();
                    while (ilist.Count > 0)
                    {
                        int ii = ilist.Last();
                        project.validations.RemoveAt(ii);
                        ilist.RemoveAt(ilist.Count - 1);
                    }
                }
                // Setting ItemsSource to null before rebinding makes the list reload even when the
                // same collection instance is assigned again.
                Validations.ItemsSource = null;
                Validations.ItemsSource = validations;
            }
            else
            {
                OnInformation("No validation selected.");
            }
        }

        /// <summary>
        /// Clears the selection and replaces savedValidations with an empty collection, without
        /// rebuilding the grids already on screen.
        /// </summary>
        private async void OnValUnselect(object sender, RoutedEventArgs e)
        {
            Validations.UnselectAll();
            savedValidations = new System.Collections.ObjectModel.ObservableCollection<Validation>();
        }

        private void OnValShow(object sender, RoutedEventArgs e)
        {
            OnValShow();
        }
        /// <summary>
        /// Shows the validation view for the selected validations: the flags leave only vali true,
        /// the screen is cleared, the grids are unbound, and the data is then rebuilt.
        /// </summary>
        private void OnValShow()
        {
            vali = true;
            predi = false;
            network = false;
            ClearScreen();

            // Show elements for validation.
            myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
            myValidationOutput.Visibility = Visibility.Visible;
            myValidationData.Visibility = Visibility.Visible;
            myNewValidationData.Visibility = Visibility.Hidden;
            myValidationData.ItemsSource = null;
            myNewValidationData.ItemsSource = null;
            myValListData.ItemsSource = null;
            myValFactorList.ItemsSource = null;
            // Both collections are replaced by empty ones on every call, so nothing from an
            // earlier display carries over.
            savedValidations = new System.Collections.ObjectModel.ObservableCollection<Validation>();
            newValidations = new System.Collections.ObjectModel.ObservableCollection<Validation>();

            // Store selected validations in a saved collection.
            foreach (Validation v in Validations.SelectedItems)
            {
                // A validation is added only if no entry already in savedValidations equals it, so
                // a duplicate in the selection appears once.
                bool n = false;
                foreach (Validation mv in savedValidations)
                {
                    if (mv.Equals(v)) n = true;
                }
                if (!n) savedValidations.Add(v);
            }

            // With nothing selected, the user is warned and OnValidationOpen runs instead of the
            // display.
            if (savedValidations.Count == 0)
            {
                OnWarning("At least one model has to be selected.");
                OnValidationOpen();
            }
            else
            {
                myValidationData.AutoGenerateColumns = false;
                myValidationData.ItemsSource = savedValidations;
                myValidationData.SelectedIndex = 0;

                // Ajust text of right columns according to settings.
                myValidationData.Columns[4].CellStyle = newCellStyletVal("t_bias");
                myValidationData.Columns[5].CellStyle = newCellStylechi("chi_SEP");
                myValidationData.Columns[6].CellStyle = newCellStyletVal("t_Slope");
                myValidationData.Columns[7].CellStyle = newCellStylechi("chi_SE");
                myValidationData.Columns[11].CellStyle = newCellStylesd("SDnirs");

                // Generate data for lists.
                OnValListShow();

                OnValPlotShow();

                myValOptions.IsEnabled = false;
                myValDocument.IsEnabled = true;

                // Each showing sets a fresh MainViewModel as DataContext, replacing the previous
                // one.
                this.DataContext = new MainViewModel();
            }


        }

        /// <summary>
        /// Sorts a grid of string-array rows itself with CompareNatural and marks the sorted column
        /// with ▲ or ▼ in its header. The work is queued on the dispatcher, so it runs after this
        /// handler returns; rebinding ItemsSource at the end then sets the rows that are shown.
        /// </summary>
        private void OnSortDG(object sender, DataGridSortingEventArgs e)
        {
            // DisplayIndex serves both as the index into Columns and as the field index in each
            // row array below.
            int pos = e.Column.DisplayIndex;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataGrid dataGrid = sender as DataGrid;
                List<string[]> items = new List<string[]>();
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    items.Add(dataGrid.Items[i] as string[]);
                }
                String dn = "▼";
                String up = "▲";
                // Arrows are stripped from every other header, so only one column shows a
                // direction.
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    if (i != pos)
                    {
                        string head = dataGrid.Columns[i].Header.ToString().Replace(" " + up, "");
                        dataGrid.Columns[i].Header = head.Replace(" " + dn, "");
                    }
                }

                // A ▲ means the column is currently ascending, so this click sorts descending; any
                // other state, including no arrow, sorts ascending.
                if (dataGrid.Columns[pos].Header.ToString().Contains(" " + up))
                {
                    items = new List<string[]>(items.OrderByDescending(f => f[pos], new CustomComparer<string>(CompareNatural)).ToList());
                    if (dataGrid.Columns[pos].Header.ToString().Contains("\r\n"))
                    {
                        // For two-line headers the arrow is inserted before the line break, so it
                        // ends the first line.
                        string head = dataGrid.Columns[pos].Header.ToString().Replace("\r\n", " " + dn + "\r\n");
                        dataGrid.Columns[pos].Header = head.Replace(" " + up, "");
                    }
                    else
                    {
                        string head = dataGrid.Columns[pos].Header.ToString().Replace(" " + up, "");
                        dataGrid.Columns[pos].Header = head + " " + dn;
                    }
                }
                else
                {
                    items = new List<string[]>(items.OrderBy(f => f[pos], new CustomComparer<string>(CompareNatural)).ToList());
                    if (dataGrid.Columns[pos].Header.ToString().Contains("\r\n"))
                    {
                        string head = dataGrid.Columns[pos].Header.ToString().Replace("\r\n", " " + up + "\r\n");
                        dataGrid.Columns[pos].Header = head.Replace(" " + dn, "");
                    }
                    else
                    {
                        string head = dataGrid.Columns[pos].Header.ToString().Replace(" " + dn, "");
                        dataGrid.Columns[pos].Header = head + " " + up;
                    }
                }

                dataGrid.AutoGenerateColumns = false;
                dataGrid.ItemsSource = items;
            }), null);
            e.Handled = false;
        }
        /// <summary>
        /// Converts a one-based column number to spreadsheet letters in bijective base 26. For 28
        /// the remainder is 1, giving "B", then (28 − 1) / 26 = 1 gives "A", so the result is "AB".
        /// 26 gives "Z", and zero or less gives an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            string columnName = "";
            while (columnNumber > 0)
            {
                int modulo = (columnNumber - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                columnNumber = ((columnNumber - modulo) / 26);
            }
            return columnName;
        }

        /// <summary>
        /// Both handlers forward to OnDocumentValPDF, and only the long variant passes true.
        /// </summary>
        private void OnDocumentValPDF(object sender, RoutedEventArgs e)
        {
            OnDocumentValPDF(false);
        }
        private void OnDocumentValPDFlong(object sender, RoutedEventArgs e)
        {
            OnDocumentValPDF(true);
        }
    }
}
