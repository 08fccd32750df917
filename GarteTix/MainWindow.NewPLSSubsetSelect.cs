/*
 * Event handlers for a PLS model view that pick samples from a chosen model's score space. The
 * subset run builds one PCASample per model sample from its factor scores. A BackgroundWorker then
 * keeps the sample with the largest H value, drops every candidate within a neighbourhood distance
 * of a kept sample, and repeats. On completion the kept samples are copied from spc into a new
 * Serie in the field selected, which OnPLSSaveSelected can add to the project. The outlier
 * handlers flag list rows beyond enabled limits and mirror each flag into spc.l_delete;
 * OnPLSReverseSelect inverts them, so OnPLSSelectRegular gets non-outliers by calling both.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Accord.Math;
using Accord.Statistics;
using Accord.Math.Differentiation;
using MathNet.Numerics;
using MathNet.Numerics.Differentiation;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using OxyPlot.Legends;
using RDotNet;
using Renci.SshNet;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Renci.SshNet.Common;
using Microsoft.Win32.SafeHandles;
using System.Numerics;
using System.Windows.Media.TextFormatting;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.Optimization.LineSearch;
using Accord.Statistics.Filters;
using Accord.Controls;
using Accord.Statistics.Models.Regression.Linear;
using MathNet.Numerics.LinearAlgebra.Solvers;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>


    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Runs the neighbourhood subset selection on the model chosen in myNewPLSModelData. The
        /// model needs at least two factors, since X and Y read factors 0 and 1. The values of
        /// myNMPLS2Dleftn and myNMPLS2Dbelown must also lie between 1 and the model's factor count.
        /// </summary>
        private void OnPLSSelectSubSetRunPuch(object sender, RoutedEventArgs e)
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Processing request ...";
            // With no model row selected, the wait overlay is hidden again and nothing runs.
            if (myNewPLSModelData.SelectedIndex < 0) { WaitGrid.Visibility = Visibility.Hidden; return; }
            int currentRowIndex = myNewPLSModelData.SelectedIndex;
            string sourceSerie = "";
            string sourceGroup = "";
            // Without an active serie, the source name and group stay empty; they only label the
            // resulting Serie.
            if (aktiveserie != null)
            {
                sourceSerie = aktiveserie.Name;
                sourceGroup = aktiveserie.Group;

            }
            //neues PCASample erstellen und Hwerte berechnen
            //Scores skalieren
            List<PCASample> liste = new List<PCASample>();
            // Each squared score is divided by its factor's PLSSS. Example with two factors,
            // scores 2 and 1, PLSSS 4 and 1: T2 = 4/4 + 1/1 = 2 and Hvalue = 2/2 = 1. With Ns =
            // 11, L = 2/10 + 1/11 ≈ 0.291.
            for (int qm = 0; qm < newPLSModels.ElementAt(currentRowIndex).Ns; qm++)
            {
                PCASample nSample = new PCASample();
                nSample.Position = qm + 1;
                double hotellingT2 = 0;
                for (int qf = 0; qf < newPLSModels.ElementAt(currentRowIndex).Factor; qf++)
                {
                    hotellingT2 += (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(qm)) * (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(qm)) / newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).PLSSS;
                }
                nSample.Hvalue = hotellingT2 / newPLSModels.ElementAt(currentRowIndex).Factor;
                nSample.T2 = hotellingT2;
                // Diff is the lab value minus the prediction stored under the last factor entry,
                // Factor - 1.
                nSample.Diff = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Lab - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).samples.ElementAt(qm).Pre;
                nSample.L = hotellingT2 / (newPLSModels.ElementAt(currentRowIndex).Ns - 1) + 1 / (float)newPLSModels.ElementAt(currentRowIndex).Ns;
                nSample.Name = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Name;
                nSample.Lab = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Lab;
                nSample.Labs = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Labs;
                nSample.Constituents = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Constituents;
                nSample.Id = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).Id;
                nSample.DateTime = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).DateTime;
                nSample.origPosition = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(qm).origPosition;
                // Plot coordinates are scores divided by the square root of PLSSS; the worker
                // overwrites them with the factors picked in the UI.
                nSample.X = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Scores.ElementAt(qm) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).PLSSS));
                nSample.Y = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).Scores.ElementAt(qm) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).PLSSS));
                nSample.Select = false;
                liste.Add(nSample);

            }
            // The worker fills PLSSamples and nHL, and the completion handler reads them; row i of
            // nHL belongs to sample i.
            ObservableCollection<PCASample> PLSSamples = new ObservableCollection<PCASample> { };
            List<List<double>> nHL = new List<List<double>> { };
            // These UI values are read here on the UI thread, because the DoWork lambda runs on a
            // worker thread.
            double nhlimit = (double)sssPLSLimit.Value;
            int lno = (int)myNMPLS2Dleftn.Value;
            int bno = (int)myNMPLS2Dbelown.Value;
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                // The first kept sample is the one with the largest H value, found here.
                double maxHl = 0;
                for (int i = 0; i < liste.Count; i++)
                {
                    if (liste.ElementAt(i).Hvalue > maxHl) maxHl = liste.ElementAt(i).Hvalue;
                }
                for (int i = 0; i < liste.Count; i++)
                {
                    List<double> nnnHL = new List<double> { };
                    PCASample jsamp = liste.ElementAt(i);
                    jsamp.t = 0;
                    jsamp.X = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(bno - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(bno - 1).PLSSS));
                    jsamp.Y = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(lno - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(lno - 1).PLSSS));
                    double minScore = 100000;
                    string minSampName = "";
                    // The distance to every model sample j uses the same scaled sum as T2, taken
                    // over score differences, and is stored divided by Factor, so nHL[i][i] is 0.
                    // Example: differences 2 and 1 with PLSSS 4 and 1 give 2, stored as 1 for two
                    // factors.
                    for (int j = 0; j < newPLSModels.ElementAt(currentRowIndex).Ns; j++)
                    {
                        double distance = 0;
                        for (int qf = 0; qf < newPLSModels.ElementAt(currentRowIndex).Factor; qf++)
                        {
                            distance += (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(i) - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(j)) * (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(i) - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).Scores.ElementAt(j)) / newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(qf).PLSSS;
                        }
                        // The nearest neighbour excludes the sample itself. minScore starts at
                        // 100000, so if every other distance is larger, nHvalue becomes
                        // 100000/Factor and nName stays empty.
                        if (j != i && distance < minScore)
                        {
                            minScore = distance;
                            minSampName = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(j).Name;
                        }
                        nnnHL.Add(distance / newPLSModels.ElementAt(currentRowIndex).Factor);
                    }
                    jsamp.nHvalue = minScore / newPLSModels.ElementAt(currentRowIndex).Factor;
                    jsamp.nName = minSampName;
                    // t marks each sample's state from here on: Select true with t 0 is a
                    // candidate, t 2 is kept, and Select false with t 0 is dropped.
                    jsamp.Select = true;
                    // Because of the 0.001 tolerance, more than one sample close to the maximum H
                    // can be kept in this first step.
                    if (Math.Abs(jsamp.Hvalue - maxHl) < 0.001)
                    {
                        jsamp.Select = false;
                        jsamp.t = 2;
                        // max is declared outside this method; it is decremented once per kept
                        // sample here and in the loop below.
                        max -= 1;
                        System.Console.Out.WriteLine((i + 1).ToString());

                    }
                    PLSSamples.Add(jsamp);
                    nHL.Add(nnnHL);

                }
                // Each pass drops every candidate lying within nhlimit of a kept sample, then
                // keeps the remaining candidates with the highest H value, and repeats until no
                // candidate is left. Example with nhlimit 0.6: once A is kept, candidate B with
                // nHL[B][A] = 0.4 is dropped, while C with 0.9 stays and may be kept later.
                bool candidatesLeft = true;
                while (candidatesLeft)
                {
                    for (int i = 0; i < PLSSamples.Count; i++)
                    {
                        for (int j = 0; j < PLSSamples.Count; j++)
                        {
                            if (i != j && nHL.ElementAt(i).ElementAt(j) < nhlimit && PLSSamples.ElementAt(i).Select && PLSSamples.ElementAt(j).t > 1)
                            {
                                PLSSamples.ElementAt(i).Select = false;
                                PLSSamples.ElementAt(i).t = 0;


                            }
                        }
                    }
                    // maxHl is recomputed only over candidates (Select true and t 0), so kept and
                    // dropped samples no longer compete.
                    maxHl = 0;
                    for (int i = 0; i < PLSSamples.Count; i++)
                    {
                        if (PLSSamples[i].Select && PLSSamples[i].t == 0 && PLSSamples[i].Hvalue > maxHl) maxHl = PLSSamples[i].Hvalue;
                    }
                    for (int i = 0; i < PLSSamples.Count; i++)
                    {
                        if (PLSSamples[i].Select && PLSSamples[i].t == 0 && Math.Abs(PLSSamples[i].Hvalue - maxHl) < 0.001) { PLSSamples[i].Select = false; PLSSamples[i].t = 2; max -= 1; };
                    }
                    candidatesLeft = false;
                    for (int i = 0; i < PLSSamples.Count; i++)
                    {
                        if (PLSSamples[i].Select) candidatesLeft = true;
                    }
                }
                // Select is reused as the result flag: afterwards it is true exactly for the kept
                // samples (t 2).
                for (int i = 0; i < PLSSamples.Count; i++)
                {
                    PLSSamples[i].Select = false;
                    if (PLSSamples[i].t > 1)
                    {
                        PLSSamples[i].Select = true;
                    }
                }
            };
            worker.ProgressChanged += (o, args) =>
            {


            };
            worker.RunWorkerCompleted += (o, args) =>
            {
                // If DoWork threw, the overlay is cleared and only a warning is shown; selected
                // keeps its previous value.
                if (args.Error != null)
                {
                    wait = false;
                    WaitGrid.Visibility = Visibility.Hidden;
                    OnWarning("Subset selection failed: " + args.Error.Message);
                    return;
                }
                myNewPLSModelList.UnselectAll();
                myNewPLSModelList.AutoGenerateColumns = false;
                // The list now shows the subset run's samples instead of newPCASamples;
                // OnPLSModelUnselect switches it back.
                myNewPLSModelList.ItemsSource = PLSSamples;
                // liste holds the same PCASample objects as PLSSamples, since the worker changed
                // them through liste.ElementAt, so their Select flags mark the kept samples.
                liste = liste.OrderBy(p => p.origPosition).ToList();
                // A new Serie replaces the previous subset; its header copies dimensions from spc,
                // and the fields wnw and wnc are set from spc as well.
                selected = new Serie();
                selected.Name = "Selected";
                selected.Description = "selected from " + sourceSerie;
                selected.Group = sourceGroup;
                selected.Mn = spc.mn;
                selected.Nw = spc.nw;
                selected.Sw = spc.sw;
                selected.Ew = spc.ew;
                selected.Created = System.DateTime.Now;
                wnw = spc.nw;
                wnc = spc.nc;
                // One constituent is added per spc constituent, each with unit "%".
                for (int bb = 0; bb < spc.nc; bb++)
                {
                    Constituent kon = new Constituent(bb, spc.const_name[bb], "%", true, false);
                    selected.constituents.Add(kon);
                }
                // Samples are added in spc order. For each spc index i, the inner scan finds the
                // model sample whose one-based origPosition equals i + 1 and copies it only if it
                // was kept. Lab values and spectra come from spc, not from the model.
                for (int i = 0; i < spc.ns; i++)
                {
                    for (int k = 0; k < newPLSModels.ElementAt(currentRowIndex).Ns; k++)
                    {
                        if (liste.ElementAt(k).origPosition == i + 1 && liste.ElementAt(k).Select)
                        {
                            Sample tspec = new Sample();
                            // Position is one more than selected.Ns at the time the sample is
                            // added.
                            tspec.Position = selected.Ns + 1;
                            tspec.Name = spc.l_samplename[i];
                            tspec.Id = spc.l_sampleid[i];
                            tspec.Code = spc.l_pcode[i].ToString();
                            tspec.Datetime = FromUnixTime(spc.ll_dates[i]);
                            for (int j = 0; j < spc.nc; j++)
                            {
                                tspec.Lab[j] = spc.l_lab[i, j];
                            }
                            for (int j = 0; j < spc.nw; j++)
                            {
                                tspec.Spect[j] = spc.l_spect[i, j];
                            }
                            selected.samples.Add(tspec);
                        }
                    }
                }
                D2Kind = 4;
                Paint2DOnCanvas(myNMPLS2D, PLSSamples);
                myNewPLSModelList.Focus();
                // Shows model size against subset size, e.g. "in model: 120" and "in subset: 35".
                PLSstat.Text = "Samples \nin model: " + PLSSamples.Count.ToString() + "\nin subset: " + selected.Ns.ToString();
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;

            };
            // The handler returns at once; the overlay stays visible until RunWorkerCompleted
            // hides it.
            worker.RunWorkerAsync();

        }
        /// <summary>
        /// Offers the last subset for saving under a name, description and group; the project
        /// changes only if the dialog returns true.
        /// </summary>
        private void OnPLSSaveSelected(object sender, RoutedEventArgs e)
        {
            if (selected != null && selected.samples.Count > 0)
            {

                // The Question dialog is reused: unused fields are hidden, labels are renamed,
                // existing serie names are listed, and checkname is set to true.
                var opened = new Question();
                opened.Title = "Add selected samples as serie to project?";
                opened.SkipLbL.Content = "Name:";
                opened.mySkip.Visibility = Visibility.Hidden;
                opened.myName.Visibility = Visibility.Visible;
                opened.myName.Text = selected.Name;
                opened.myName.Focus();
                opened.StartLbL.Content = "Description:";
                opened.myStart.Visibility = Visibility.Hidden;
                opened.myID.Visibility = Visibility.Visible;
                opened.myID.Text = selected.Description;
                opened.GroupLbL.Content = "Group:";
                opened.myGroup.Visibility = Visibility.Visible;
                opened.GroupLbL.Visibility = Visibility.Visible;
                opened.myGroup.Text = selected.Group;
                opened.ListLbL.Visibility = Visibility.Visible;
                opened.myListSC.Visibility = Visibility.Visible;
                opened.ListLbL.Margin = new Thickness(5, 110, 5, 5);
                opened.myListSC.Margin = new Thickness(5, 110, 5, 5);
                opened.myCancel.Content = "Don't save";
                opened.myClose.Content = "Save";
                opened.checkname = true;
                // Existing serie names are shown as borderless text boxes for reference.
                for (int k = 0; k < project.series.Count; k++)
                {
                    opened.myList.Children.Add(new TextBox() { Text = project.series.ElementAt(k).Name, BorderThickness = new Thickness(0) });
                }
                if (opened.ShowDialog() == true)
                {
                    selected.Name = opened.myName.Text;
                    selected.Group = opened.myGroup.Text;
                    selected.Description = opened.myID.Text;
                    // The Serie object itself is added; a later subset run assigns a new object to
                    // selected rather than changing this one.
                    project.series.Add(selected);

                }
            }
            else { OnWarning("No subset samples selected."); }
        }
        /// <summary>
        /// Clears all selection state and points the list back to newPCASamples. The series loops
        /// run backwards from the end, so RemoveAt never shifts an index still to be visited, and
        /// the first series of each plot is kept.
        /// </summary>
        private void OnPLSModelUnselect(object sender, RoutedEventArgs e)
        {
            myNewPLSModelList.UnselectAll();
            var myplot = this.myNMPLS2D.Model;
            // On the 2D plot every series after the first is removed; on the other three plots
            // only those without a TrackerKey are removed.
            for (int i = myplot.Series.Count; i > 1; i--)
            {
                myplot.Series.RemoveAt(i - 1);
            }
            myplot.InvalidatePlot(true);
            this.myNMPLS2D.InvalidatePlot(true);
            // Every sample's Select flag is reset; spc.l_delete is left as it is.
            for (int i = newPCASamples.Count; i > 0; i--)
            {
                newPCASamples.ElementAt(i - 1).Select = false;

            }

            myNewPLSModelList.AutoGenerateColumns = false;
            myNewPLSModelList.ItemsSource = newPCASamples;
            // The first three children of the 3D canvas are kept; everything after them is
            // removed.
            for (int i = this.canvasOn3D.Children.Count; i > 3; i--)
            {
                this.canvasOn3D.Children.RemoveAt(i - 1);
            }
            myplot = this.myPLSPlot.Model;
            for (int i = myplot.Series.Count; i > 1; i--)
            {
                if (myplot.Series[i - 1].TrackerKey == null) myplot.Series.RemoveAt(i - 1);
            }
            myplot.InvalidatePlot(true);
            this.myPLSPlot.InvalidatePlot(true);
            myplot = this.myPLSePlot.Model;
            for (int i = myplot.Series.Count; i > 1; i--)
            {
                if (myplot.Series[i - 1].TrackerKey == null) myplot.Series.RemoveAt(i - 1);
            }
            myplot.InvalidatePlot(true);
            this.myPLSePlot.InvalidatePlot(true);
            myplot = this.myPLSlPlot.Model;
            for (int i = myplot.Series.Count; i > 1; i--)
            {
                if (myplot.Series[i - 1].TrackerKey == null) myplot.Series.RemoveAt(i - 1);
            }
            PLSstat.Text = "Samples \nin model: " + newPCASamples.Count.ToString();
            myplot.InvalidatePlot(true);
            this.myPLSlPlot.InvalidatePlot(true);
        }
        /// <summary>
        /// Discards all computed models, returns to the input panel and starts a new model build
        /// through OnNewPLSModelStart with null arguments. myPLSOutl is reset to 0 first.
        /// </summary>
        private void OnPLSReRun(object sender, EventArgs e)
        {

            this.myNewPLSModelData.ItemsSource = null;
            this.myNewPLSModelData.Items.Clear();
            this.myNewPLSModelData.Items.Refresh();
            this.myNewPLSModelGrid.Visibility = Visibility.Hidden;
            this.myModelOutputLeft.Visibility = Visibility.Hidden;
            this.myModelingLeft.Visibility = Visibility.Visible;
            this.myNewPLSModelInputGrid.Visibility = Visibility.Visible;
            newPLSModels = new ObservableCollection<PLSModel> { };
            myPLSOutl.Value = 0;
            OnNewPLSModelStart(null, null);
        }
        /// <summary>
        /// Example: with 10 samples and samples 3 and 7 flagged as outliers, reversal leaves the
        /// other eight with Select true and l_delete 0. Samples 3 and 7 end with Select false and
        /// l_delete 1.
        /// </summary>
        private void OnPLSSelectRegular(object sender, EventArgs e)
        {
            OnPLSSelectOutliers(null, null);
            OnPLSReverseSelect(null, null);
        }
        /// <summary>
        /// Flags outliers of the chosen model using the factor count A = outlsel + 1, where outlsel
        /// is a row of myNewPLSModelFactorData.
        /// </summary>
        private void OnPLSSelectOutliers(object sender, EventArgs e)
        {
            if (myNewPLSModelData.SelectedIndex < 0) return;
            int currentRowIndex = myNewPLSModelData.SelectedIndex;

            int outlsel = 0;
            // The factor grid's current item takes precedence over its selected index; with
            // neither, row 0 is used.
            if (myNewPLSModelFactorData.CurrentItem == null)
            {
                if (!(myNewPLSModelFactorData.SelectedIndex < 0)) outlsel = myNewPLSModelFactorData.SelectedIndex;
            }
            else outlsel = myNewPLSModelFactorData.Items.IndexOf(myNewPLSModelFactorData.CurrentItem);
            this.myNewPLSModelList.UnselectAll();
            int selcount = 0;
            // Every spc sample starts with l_delete 1 and every list row unselected; flagged rows
            // get 0 below.
            for (int i = 0; i < spc.ns; i++) spc.l_delete[i] = 1;
            for (int i = 0; i < myNewPLSModelList.Items.Count; i++) (myNewPLSModelList.Items[i] as PCASample).Select = false;
            {
                // This block runs once: the for statement above ends at its own semicolon, so
                // these braces are not its body.
                selcount = 0;
                // The T2 limit uses an F distribution with A and Ns - A degrees of freedom:
                // T2limit = Fcrit * A * (Ns² - 1) / (Ns * (Ns - A)). Example: A = 2 and Ns = 20
                // give Fcrit * 798 / 360 ≈ 2.22 * Fcrit. The result is stored in the T2limit
                // field.
                var hotellingT2 = new Accord.Statistics.Testing.FTest(0, outlsel + 1, newPLSModels.ElementAt(currentRowIndex).Ns - (outlsel + 1));

                T2limit = hotellingT2.CriticalValue * (outlsel + 1) * (newPLSModels.ElementAt(currentRowIndex).Ns * newPLSModels.ElementAt(currentRowIndex).Ns - 1) / (newPLSModels.ElementAt(currentRowIndex).Ns * (newPLSModels.ElementAt(currentRowIndex).Ns - (outlsel + 1)));
                // If no statistic is checked, only a message is shown, without awaiting it, and no
                // sample is flagged.
                if (TOutlCh.IsChecked == false && HOutlCh.IsChecked == false && T2OutlCh.IsChecked == false && CDOutlCh.IsChecked == false) this.ShowMessageAsync("Warning", "No outlier statistic selected: t value, global H value, T2 value or Cook's distance)");
                else
                {
                    // Each test uses its own limit: |t| against myPLSTOutl, Hvalue against
                    // myPLSHOutl, T2 against T2limit and CD against the CDlimit field.
                    for (int i = 0; i < myNewPLSModelList.Items.Count; i++)
                    {
                        // Each enabled test can mark the same sample. selcount is counted from the
                        // selected samples after the loop, so a sample flagged twice counts once.
                        if ((TOutlCh.IsChecked == true) && (Math.Abs((myNewPLSModelList.Items[i] as PCASample).t) > (double)myPLSTOutl.Value))
                        {
                            (myNewPLSModelList.Items[i] as PCASample).Select = true;
                            // origPosition is one-based, hence the - 1.
                            spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        }
                        if ((HOutlCh.IsChecked == true) && ((myNewPLSModelList.Items[i] as PCASample).Hvalue > (double)myPLSHOutl.Value))
                        {
                            (myNewPLSModelList.Items[i] as PCASample).Select = true;
                            spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        }
                        if ((T2OutlCh.IsChecked == true) && ((myNewPLSModelList.Items[i] as PCASample).T2 > T2limit))
                        {
                            (myNewPLSModelList.Items[i] as PCASample).Select = true;
                            spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        }
                        if ((CDOutlCh.IsChecked == true) && ((myNewPLSModelList.Items[i] as PCASample).CD > CDlimit))
                        {
                            (myNewPLSModelList.Items[i] as PCASample).Select = true;
                            spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        }
                    }
                    selcount = myNewPLSModelList.Items.OfType<PCASample>().Count(s => s.Select);
                }
            }
            // The model count comes from newPCASamples, not from the list's current items.
            PLSstat.Text = "Samples \nin model: " + newPCASamples.Count.ToString() + "\noutlier: " + selcount.ToString();
            myNewPLSModelList.Focus();
        }
        /// <summary>
        /// Inverts the Select flag of every list row and sets l_delete to match: 0 for rows now
        /// selected, 1 for rows now unselected. selcount counts only rows that became selected.
        /// </summary>
        private void OnPLSReverseSelect(object sender, RoutedEventArgs e)
        {
            myNewPLSModelList.UnselectAll();
            var myplot = this.myNMPLS2D.Model;
            // Series after the first that have no TrackerKey are removed, iterating backwards to
            // keep indices valid.
            for (int i = myplot.Series.Count; i > 1; i--)
            {
                if (myplot.Series[i - 1].TrackerKey == null) myplot.Series.RemoveAt(i - 1);
            }
            myplot.InvalidatePlot(true);
            this.myNMPLS2D.InvalidatePlot(true);
            int selcount = 0;
            {
                for (int i = 0; i < myNewPLSModelList.Items.Count; i++)
                {
                    if ((myNewPLSModelList.Items[i] as PCASample).Select == false)
                    {
                        (myNewPLSModelList.Items[i] as PCASample).Select = true;
                        spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        selcount++;
                    }
                    else if ((myNewPLSModelList.Items[i] as PCASample).Select == true)
                    {
                        (myNewPLSModelList.Items[i] as PCASample).Select = false;
                        spc.l_delete[(myNewPLSModelList.Items[i] as PCASample).origPosition - 1] = 1;
                    }
                }
            }
            PLSstat.Text = "Samples \nin model: " + newPCASamples.Count.ToString() + "\nselected: " + selcount.ToString();

            myNewPLSModelList.Focus();
        }

    }



}
