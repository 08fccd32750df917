/*
 * Holds the data for each fold of a partial least squares cross-validation and scores one factor
 * count at a time against the held-out rows. A FoldScope carries the fold's two sets of input and
 * output arrays, its index and the positions of the held-out samples. A PlsFoldScope pairs a
 * FoldScope with a model, either an Accord PLS analysis or a PLShome, and a PlsHomeFoldScope adds
 * a turn counter for the PLShome path. Each EvaluateFactor writes coefficients into Bs, the
 * held-out loss root into results and the per-sample predictions into CV_predictions, all reached
 * through the parent scope chain. It then posts a tab-separated progress line to the window and,
 * unless para.bvs is set, reports progress on the BackgroundWorker and blocks until the window's
 * wait flag is cleared.
 */
using Accord;
using Accord.Controls;
using Accord.IO;
using Accord.Math;
using Accord.Neuro;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Filters;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Testing;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OxyPlot;
using OxyPlot.Series;
using Renci.SshNet;
using RDotNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// One cross-validation fold, filled by the caller and read by both EvaluateFactor methods;
        /// nothing here copies the arrays, so the evaluators read exactly what the caller stored.
        /// </summary>
        private sealed class FoldScope {
            /// <summary>
            /// Rows used for the coefficient of determination and, in the PLShome path, for the
            /// extra training-loss column of the progress line; outputs3 needs one row per inputs3
            /// row.
            /// </summary>
            public double[][] inputs3;
            public double[][] outputs3;
            /// <summary>
            /// Held-out rows: each is predicted, scored against the matching outputs2 row and
            /// written back to CV_predictions through pos2.
            /// </summary>
            public double[][] inputs2;
            public double[][] outputs2;
            /// <summary>
            /// Fold index, used as the first dimension of Bs and the second of results, and shown
            /// one-based as k+1 out of groups.
            /// </summary>
            public int k;
            /// <summary>
            /// Position of each inputs2 row, compared with the Position of each cvsamples entry; it
            /// needs at least as many entries as inputs2 has rows, and a position that matches no
            /// sample leaves that prediction unstored.
            /// </summary>
            public int[] pos2;
            /// <summary>
            /// Read only when building the progress line.
            /// </summary>
            public int count2;
            /// <summary>
            /// Route to the shared state: results directly, and through outlierPass the calibration
            /// pass, the settings and the worker.
            /// </summary>
            public MainWindow.PLSCrossValidationResults parentScope;
        }

        /// <summary>
        /// Evaluator for the Accord PLS path; plsh0 and message1 are also used by PlsHomeFoldScope
        /// through its plsScope field.
        /// </summary>
        private sealed class PlsFoldScope {
            public Accord.Statistics.Analysis.PartialLeastSquaresAnalysis pls;
            /// <summary>
            /// Added to each raw prediction before it is stored in CV_predictions; the loss is
            /// computed before this shift and so does not depend on it.
            /// </summary>
            public double lab_mean3;
            /// <summary>
            /// Last progress line built, also copied to window.woutput.
            /// </summary>
            public string message1;
            public PLShome plsh0;
            public MainWindow.FoldScope foldScope;

            /// <summary>
            /// number is a zero-based factor index: CreateRegression gets number+1 components while
            /// the results fill slot number, so number 2 fits three factors and writes column 2 of
            /// CV_predictions and row 2 of results.
            /// </summary>
            internal void EvaluateFactor(int number) {
                int factor = number;
                Accord.Statistics.Models.Regression.Linear.MultivariateLinearRegression regression = this.pls.CreateRegression(factor + 1);
                // R² is measured on inputs3/outputs3, not on the held-out rows; only r2[0], for
                // the first output, is shown.
                double[] r2 = regression.CoefficientOfDetermination(this.foldScope.inputs3, this.foldScope.outputs3, null);
                double[][] predicted = regression.Transform(this.foldScope.inputs2);
                // Loss of the raw predictions against outputs2, taken before lab_mean3 is added.
                double loss = new Accord.Math.Optimization.Losses.SquareLoss(this.foldScope.outputs2).Loss(predicted);
                // Copies the first eqa_nw coefficients of the first output column, so eqa_nw may
                // not exceed the regression's input count or the third dimension of Bs.
                for (int i = 0; i < this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.eqa_nw; i++) {
                    this.foldScope.parentScope.outlierPass.calibrationPass.Bs[this.foldScope.k, factor, i] = regression.Coefficients[i, 0];
                }

                // Stores the square root of the loss in row factor, column k.
                this.foldScope.parentScope.results[factor, this.foldScope.k] = Math.Sqrt(loss);
                // For each held-out row, every cvsamples entry is scanned for a matching Position,
                // so the cost is rows times samples, and two samples sharing a position would both
                // receive the prediction.
                for (int k = 0; k < this.foldScope.inputs2.GetLength(0); k++) {
                    for (int m = 0; m < this.foldScope.parentScope.outlierPass.calibrationPass.cvsamples.Count; m++) {
                        if (this.foldScope.parentScope.outlierPass.calibrationPass.cvsamples.ElementAt(m).Position == this.foldScope.pos2[k]) {
                            this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.CV_predictions[m, factor] = predicted[k][0] + this.lab_mean3;
                        }
                    }
                }

                // Tab-separated line: constituent name, outlier pass as outl+1/OutlierPasses (or
                // "final" once outl reaches OutlierPasses), fold k+1/groups, factor+1, count2,
                // then the loss root and R² rounded to three places. For example outl 0,
                // OutlierPasses 2, k 1, groups 5, factor 3, count2 12 and a root of 0.4567 give
                // the name, "1/2", "2/5", "4", "12" and "0.457".
                if (this.foldScope.parentScope.outlierPass.outl < this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses) this.message1 = this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\t" + (this.foldScope.parentScope.outlierPass.outl + 1).ToString() + "/" + this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses.ToString() + " \t" + (this.foldScope.k + 1).ToString() + "/" + this.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(loss), 3).ToString() + " \t" + Math.Round(r2[0], 3).ToString(); else this.message1 = this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\tfinal \t" + (this.foldScope.k + 1).ToString() + "/" + this.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(loss), 3).ToString() + " \t" + Math.Round(r2[0], 3).ToString();
                this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.woutput = this.message1;
                // When bvs is false the worker hands control to the UI: it sets wait, raises
                // ReportProgress and polls every 50 ms, and nothing here clears the flag, so the
                // calculation stays blocked until the progress handling sets wait to false.
                if (!this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.para.bvs) {
                    this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.wait = true;
                    (this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.sender as BackgroundWorker).ReportProgress(0, 0);
                    while (this.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.wait) {
                        Thread.Sleep(50);
                    }
                }
            }
        }

        /// <summary>
        /// Same per-factor evaluation for a PLShome model, with the progress messages kept in
        /// factor order.
        /// </summary>
        private sealed class PlsHomeFoldScope {
            /// <summary>
            /// Number of EvaluateFactor calls finished on this object; it is incremented at the end
            /// of every call whatever the verbosity, and the message path waits on it.
            /// </summary>
            public int counterturns;
            public MainWindow.PlsFoldScope plsScope;

            /// <summary>
            /// Unlike the Accord path, the factor index goes to plsh0 unchanged, and the
            /// coefficients come from row factor of plsh0.bs.
            /// </summary>
            internal void EvaluateFactor(int number) {
                int factor = number;
                double[] r2 = this.plsScope.plsh0.CoefficientOfDetermination(this.plsScope.foldScope.inputs3, this.plsScope.foldScope.outputs3, factor);
                double[][] predicted = this.plsScope.plsh0.Transform(this.plsScope.foldScope.inputs2, factor);
                double loss = new Accord.Math.Optimization.Losses.SquareLoss(this.plsScope.foldScope.outputs2).Loss(predicted);
                for (int j = 0; j < this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.eqa_nw; j++) {
                    this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.Bs[this.plsScope.foldScope.k, factor, j] = this.plsScope.plsh0.bs[factor, j];
                }

                this.plsScope.foldScope.parentScope.results[factor, this.plsScope.foldScope.k] = Math.Sqrt(loss);
                for (int k = 0; k < this.plsScope.foldScope.inputs2.GetLength(0); k++) {
                    for (int m = 0; m < this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.cvsamples.Count; m++) {
                        if (this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.cvsamples.ElementAt(m).Position == this.plsScope.foldScope.pos2[k]) {
                            this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.CV_predictions[m, factor] = predicted[k][0] + this.plsScope.lab_mean3;
                        }
                    }
                }

                // Progress output happens only at verbosity below 1; otherwise the call stores its
                // results and advances counterturns.
                if (this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.verbosity < 1) {
                    // A call for factor f sleeps in 30 ms steps until f calls have finished, so
                    // lines appear in factor order even when calls for several factors overlap;
                    // factors must start at zero on this object, because a lower factor that is
                    // never evaluated leaves this wait without end.
                    while (this.counterturns < factor) {
                        Thread.Sleep(30);
                    }

                    // Same layout as the Accord path plus a training column: the loss root of
                    // plsh0 on inputs3/outputs3, then the held-out root, both rounded and
                    // formatted to project.defaults[0].DecimalsResults places, while R² is printed
                    // with three decimals through "N3". With DecimalsResults 2, roots of 0.3141
                    // and 0.4567 print as "0.31" and "0.46".
                    if (this.plsScope.foldScope.parentScope.outlierPass.outl < this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses) this.plsScope.message1 = this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\t" + (this.plsScope.foldScope.parentScope.outlierPass.outl + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses.ToString() + " \t" + (this.plsScope.foldScope.k + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.plsScope.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(new Accord.Math.Optimization.Losses.SquareLoss(this.plsScope.foldScope.outputs3).Loss(this.plsScope.plsh0.Transform(this.plsScope.foldScope.inputs3, factor))), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + "\t" + Math.Round(Math.Sqrt(loss), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + " \t" + Math.Round(r2[0], MainWindow.project.defaults[0].DecimalsResults).ToString("N3"); else this.plsScope.message1 = this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\tfinal \t" + (this.plsScope.foldScope.k + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.plsScope.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(new Accord.Math.Optimization.Losses.SquareLoss(this.plsScope.foldScope.outputs3).Loss(this.plsScope.plsh0.Transform(this.plsScope.foldScope.inputs3, factor))), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + "\t" + Math.Round(Math.Sqrt(loss), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + " \t" + Math.Round(r2[0], 3).ToString("N3");
                    this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.woutput = this.plsScope.message1;
                    if (!this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.para.bvs) {
                        // message1 is composed again with the same fields just before the
                        // hand-off, so it matches what was copied to woutput.
                        if (this.plsScope.foldScope.parentScope.outlierPass.outl < this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses) this.plsScope.message1 = this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\t" + (this.plsScope.foldScope.parentScope.outlierPass.outl + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.OutlierPasses.ToString() + " \t" + (this.plsScope.foldScope.k + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.plsScope.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(new Accord.Math.Optimization.Losses.SquareLoss(this.plsScope.foldScope.outputs3).Loss(this.plsScope.plsh0.Transform(this.plsScope.foldScope.inputs3, factor))), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + "\t" + Math.Round(Math.Sqrt(loss), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + " \t" + Math.Round(r2[0], MainWindow.project.defaults[0].DecimalsResults).ToString("N3"); else this.plsScope.message1 = this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.spc.const_name[this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.ii] + "\tfinal \t" + (this.plsScope.foldScope.k + 1).ToString() + "/" + this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.groups.ToString() + "\t" + (factor + 1).ToString() + "\t" + this.plsScope.foldScope.count2.ToString() + " \t" + Math.Round(Math.Sqrt(new Accord.Math.Optimization.Losses.SquareLoss(this.plsScope.foldScope.outputs3).Loss(this.plsScope.plsh0.Transform(this.plsScope.foldScope.inputs3, factor))), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + "\t" + Math.Round(Math.Sqrt(loss), MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults.ToString()) + " \t" + Math.Round(r2[0], 3).ToString("N3");
                        // Same hand-off as the Accord path: set wait, raise ReportProgress, then
                        // poll every 50 ms until the flag is cleared.
                        this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.wait = true;
                        (this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.sender as BackgroundWorker).ReportProgress(0, 0);
                        while (this.plsScope.foldScope.parentScope.outlierPass.calibrationPass.samples.constituent.settings.worker.window.wait) {
                            Thread.Sleep(50);
                        }
                    }
                }

                // Counted only after the message and hand-off, which releases the waiting call for
                // the next factor.
                counterturns++;
            }
        }

        private sealed partial class CalibrationScope {
            /// <summary>
            /// Settings and intermediate objects of a calibration run, held as public fields;
            /// nothing in this declaration sets them, so each starts at its type's default (zero,
            /// null, false or DateTime.MinValue) until assigned.
            /// </summary>
            public int nw;
            public MainWindow owner;
            public int scatt;
            public float PCASquare;
            public int der;
            public int der0;
            public int der1;
            public int der2;
            public int der3;
            public int eqa_nw;
            public int rf;
            public double swll;
            public double swlu;
            public double swell;
            public double swelu;
            public double swe2ll;
            public double swe2lu;
            public Serie rserie;
            public float[,] l_rspec;
            public int maxFactor;
            public int CVtype;
            public int factorsused;
            public int groups;
            public int CVg;
            public int CVcat;
            public double[,] Q2;
            public float PCARfactor;
            /// <summary>
            /// Accord principal component analysis instance; null until assigned.
            /// </summary>
            public Accord.Statistics.Analysis.PrincipalComponentAnalysis pca;
            public int PCAMethod;
            public int CVStopRule;
            public int outlpasses;
            public double[][] scores2;
            public int outlType;
            public float outlH;
            public string outliers;
            public PCAModel model;
            public DateTime dt;
            public List<string[]> llist;
            public BackgroundWorker bw;
            public bool fast;
        }
    }
}
