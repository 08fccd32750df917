/*
 * Rebuilds one of two 2D scatter plots, PCA or PLS, when the user closes one of the two mode combo
 * boxes, based on which box raised the event and which mode it now shows. Each branch fills the
 * shared newPCASamples collection with one PCASample per plotted point, then hands it to
 * Paint2DOnCanvas with the target plot view. Score modes also compute per-sample Hotelling-style
 * T², leverage and an optional nearest-neighbour distance, and overwrite the shared T2limit.
 * Loading, weight and correlation modes plot one point per variable instead. In correlation modes,
 * constituent points are added as well and both axes are then fixed to ±1.05.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region controlEvents

        /// <summary>
        /// Runs for both mode selectors; the sender comparison decides the model family, and
        /// SelectedIndex decides the plot kind. Any other index does nothing. The axis factor
        /// numbers come from the myNM*2Dbelown (X) and myNM*2Dleftn (Y) numeric controls, which are
        /// 1-based and converted to list indices by subtracting 1.
        /// </summary>
        private void OnCB2DClose(object sender, EventArgs e)  // fills PCA2Dplot
        {
            // PCA branch: every mode reads only the first model in newPCAModels, whatever else the
            // list holds.
            if (sender == myNMPCA2Dmode)
            {
                if (myNMPCA2Dmode.SelectedIndex == 0) // Scores
                {
                    myNMPCA2DSampleinfo.Visibility = Visibility.Visible;
                    myNMPCA2DVarinfo.Visibility = Visibility.Hidden;
                    SPPCAColorPlots.Visibility = Visibility.Visible;
                    // The selected model-data row supplies the factor count A used for T², its
                    // limit and the neighbour distance; the cast assumes a PCAFactor row is
                    // selected.
                    PCAFactor diagpcaFactor = (PCAFactor)myNewPCAModelData.SelectedItem;
                    // A fresh collection replaces the shared one, so points from the previous plot
                    // never mix with the new set.
                    newPCASamples = new ObservableCollection<PCASample>();

                    // The test statistic 0 only satisfies the constructor; CriticalValue depends
                    // on the degrees of freedom A and Ns − A and on the one-sided upper-tail
                    // hypothesis.
                    FTest ff = new FTest(0, diagpcaFactor.Factor, newPCAModels.ElementAt(0).Ns - diagpcaFactor.Factor, TwoSampleHypothesis.ValuesAreHigherThanExpected);
                    // Hotelling T² limit: F critical value times A(Ns² − 1)/(Ns(Ns − A)). Example
                    // with A = 2 and Ns = 20: 2·399/(20·18) = 798/360 ≈ 2.217, which is then
                    // multiplied by the F value. The shared T2limit field is only rewritten in
                    // score modes; other modes leave the last value.
                    T2limit = ff.CriticalValue * (float)(((float)diagpcaFactor.Factor * (newPCAModels.ElementAt(0).Ns * newPCAModels.ElementAt(0).Ns - 1)) / (newPCAModels.ElementAt(0).Ns * (newPCAModels.ElementAt(0).Ns - diagpcaFactor.Factor)));
                    // One point per calibration sample; the loop index i also indexes each
                    // factor's Scores array, so every Scores array must have at least Ns entries.
                    for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
                    {
                        PCASample pcasample = new PCASample();
                        double TSqr = 0;
                        // T² sums score²/eigenvalue over the first A factors only. Example: scores
                        // 3 and 1 with eigenvalues 9 and 1 give 9/9 + 1/1 = 2.
                        for (int q = 0; q < diagpcaFactor.Factor; q++)
                        {
                            TSqr += newPCAModels[0].factors[q].Scores[i] * newPCAModels[0].factors[q].Scores[i] / newPCAModels[0].factors[q].Eigenvalue;
                        }
                        pcasample.Position = i + 1;
                        // These three values must be stored before the neighbour search below,
                        // because that loop reuses TSqr as scratch. Hvalue is T² averaged per
                        // factor: with T² = 2 and A = 2 it is 1.
                        pcasample.Hvalue = TSqr / diagpcaFactor.Factor;
                        pcasample.T2 = TSqr;
                        // Leverage = T²/(Ns − 1) + 1/Ns. With T² = 2 and Ns = 21: 2/20 + 1/21 ≈
                        // 0.100 + 0.048 = 0.148.
                        pcasample.L = (TSqr) / ((float)newPCAModels.ElementAt(0).Ns - 1) + 1 / (float)newPCAModels.ElementAt(0).Ns;
                        pcasample.Name = newPCAModels[0].samples[i].Name;
                        pcasample.Labs = newPCAModels[0].samples[i].Labs;
                        pcasample.origPosition = newPCAModels[0].samples[i].origPosition;
                        pcasample.Constituents = newPCAModels[0].samples[i].Constituents;
                        // Each axis is filled only when the chosen factor exists; otherwise X or Y
                        // keeps the value a new PCASample starts with. Dividing the score by
                        // √eigenvalue puts both axes on the same scale as the T² terms.
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dbelown.Value - 1)
                            pcasample.X = (float)(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Scores[i] / Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Eigenvalue));
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dleftn.Value - 1)
                            pcasample.Y = (float)(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Scores[i] / Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Eigenvalue));
                        // The neighbour search runs only when DisplayOutlier has its 2-bit set
                        // (remainder 2 or 3 after dividing by 4). Example: 6 % 4 = 2 turns it on;
                        // 5 % 4 = 1 leaves it off. It costs Ns × Ns × A operations per plot.
                        if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                        {
                            // 100000 is the starting best distance. If no other sample comes
                            // closer, for example when Ns is 1, nName stays empty and nHvalue ends
                            // as 100000/A.
                            double nHvalue = 100000;
                            String nName = "";
                            for (int k = 0; k < newPCAModels.ElementAt(0).Ns; k++)
                            {
                                TSqr = 0;
                                for (int q = 0; q < diagpcaFactor.Factor; q++)
                                {
                                    // Squared distance between samples i and k in the score space,
                                    // each factor weighted by 1/eigenvalue. It matches the T²
                                    // formula above, but uses differences between samples instead
                                    // of distances from the origin.
                                    TSqr += (newPCAModels[0].factors[q].Scores[i] - newPCAModels[0].factors[q].Scores[k]) *
                                       (newPCAModels[0].factors[q].Scores[i] - newPCAModels[0].factors[q].Scores[k]) /
                                       newPCAModels[0].factors[q].Eigenvalue;
                                }
                                // Skipping k == i stops a sample from matching itself at distance
                                // 0. The strict < keeps the first of several equally close
                                // neighbours.
                                if (i != k && TSqr < nHvalue)
                                {
                                    nHvalue = TSqr;
                                    nName = newPCAModels[0].samples[k].Name;
                                }
                            }
                            // The neighbour distance is divided by A, like Hvalue, so the two can
                            // be compared directly.
                            pcasample.nHvalue = nHvalue / diagpcaFactor.Factor;
                            pcasample.nName = nName;
                        }
                        // Every point starts unselected. PCA samples have no reference value, so
                        // Lab is set to 0 here, while the PLS branch copies it from the sample.
                        pcasample.Select = false;
                        pcasample.Lab = 0;
                        newPCASamples.Add(pcasample);
                    }
                    // The scores branch leaves D2Kind unchanged, whereas the other modes reset it
                    // to 0 before painting.
                    Paint2DOnCanvas(myNMPCA2D, newPCASamples);

                }
                else if (myNMPCA2Dmode.SelectedIndex == 1) // loadings
                {
                    // Variable modes hide the sample info, subset and colour panels and show
                    // variable info instead. RBPCAgH is forced on.
                    myNMPCA2DSampleinfo.Visibility = Visibility.Hidden;
                    SPPCASelectSubset.Visibility = Visibility.Hidden;
                    SPPCAColorPlots.Visibility = Visibility.Hidden;
                    myNMPCA2DVarinfo.Visibility = Visibility.Visible;
                    RBPCAgH.IsChecked = true;

                    newPCASamples = new ObservableCollection<PCASample>();
                    // One point per variable: the count is Eqa_nw, and each factor's Weights array
                    // is indexed by i.
                    for (int i = 0; i < newPCAModels.ElementAt(0).Eqa_nw; i++)
                    {
                        PCASample pcasample = new PCASample();
                        // The label is the arithmetic value Sw + (Ew − Sw)/(Nw − 1)·i·Rf followed
                        // by the series x unit. Example: Sw = 1000, Ew = 2000, Nw = 101, Rf = 2, i
                        // = 3 gives 1000 + 10·3·2 = 1060.
                        pcasample.Name = (newPCAModels[0].Sw + ((newPCAModels[0].Ew - newPCAModels[0].Sw) /
                        (newPCAModels[0].Nw - 1)) * (float)i * newPCAModels[0].Rf).ToString() + " " + aktiveserie.xUnit;
                        // Variable points carry empty Labs and Constituents arrays instead of
                        // null, and a 1-based origPosition.
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        pcasample.Hvalue = 0;
                        // X and Y are the raw Weights of the two chosen factors, without the
                        // √eigenvalue scaling used for scores.
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dbelown.Value - 1)
                            pcasample.X = newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Weights[i];
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dleftn.Value - 1)
                            pcasample.Y = newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Weights[i];
                        newPCASamples.Add(pcasample);
                    }
                    // D2Kind is reset to 0 before painting so the plot does not keep a kind left
                    // over from an earlier mode.
                    D2Kind = 0;
                    Paint2DOnCanvas(myNMPCA2D, newPCASamples);

                }
                else if (myNMPCA2Dmode.SelectedIndex == 2) // correlation weights
                {
                    myNMPCA2DSampleinfo.Visibility = Visibility.Hidden;
                    SPPCASelectSubset.Visibility = Visibility.Hidden;
                    SPPCAColorPlots.Visibility = Visibility.Hidden;
                    myNMPCA2DVarinfo.Visibility = Visibility.Visible;
                    RBPCAgH.IsChecked = true;
                    newPCASamples = new ObservableCollection<PCASample>();
                    // Correlation mode first adds one point per variable from CorrelNw, using the
                    // same label formula as the loadings mode.
                    for (int i = 0; i < newPCAModels.ElementAt(0).Eqa_nw; i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = (newPCAModels[0].Sw + ((newPCAModels[0].Ew - newPCAModels[0].Sw) /
                        (newPCAModels[0].Nw - 1)) * (float)i * newPCAModels[0].Rf).ToString() + " " + aktiveserie.xUnit;
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        pcasample.Hvalue = 0;
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dbelown.Value - 1)
                            pcasample.X = newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].CorrelNw[i];
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dleftn.Value - 1)
                            pcasample.Y = newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].CorrelNw[i];
                        newPCASamples.Add(pcasample);
                    }

                    // Then it adds one point per model constituent from CorrelLab. These use their
                    // own 1-based origPosition, so origPosition values repeat between the two
                    // groups.
                    for (int i = 0; i < newPCAModels.ElementAt(0).constituents.Count(); i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = newPCAModels[0].constituents[i].Name;
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        // Hvalue 4 marks constituent points, while the variable points above carry
                        // 0. This is the only field that tells the two groups apart in the
                        // collection.
                        pcasample.Hvalue = 4;
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dbelown.Value - 1)
                            pcasample.X = newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].CorrelLab[i];
                        if (newPCAModels[0].factors.Count > (int)myNMPCA2Dleftn.Value - 1)
                            pcasample.Y = newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].CorrelLab[i];
                        newPCASamples.Add(pcasample);
                    }
                    D2Kind = 0;
                    Paint2DOnCanvas(myNMPCA2D, newPCASamples);
                    var model = myNMPCA2D.Model;
                    // Correlations lie between −1 and 1, so both axes are pinned to ±1.05 after
                    // painting; this overrides whatever range Paint2DOnCanvas set. Axis 0 and axis
                    // 1 are taken in the order the model holds them.
                    model.Axes.ElementAt(0).Maximum = 1.05;
                    model.Axes.ElementAt(1).Maximum = 1.05;
                    model.Axes.ElementAt(0).Minimum = -1.05;
                    model.Axes.ElementAt(1).Minimum = -1.05;
                    myNMPCA2D.Model = model;
                    // InvalidatePlot(true) makes OxyPlot refresh the series data as well as
                    // redraw, so the new axis limits take effect.
                    this.myNMPCA2D.Model.InvalidatePlot(true);
                    this.myNMPCA2D.InvalidatePlot(true);
                }
            }
            else if (sender == myNMPLS2Dmode)
            {
                // PLS branch: the model comes from the selected row of myNewPLSModelData. A
                // selection is required, because ElementAt(−1) throws.
                int _selectedpls = myNewPLSModelData.SelectedIndex;
                int _factorindex = 0;
                // The factor index comes from the grid's current item when there is one, otherwise
                // from its selection, and falls back to 0 when neither exists. The model then uses
                // A = _factorindex + 1 factors.
                if (myNewPLSModelFactorData.CurrentItem == null)
                {
                    if (myNewPLSModelFactorData.SelectedIndex >= 0) _factorindex = myNewPLSModelFactorData.SelectedIndex;
                }
                else _factorindex = myNewPLSModelFactorData.Items.IndexOf(myNewPLSModelFactorData.CurrentItem);

                if (myNMPLS2Dmode.SelectedIndex == 0) // Scores
                {
                    myNMPLS2DSampleinfo.Visibility = Visibility.Visible;
                    myNMPLS2DVarinfo.Visibility = Visibility.Hidden;
                    SPPLSColorPlots.Visibility = Visibility.Visible;
                    newPCASamples = new ObservableCollection<PCASample>();
                    // Same T² limit as in PCA, with A = _factorindex + 1 and the selected PLS
                    // model's sample count.
                    FTest ff = new FTest(0, _factorindex + 1, newPLSModels.ElementAt(_selectedpls).Ns - (_factorindex + 1), TwoSampleHypothesis.ValuesAreHigherThanExpected);
                    T2limit = ff.CriticalValue * (float)(((float)(_factorindex + 1) * (newPLSModels.ElementAt(_selectedpls).Ns * newPLSModels.ElementAt(_selectedpls).Ns - 1)) / (newPLSModels.ElementAt(_selectedpls).Ns * (newPLSModels.ElementAt(_selectedpls).Ns - (_factorindex + 1))));
                    for (int i = 0; i < newPLSModels.ElementAt(_selectedpls).Ns; i++)
                    {
                        PCASample pcasample = new PCASample();
                        double TSqr = 0;
                        for (int q = 0; q < _factorindex + 1; q++)
                        {
                            // Here PLSSS takes the divisor role that the eigenvalue plays in PCA,
                            // both for T² and for the axis scaling below.
                            TSqr += newPLSModels[_selectedpls].factors[q].Scores[i] * newPLSModels[_selectedpls].factors[q].Scores[i] / newPLSModels[_selectedpls].factors[q].PLSSS;
                        }
                        pcasample.Position = i + 1;
                        pcasample.Hvalue = TSqr / (_factorindex + 1);
                        pcasample.T2 = TSqr;
                        pcasample.L = (TSqr) / ((float)newPLSModels.ElementAt(_selectedpls).Ns - 1) + 1 / (float)newPLSModels.ElementAt(_selectedpls).Ns;
                        pcasample.Pre = newPLSModels[_selectedpls].samples[i].Pre;
                        pcasample.Lab = newPLSModels[_selectedpls].samples[i].Lab;
                        pcasample.Name = newPLSModels[_selectedpls].samples[i].Name;
                        // Diff is the prediction minus the reference value. Example: Pre 12.5 and
                        // Lab 12.0 give 0.5.
                        pcasample.Diff = pcasample.Pre - pcasample.Lab;
                        pcasample.Labs = newPLSModels[_selectedpls].samples[i].Labs;
                        // The cross-validated prediction is taken from the chosen factor's own
                        // sample list, not from the model-level sample.
                        pcasample.CV_Pre = newPLSModels.ElementAt(_selectedpls).factors.ElementAt(_factorindex).samples.ElementAt(i).CV_Pre;
                        // t scales the residual by the chosen factor's Sec. Example: (12.5 −
                        // 12.0)/0.25 = 2.
                        pcasample.t = (pcasample.Pre - pcasample.Lab) / (float)newPLSModels.ElementAt(_selectedpls).factors.ElementAt(_factorindex).Sec;
                        pcasample.origPosition = newPLSModels[_selectedpls].samples[i].origPosition;
                        pcasample.Constituents = newPLSModels[_selectedpls].samples[i].Constituents;
                        // Axis factors come from the PLS numeric controls. They are independent of
                        // A, so a plot axis can show a factor beyond the ones counted in T².
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dbelown.Value - 1)
                            pcasample.X = (float)(newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].Scores[i] / Math.Sqrt(newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].PLSSS));
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dleftn.Value - 1)
                            pcasample.Y = (float)(newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].Scores[i] / Math.Sqrt(newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].PLSSS));
                        // Same neighbour search as in PCA, gated by the same DisplayOutlier bit
                        // and weighted by PLSSS over the first A factors.
                        if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                        {
                            double nHvalue = 100000;
                            String nName = "";
                            for (int k = 0; k < newPLSModels.ElementAt(_selectedpls).Ns; k++)
                            {
                                TSqr = 0;
                                for (int q = 0; q < _factorindex + 1; q++)
                                {
                                    TSqr += (newPLSModels[_selectedpls].factors[q].Scores[i] - newPLSModels[_selectedpls].factors[q].Scores[k]) *
                                       (newPLSModels[_selectedpls].factors[q].Scores[i] - newPLSModels[_selectedpls].factors[q].Scores[k]) /
                                       newPLSModels[_selectedpls].factors[q].PLSSS;
                                }
                                if (i != k && TSqr < nHvalue)
                                {
                                    nHvalue = TSqr;
                                    nName = newPLSModels[_selectedpls].samples[k].Name;
                                }
                            }
                            pcasample.nHvalue = nHvalue / (_factorindex + 1);
                            pcasample.nName = nName;
                        }
                        pcasample.Select = false;
                        newPCASamples.Add(pcasample);
                    }
                    // Unlike the PCA scores branch, Lab is not reset here; it was copied from the
                    // model sample above.
                    Paint2DOnCanvas(myNMPLS2D, newPCASamples);

                }
                else if (myNMPLS2Dmode.SelectedIndex == 1) // loadings
                {
                    myNMPLS2DSampleinfo.Visibility = Visibility.Hidden;
                    myNMPLS2DVarinfo.Visibility = Visibility.Visible;
                    SPPLSSelectSubset.Visibility = Visibility.Hidden;
                    SPPLSColorPlots.Visibility = Visibility.Hidden;
                    RBPCAgH.IsChecked = true;

                    newPCASamples = new ObservableCollection<PCASample>();
                    for (int i = 0; i < newPLSModels.ElementAt(_selectedpls).Eqa_nw; i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = (newPLSModels[_selectedpls].Sw + ((newPLSModels[_selectedpls].Ew - newPLSModels[_selectedpls].Sw) /
                        (newPLSModels[_selectedpls].Nw - 1)) * (float)i * newPLSModels[_selectedpls].Rf).ToString() + " " + aktiveserie.xUnit;
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        pcasample.Hvalue = 0;
                        // Loadings mode plots each variable's Loadings for the two chosen factors,
                        // unscaled.
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dbelown.Value - 1)
                            pcasample.X = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].Loadings[i];
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dleftn.Value - 1)
                            pcasample.Y = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].Loadings[i];
                        newPCASamples.Add(pcasample);
                    }
                    D2Kind = 0;
                    Paint2DOnCanvas(myNMPLS2D, newPCASamples);
                }
                else if (myNMPLS2Dmode.SelectedIndex == 2) // weights
                {
                    myNMPLS2DSampleinfo.Visibility = Visibility.Hidden;
                    myNMPLS2DVarinfo.Visibility = Visibility.Visible;
                    SPPLSSelectSubset.Visibility = Visibility.Hidden;
                    SPPLSColorPlots.Visibility = Visibility.Hidden;
                    RBPCAgH.IsChecked = true;

                    newPCASamples = new ObservableCollection<PCASample>();
                    for (int i = 0; i < newPLSModels.ElementAt(_selectedpls).Eqa_nw; i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = (newPLSModels[_selectedpls].Sw + ((newPLSModels[_selectedpls].Ew - newPLSModels[_selectedpls].Sw) /
                        (newPLSModels[_selectedpls].Nw - 1)) * (float)i * newPLSModels[_selectedpls].Rf).ToString() + " " + aktiveserie.xUnit;
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        pcasample.Hvalue = 0;
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dbelown.Value - 1)
                            pcasample.X = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].Weights[i];
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dleftn.Value - 1)
                            pcasample.Y = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].Weights[i];
                        newPCASamples.Add(pcasample);
                    }
                    D2Kind = 0;
                    Paint2DOnCanvas(myNMPLS2D, newPCASamples);

                }
                else if (myNMPLS2Dmode.SelectedIndex == 3) // correlation weights
                {
                    myNMPLS2DSampleinfo.Visibility = Visibility.Hidden;
                    myNMPLS2DVarinfo.Visibility = Visibility.Visible;
                    SPPLSSelectSubset.Visibility = Visibility.Hidden;
                    SPPLSColorPlots.Visibility = Visibility.Hidden;
                    RBPCAgH.IsChecked = true;

                    newPCASamples = new ObservableCollection<PCASample>();
                    for (int i = 0; i < newPLSModels.ElementAt(_selectedpls).Eqa_nw; i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = (newPLSModels[_selectedpls].Sw + ((newPLSModels[_selectedpls].Ew - newPLSModels[_selectedpls].Sw) /
                        (newPLSModels[_selectedpls].Nw - 1)) * (float)i * newPLSModels[_selectedpls].Rf).ToString() + " " + aktiveserie.xUnit;
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        pcasample.Hvalue = 0;
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dbelown.Value - 1)
                            pcasample.X = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].CorrelNw[i];
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dleftn.Value - 1)
                            pcasample.Y = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].CorrelNw[i];
                        newPCASamples.Add(pcasample);
                    }
                    // Constituent names and count come from the first sample's Constituents array,
                    // so the model must hold at least one sample. Each CorrelLab array must have
                    // at least that many entries.
                    for (int i = 0; i < newPLSModels.ElementAt(_selectedpls).samples[0].Constituents.Count(); i++)
                    {
                        PCASample pcasample = new PCASample();
                        pcasample.Name = newPLSModels[_selectedpls].samples[0].Constituents[i];
                        pcasample.Labs = new double[0];
                        pcasample.origPosition = i + 1;
                        pcasample.Constituents = new string[0];
                        // As in PCA, Hvalue 4 separates constituent points from the variable
                        // points added just before.
                        pcasample.Hvalue = 4;
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dbelown.Value - 1)
                            pcasample.X = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dbelown.Value - 1].CorrelLab[i];
                        if (newPLSModels[_selectedpls].factors.Count > (int)myNMPLS2Dleftn.Value - 1)
                            pcasample.Y = newPLSModels[_selectedpls].factors[(int)myNMPLS2Dleftn.Value - 1].CorrelLab[i];
                        newPCASamples.Add(pcasample);
                    }
                    D2Kind = 0;
                    Paint2DOnCanvas(myNMPLS2D, newPCASamples);
                    var model = myNMPLS2D.Model;
                    // Pinned to ±1.05 after painting for the same reason as in PCA, since
                    // correlations lie between −1 and 1.
                    model.Axes.ElementAt(0).Maximum = 1.05;
                    model.Axes.ElementAt(1).Maximum = 1.05;
                    model.Axes.ElementAt(0).Minimum = -1.05;
                    model.Axes.ElementAt(1).Minimum = -1.05;
                    myNMPLS2D.Model = model;
                    this.myNMPLS2D.Model.InvalidatePlot(true);
                    this.myNMPLS2D.InvalidatePlot(true);
                }
            }
        }

        #endregion
    }
}
