/*
 * Computes a repeatability figure for the samples of the active sample set and shows it in a grid,
 * and prepares the screen for trimming spectra to another layout. OnRMSCalculate takes all or only
 * the selected samples and orders them. It can transform each spectrum with ISIableit, then splits
 * the samples into groups by name or by a fixed count and reports each sample's RMS deviation from
 * its group mean, plus a pooled value. The trim handlers set the back button caption and may pick
 * the active series, then call the shared OnTrimSpectra, which fills the source, group and target
 * lists and plots up to 20 source spectra. Both parts read and write window fields such as
 * aktiveserie, nmdl, source and spc.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Results go to RMSdg, myRMSBox and the sample-set label. Nothing is written when no
        /// sample is chosen, and any exception is logged and reported rather than passed to the
        /// caller.
        /// </summary>
        private void OnRMSCalculate()
        {
            try
            {
                ObservableCollection<Sample> RMSsmpl = new ObservableCollection<Sample>();
                // When "all" is checked the selection control is disabled, since each sample's
                // Selected flag is then ignored.
                if (RMSall.IsChecked == true)
                {
                    RMSselected.IsEnabled = false;
                    foreach (Sample smpl in aktiveserie.samples)
                    {
                        RMSsmpl.Add(smpl);
                    }
                }
                else
                {
                    foreach (Sample smpl in aktiveserie.samples)
                    {
                        if (smpl.Selected) RMSsmpl.Add(smpl);
                    }
                }
                // With an empty selection the grid and totals from the previous run stay on
                // screen.
                if (RMSsmpl.Count > 0)
                {
                    float[,] rmsspc = new float[RMSsmpl.Count, aktiveserie.Nw];
                    float[] mean = new float[aktiveserie.Nw];
                    float[] overallmean = new float[aktiveserie.Nw];
                    // Grouping later relies on equal names being adjacent, so by-name mode sorts
                    // with CompareNatural first and then by position. Counter mode sorts by
                    // position alone, so consecutive runs of RMSgroupsize samples form a group.
                    if (RMSbyname.IsChecked == true) RMSsmpl = new ObservableCollection<Sample>(RMSsmpl.OrderBy(s => s.Name, new CustomComparer<string>(CompareNatural)).ThenBy(s => s.Position));
                    else RMSsmpl = new ObservableCollection<Sample>(RMSsmpl.OrderBy(s => s.Position));
                    int i, j;
                    float diff, sumdiff;
                    // Index 0 of myRMSDerCB means raw spectra; any other entry carries its
                    // transform parameters in its value.
                    if (myRMSDerCB.SelectedIndex != 0)
                    {
                        if (nmdl == null) nmdl = new PredictionNew();
                        String tmp = myRMSDerCB.SelectedValue.ToString();
                        // The value is read as four comma-separated integers in the order sw, ew,
                        // wi, nw1. Fewer than four parts or a non-numeric part throws and ends in
                        // the catch below.
                        string[] values = tmp.Split(',');
                        int sw, ew, wi, nw1;
                        sw = short.Parse(values[0]);
                        ew = short.Parse(values[1]);
                        wi = short.Parse(values[2]);
                        nw1 = short.Parse(values[3]);

                        for (i = 0; i < RMSsmpl.Count; i++)
                        {
                            float[] tspc = new float[aktiveserie.Nw];
                            for (j = 0; j < aktiveserie.Nw; j++)
                            {
                                tspc[j] = (RMSsmpl.ElementAt(i).Spect).ElementAt(j);
                            }
                            // Each spectrum is copied out, transformed and written back into its
                            // row, so row i of rmsspc matches position i of the sorted RMSsmpl.
                            tspc = nmdl.ISIableit(tspc, sw, ew, wi, nw1, aktiveserie.Nw);
                            for (j = 0; j < aktiveserie.Nw; j++)
                            {
                                rmsspc[i, j] = tspc[j];
                            }
                        }
                    }
                    else
                    {
                        for (i = 0; i < RMSsmpl.Count; i++)
                        {
                            for (j = 0; j < aktiveserie.Nw; j++)
                            {
                                rmsspc[i, j] = (RMSsmpl.ElementAt(i).Spect).ElementAt(j);
                            }
                        }
                    }
                    // wnc and wnw are window fields set here from the active set's constituent
                    // count and point count.
                    wnc = aktiveserie.constituents.Count;
                    wnw = aktiveserie.Nw;
                    j = 0;
                    diff = 0;
                    sumdiff = 0;
                    List<string[]> datagridres = new List<string[]>(0);
                    string[] datagridres1 = new string[9];
                    List<int> rmsres = new List<int>(0);
                    // Nine columns are rebuilt on each run: one label column and eight replicate
                    // columns, matching the eight-per-row wrap below.
                    if (RMSdg.Columns.Count == 9)
                    {
                        for (i = 9; i > 0; i--) RMSdg.Columns.RemoveAt(i - 1);
                    }
                    RMSdg.Columns.Add(AddDataGridTextColumn("Name", 200, true, "[0]", -1));
                    for (i = 1; i <= 8; i++)
                    {
                        RMSdg.Columns.Add(AddDataGridTextColumn("Rep " + i, 50, true, "[" + i + "]", -1));
                    }
                    int k = 0;

                    // Each group's sum is built in mean and copied to overallmean, divided by the
                    // member count j, when its last member is reached. The group's output rows are
                    // written when the next group begins, or in the finalize block for the last
                    // group. Example with group size 3 and 7 samples: means are set at i=2, 5 and
                    // 6; rows for samples 0-2 are written at i=3, rows for 3-5 at i=6, and sample
                    // 6 after the loop.
                    for (i = 0; i < RMSsmpl.Count; i++)
                    {
                        // calculate rms
                        if (RMSbyname.IsChecked == true)
                        {
                            // grouping by name
                            if ((i == 0) || (RMSsmpl.ElementAt(i).Name != RMSsmpl.ElementAt(i - 1).Name))
                            {
                                // j counts the samples in the previous group, so it is zero only
                                // at i = 0, where no output is due.
                                if (j != 0) // not right at start
                                {
                                    datagridres1 = new string[9];
                                    datagridres1[0] = RMSsmpl.ElementAt(i - 1).Name;
                                    // output
                                    k = 0;
                                    // The previous group occupies rows i-j to i-1.
                                    for (int l = i - j; l < i; l++)
                                    {
                                        sumdiff = 0; diff = 0;
                                        for (int m = 0; m < aktiveserie.Nw; m++)
                                        {
                                            sumdiff += overallmean[m] - rmsspc[l, m];
                                            diff += (overallmean[m] - rmsspc[l, m]) * (overallmean[m] - rmsspc[l, m]);
                                        }
                                        k++;
                                        // Each sample's value is the square root of the mean
                                        // squared difference over all Nw points, scaled by 1E6 to
                                        // read in micro-OD. A difference of 0.001 at every point
                                        // gives 1000. The same value is kept as an integer in
                                        // rmsres for the pooled figure.
                                        datagridres1[k] = (Math.Sqrt(diff / aktiveserie.Nw) * 1E6).ToString("#");
                                        rmsres.Add((int)(Math.Sqrt(diff / aktiveserie.Nw) * 1E6));
                                        // After eight replicates a row is full, so it is stored
                                        // and a new unlabelled row continues the same group.
                                        if ((k % 8) == 0)
                                        {
                                            datagridres.Add(datagridres1);
                                            datagridres1 = new string[9];
                                            k = 0;
                                        }
                                    }
                                    datagridres.Add(datagridres1);
                                }
                                // initialize
                                for (j = 0; j < aktiveserie.Nw; j++)
                                {
                                    mean[j] = 0;
                                }
                                // j must be reset after the zeroing loop, because that loop reuses
                                // j as its index.
                                j = 0;
                            }
                        }
                        else
                        {
                            // grouping by counter
                            if ((i % (int)RMSgroupsize.Value) == 0)
                            {
                                if (j != 0) // not right at start
                                {
                                    datagridres1 = new string[9];
                                    // Counter groups are labelled by the positions of their first
                                    // and last sample.
                                    datagridres1[0] = RMSsmpl.ElementAt(i - j).Position.ToString() + " - " + RMSsmpl.ElementAt(i - 1).Position.ToString();
                                    // output
                                    k = 0;
                                    for (int l = i - j; l < i; l++)
                                    {
                                        sumdiff = 0; diff = 0;
                                        for (int m = 0; m < aktiveserie.Nw; m++)
                                        {
                                            sumdiff += overallmean[m] - rmsspc[l, m];
                                            diff += (overallmean[m] - rmsspc[l, m]) * (overallmean[m] - rmsspc[l, m]);
                                        }
                                        k++;
                                        datagridres1[k] = (Math.Sqrt(diff / aktiveserie.Nw) * 1E6).ToString("#");
                                        rmsres.Add((int)(Math.Sqrt(diff / aktiveserie.Nw) * 1E6));
                                        if ((k % 8) == 0)
                                        {
                                            datagridres.Add(datagridres1);
                                            datagridres1 = new string[9];
                                            k = 0;
                                        }
                                    }
                                    // A row is stored only if it holds at least one value, so a
                                    // group of exactly eight adds no empty row.
                                    if (k > 0) datagridres.Add(datagridres1);
                                }
                                // initialize
                                for (j = 0; j < aktiveserie.Nw; j++)
                                {
                                    mean[j] = 0;
                                }
                                j = 0;
                            }
                        }
                        // Each sample, including the first of a new group, is added to the running
                        // sum after any pending output and reset, so it never counts toward the
                        // previous group.
                        for (int jj = 0; jj < aktiveserie.Nw; jj++)
                        {
                            mean[jj] += rmsspc[i, jj];
                        }
                        j++;
                        if (RMSbyname.IsChecked == true)
                        {
                            // A name group ends at the last sample or where the next name differs.
                            // Its mean is fixed here, before the next pass writes the rows.
                            if (((i + 1) == RMSsmpl.Count) || (RMSsmpl.ElementAt(i).Name != RMSsmpl.ElementAt(i + 1).Name))
                            {
                                for (int jj = 0; jj < aktiveserie.Nw; jj++)
                                {
                                    overallmean[jj] = mean[jj] / j;
                                }
                            }
                        }
                        else
                        {
                            // A counter group ends after every RMSgroupsize samples or at the last
                            // sample, which can leave a shorter final group.
                            if ((((i + 1) % (int)RMSgroupsize.Value) == 0) || ((i + 1) == RMSsmpl.Count))
                            {
                                for (int jj = 0; jj < aktiveserie.Nw; jj++)
                                {
                                    overallmean[jj] = mean[jj] / j;
                                }
                            }
                        }
                    }
                    // finalize
                    if (j != 0) // something left over
                    {
                        // After the loop j holds the size of the last group, whose mean was set on
                        // its last sample, so its rows run from Count - j to the end.
                        datagridres1 = new string[9];
                        if (RMSbyname.IsChecked == true) datagridres1[0] = RMSsmpl.ElementAt(RMSsmpl.Count - 1).Name;
                        else datagridres1[0] = RMSsmpl.ElementAt(RMSsmpl.Count - j).Position.ToString() + " - " + RMSsmpl.ElementAt(RMSsmpl.Count - 1).Position.ToString();
                        // output
                        k = 0;
                        for (int jj = RMSsmpl.Count - j; jj < RMSsmpl.Count; jj++)
                        {
                            sumdiff = 0; diff = 0;
                            for (int m = 0; m < aktiveserie.Nw; m++)
                            {
                                sumdiff += overallmean[m] - rmsspc[jj, m];
                                diff += (overallmean[m] - rmsspc[jj, m]) * (overallmean[m] - rmsspc[jj, m]);
                            }
                            k++;
                            datagridres1[k] = (Math.Sqrt(diff / aktiveserie.Nw) * 1E6).ToString("#");
                            rmsres.Add((int)(Math.Sqrt(diff / aktiveserie.Nw) * 1E6));
                            if ((k % 8) == 0)
                            {
                                datagridres.Add(datagridres1);
                                datagridres1 = new string[9];
                                k = 0;
                            }
                        }
                        if (k > 0) datagridres.Add(datagridres1);
                    }
                    // The pooled figure squares each integer sample value, averages the squares
                    // and takes the root. Values 100 and 200 give sqrt(25000), about 158.
                    for (i = 0; i < rmsres.Count; i++) rmsres[i] = (rmsres[i] * rmsres[i]);
                    myRMSBox.Text = Math.Sqrt(rmsres.Average()).ToString("#");
                    RMSMeanUnitLbl.Content = "µ OD";
                    // output
                    RMSSampleSet.Text = aktiveserie.Name;
                    RMSSampleSetLbl.Content = "Sample set:";
                    // ItemsSource is cleared before automatic column generation is turned off and
                    // the new list is bound, so only the indexed columns above, bound to array
                    // positions [0] to [8], are shown.
                    RMSdg.ItemsSource = null;
                    RMSdg.AutoGenerateColumns = false;
                    RMSdg.ItemsSource = datagridres;
                }
            }

            catch (Exception e)
            {
                // The log gets the message and stack trace; the dialog shows the stack trace only.
                string err = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(err);
                OnError(e.StackTrace);
            }

        }

        // call stopp RMS
        private void OnMyRMSStopp(object sender, RoutedEventArgs e)
        {
            // Closes the RMS view by hiding its panel and output grid and showing the samples tab
            // again.
            myRMSLeft.Visibility = Visibility.Hidden;
            RMSOutputGrid.Visibility = Visibility.Hidden;
            myTC_SamplesLeft.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads the grid's item source, then builds a sorted sample collection and spectrum matrix
        /// with the same ordering, parameter parsing and optional ISIableit step as OnRMSCalculate.
        /// </summary>
        private void RMSdgClick(object sender, MouseButtonEventArgs e)
        {
            List<string> rows = RMSdg.ItemsSource as List<string>;

            ObservableCollection<Sample> RMSsmpl = new ObservableCollection<Sample>();
            if (RMSbyname.IsChecked == true) RMSsmpl = new ObservableCollection<Sample>(RMSsmpl.OrderBy(i => i.Name, new CustomComparer<string>(CompareNatural)).ThenBy(i => i.Position));
            else RMSsmpl = new ObservableCollection<Sample>(RMSsmpl.OrderBy(i => i.Position));
            float[,] rmsspc = new float[RMSsmpl.Count, aktiveserie.Nw];
            if (myRMSDerCB.SelectedIndex != 0)
            {
                if (nmdl == null) nmdl = new PredictionNew();
                String tmp = myRMSDerCB.SelectedValue.ToString();
                string[] values = tmp.Split(',');
                int sw, ew, wi, nw1;
                sw = short.Parse(values[0]);
                ew = short.Parse(values[1]);
                wi = short.Parse(values[2]);
                nw1 = short.Parse(values[3]);

                for (int i = 0; i < RMSsmpl.Count; i++)
                {
                    float[] tspc = new float[aktiveserie.Nw];
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        tspc[j] = (RMSsmpl.ElementAt(i).Spect).ElementAt(j);
                    }
                    tspc = nmdl.ISIableit(tspc, sw, ew, wi, nw1, aktiveserie.Nw);
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        rmsspc[i, j] = tspc[j];
                    }
                }
            }
            else
            {
                for (int i = 0; i < RMSsmpl.Count; i++)
                {
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        rmsspc[i, j] = (RMSsmpl.ElementAt(i).Spect).ElementAt(j);
                    }
                }
            }


        }

        #region set spec trim sets
        /// <summary>
        /// The entry points all end in OnTrimSpectra. They differ in the caption given to
        /// myTrimBackBtn and, for the routed handler below, in choosing the active series.
        /// </summary>
        private void OnTrimSpectra(object sender, EventArgs e)
        {
            myTrimBackBtn.Content = "Cancel";
            OnTrimSpectra();
        }
        private void OnTrimSpectra(object sender, RoutedEventArgs e)
        {
           
            // Trimming needs at least one set in the project, so the user is told and nothing else
            // changes.
            if (project.series.Count < 1)
            {
                OnInformation("This feature requires at least one sample sets in the project.");
                return;
            }


            // aktiveserie is cleared first and set only when the project view is visible with a
            // series selected. Otherwise OnTrimSpectra fills the lists but skips the
            // source-dependent part.
            aktiveserie = null;
            if ((myProjectData.IsVisible) && (myProjectSeries.SelectedItem != null) && (myProjectSeries.SelectedItem != null))
            {
                aktiveserie = myProjectSeries.SelectedItem as Serie;
            }
            
            myTrimBackBtn.Content = "Cancel";
            OnTrimSpectra();
        }
        private void OnTrimSpectra1(object sender, RoutedEventArgs e)
        {
            // Same entry, but the button reads "Back" rather than "Cancel".
            myTrimBackBtn.Content = "Back";
            OnTrimSpectra();
        }
        /// <summary>
        /// Resets every trim control to an empty, read-only state and discards any pending trim
        /// model. Only when aktiveserie is set does it fill the target choices and plot that set's
        /// spectra.
        /// </summary>
        private void OnTrimSpectra()
        {
            // create list trimsetCb.items

            ClearScreen();

            myTrimLeft.Visibility = Visibility.Visible;
            myTrimGrid.Visibility = Visibility.Visible;
            myTrimFinishBtn.IsEnabled = false;
            myTrimUpdateBtn.Visibility = Visibility.Hidden;
            newtmodel = null;
            TrimSw.IsReadOnly = true;
            TrimEw.IsReadOnly = true;
            TrimNw.IsReadOnly = true;
            TrimWi.IsReadOnly = true;
            TrimSw.Text = "";
            TrimEw.Text = "";
            TrimNw.Text = "";
            TrimWi.Text = "";
            TrimDc.Text = "";
            TrimSwLbl2.Content = "";
            TrimEwLbl2.Content = "";
            TrimWiLbl2.Content = "";
            TrimDcLbl2.Content = "";
            TrimExLbl.Visibility = Visibility.Hidden;
            TrimText.Text = "";
            myTrimPreviewBtn.Visibility = Visibility.Hidden;
            myTrimFinishBtn.IsEnabled = false;
            myTrimedPlot.Visibility = Visibility.Hidden;

            // Source names are sorted for the drop-down. Group names go through a HashSet so each
            // appears once, with "(any)" added first and selected by default.
            List<string> setNames = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                setNames.Add(series.ElementAt(i).Name);
            }
            setNames.Sort();
            TrimSource.ItemsSource = setNames;

            HashSet<string> gropnames = new HashSet<string>();
            gropnames.Add("(any)");
            for (int i = 0; i < series.Count; i++)
            {
                gropnames.Add(series.ElementAt(i).Group);
            }
            TrimSourceGroup.ItemsSource = gropnames;
            TrimSourceGroup.SelectedIndex = 0;



            // collect trim sets
            if (aktiveserie != null)
            {
                // get available spectra for trimset
                TrimSource.SelectedValue = aktiveserie.Name;
                // source keeps the set being trimmed for the later trim steps.
                TrimSourceGroup.SelectedValue = aktiveserie.Group;
                source = aktiveserie;
                try
                {
                    List<string> oldtrims = new List<string>();

                    // Targets always start with the two fixed choices. Unit conversions are
                    // offered only for the three x units checked here, each to the other two.
                    oldtrims.Add(" no trim");
                    oldtrims.Add(" set manually");
                    if (source.xUnit == "cm-1")
                    {
                        oldtrims.Add(" wavenumbers => wavelengths (nm)");
                        oldtrims.Add(" wavenumbers => wavelengths (µm)");
                    }
                    if (source.xUnit == "nm")
                    {
                        oldtrims.Add(" wavelengths (nm) => wavenumbers");
                        oldtrims.Add(" wavelengths (nm) => wavelengths (µm)");
                    }
                    if (source.xUnit == "µm")
                    {
                        oldtrims.Add(" wavelengths (µm) => wavenumbers");
                        oldtrims.Add(" wavelengths (µm) => wavelengths (nm)");
                    }
                    for (int i = 0; i < series.Count; i++)
                    {
                        // A set is a candidate target layout only if its start or end differs from
                        // the source by more than 1E-3, or its point count or Dc differs.
                        if (((Math.Abs(series.ElementAt(i).Sw - source.Sw) > 1E-3) ||
                            (Math.Abs(series.ElementAt(i).Ew - source.Ew) > 1E-3) ||
                            (series.ElementAt(i).Nw != source.Nw)) ||
                            (series.ElementAt(i).Dc != source.Dc))
                        {
                            Boolean fst = false;
                            // An earlier set with the same layout means this layout was already
                            // listed or equals the source's, so each distinct layout is listed
                            // once.
                            for (int j = 0; j < i; j++)
                            {
                                if ((Math.Abs(series.ElementAt(j).Sw - series.ElementAt(i).Sw) < 1E-3) &&
                                    (Math.Abs(series.ElementAt(j).Ew - series.ElementAt(i).Ew) < 1E-3) &&
                                    (series.ElementAt(j).Nw == series.ElementAt(i).Nw) &&
                                    (series.ElementAt(j).Dc == series.ElementAt(i).Dc)) fst = true;
                            }
                            if (!fst)
                            {
                                float sig = 0;
                                // sig is the step between points: (Ew - Sw) / (Nw - 1).
                                sig = (series.ElementAt(i).Ew - series.ElementAt(i).Sw) / (series.ElementAt(i).Nw - 1);
                                // A positive Dc splits the range into two parts. For Sw 400, Ew
                                // 2498 and Nw 1050, sig is 2; with Dc 300 the entry reads "400-998
                                // / 1000-2498 …, 1050 dp".
                                if (series.ElementAt(i).Dc > 0)
                                    oldtrims.Add(series.ElementAt(i).Sw.ToString() + "-" + (series.ElementAt(i).Sw + (series.ElementAt(i).Dc - 1) * sig).ToString() + " / " + (series.ElementAt(i).Sw + series.ElementAt(i).Dc * sig).ToString() + "-" + series.ElementAt(i).Ew.ToString() + " " + source.xUnit + ", " + series.ElementAt(i).Nw.ToString() + " dp");
                                else
                                    oldtrims.Add(series.ElementAt(i).Sw.ToString() + "-" + series.ElementAt(i).Ew.ToString() + " " + series.ElementAt(i).xUnit + ", " + series.ElementAt(i).Nw.ToString() + " dp");
                            }
                        }
                    }

                    // The list is sorted before binding, and the first entry is selected.
                    oldtrims.Sort();
                    TrimTargetCB.ItemsSource = oldtrims;
                    TrimTargetCB.SelectedIndex = 0;

                    // put spectra into spectra region
                    spc = new Spectra(Math.Min(source.Ns, 20), source.Nw);
                    spc.l_spect = new float[source.Ns, source.Nw];
                    for (int hh = 0; hh < Math.Min(source.Ns, 20); hh++)
                    {
                        for (int jj = 0; jj < source.Nw; jj++)
                        {
                            spc.l_spect[hh, jj] = (source.samples.ElementAt(hh).Spect).ElementAt(jj);
                        }
                    }
                    spc.ns = Math.Min(source.Ns, 20);
                    spc.sw = source.Sw;
                    spc.ew = source.Ew;
                    // wi is the source's point step, and nw1 receives its Dc value.
                    spc.wi = (source.Ew - source.Sw) / (source.Nw - 1);
                    spc.nw1 = source.Dc;
                    spc.ns = Math.Min(spc.ns, 20);
                    // The source label uses the same format as the target entries, with the split
                    // form when Dc is positive.
                    TrimSourceText.Content = source.Sw.ToString() + "-" + source.Ew.ToString() + " " + source.xUnit + ", " + source.Nw.ToString() + " dp";
                    float sig1 = (source.Ew - source.Sw) / (source.Nw - 1);
                    if (source.Dc > 0)
                        TrimSourceText.Content = source.Sw.ToString() + "-" + (source.Sw + (source.Dc - 1) * sig1).ToString() + " / " + (source.Sw + source.Dc * sig1).ToString() + "-" + source.Ew.ToString() + " " + source.xUnit + ", " + source.Nw.ToString() + " dp";
                    PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(source.Ns, 20), spc.nw, spc.sw, spc.ew);
                    // Axis titles come from the source set's x and y units.
                    myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                    myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    myTrimPlot.Model.Title = "Original spectra (max. 20 spectra)";
                    myTrimedPlot.Visibility = Visibility.Hidden;

                }
                catch (Exception xce)
                {
                    // Failures are logged with message and stack trace and shown to the user.
                    string err = xce.Message + "\n\n" + xce.StackTrace.ToString();
                    WriteErrorLog(err);
                    OnError(xce.Message + "\n\n" + xce.StackTrace);
                }
            }
        }
        #endregion
    }
}
