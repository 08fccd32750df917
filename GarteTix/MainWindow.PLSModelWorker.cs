/*
 * Runs as a BackgroundWorker job that builds a PLS-family calibration model for every checked
 * constituent and writes a PDF report of the settings, outlier runs and per-factor statistics. For
 * each constituent it collects the valid samples into CVSample objects and can add a test set and
 * a repeatability set. It then runs cross-validation and outlier-removal passes through
 * PrepareCVClass, fits the final model with Accord or PLShome, and stores a PLSModel in
 * newPLSModels. The UI is driven through shared fields: text goes into woutput, ReportProgress is
 * called, and the loop polls until the UI clears wait. The stopped flag ends the run early,
 * leaving e.Result as the Parameter.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Neuro.ActivationFunctions;
using Accord.Statistics.Analysis;
using Accord.Math;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using Microsoft.Win32;
using Microsoft.CSharp;
using Renci.SshNet;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using RDotNet;
using PdfSharpCore.Pdf.IO;
using Ionic.Zip;
using System.Resources;
using System.Windows.Media.Media3D;
using Alligator;
using PlotDLL;
using MahApps.Metro.Controls;
using ClosedXML.Excel;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Annotations;
using System.Runtime.InteropServices;
using Accord.MachineLearning;
using Accord.Statistics;
using Accord.Statistics.Testing;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Distributions.Univariate;
using Accord.Math.Optimization.Losses;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;

using Newtonsoft.Json;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow
    {
        private void workerPLS_DoWork(object sender, DoWorkEventArgs e)
        {
            #region 0 prepare

            // sw_line collects elapsed-millisecond checkpoints at numbered stages as the run goes
            // on.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            string sw_line = "Start PLS:";

            Parameter para = (Parameter)e.Argument;
            e.Result = para; //to provide access to errors in runworkercomplete
            try
            {
                int k1 = 0;
                int mode = para.mode;
                // Mode values above 2 keep only their last decimal digit, so 10 and 100 become 0
                // (PLS), 11 becomes 1 (PCR) and 102 becomes 2 (mPLS). para.mode itself keeps the
                // full value for the checks on 10, 11, 15 and 100 further down.
                if (para.mode > 2) mode = mode % 10;
                // A fresh report document is created for each run. Every later WriteToDocument
                // call appends to docu, and CloseDocument at the end turns it into the PDF.
                doc = new Documentation(); docu = doc.CreateDocument();
                doc.WriteToDocument(docu, "Calibration Development Report - PLS", 0); doc.WriteToDocument(docu, "\n\n", false);
                doc.WriteToDocument(docu, "Calibration set: \t\t" + spc.fileid, false);
                doc.WriteToDocument(docu, "\tNo. of samples: \t" + spc.ns);
                doc.WriteToDocument(docu, "\tWavelengths: \t" + spc.sw + "-" + spc.ew + " " + aktiveserie.xUnit + ", " + spc.nw + " dp");
                if (para.tserie != null) doc.WriteToDocument(docu, "Test set: \t\t" + para.tserie.Name + "\tn = " + para.tserie.Ns);
                if (para.rserie != null) doc.WriteToDocument(docu, "Repeatability set: \t\t" + para.rserie.Name + "\tn = " + para.rserie.Ns);

                doc.WriteToDocument(docu, "\n\n"); doc.WriteToDocument(docu, "Options settings: ");
                string method = "(none)";
                // Scatter codes 2 and 102 both print as SNV. Any code not listed here, for example
                // 9, prints as "(none)" in the report even though it gets a description on the
                // stored model further down.
                if (para.scatt == 1) method = "SNV detrend";
                else if (para.scatt == 2 || para.scatt == 102) method = "SNV";
                else if (para.scatt == 3) method = "detrend";
                else if (para.scatt == 4) method = "MSC";
                else if (para.scatt == 5) method = "EMSC";
                else if (para.scatt == 6) method = "Continuum removal";
                else if (para.scatt == 7) method = "Normalize";
                else if (para.scatt == 8) method = "Auto-scale";
                doc.WriteToDocument(docu, "\tScatter: \t" + method);
                method = "(none)";
                if (para.der == 1) method = "ISI";
                else if (para.der == 2) method = "Norris";
                else if (para.der == 3) method = "Savitzky-Golay";
                // All four derivative parameters are printed whatever the derivative type, even
                // when the type is "(none)".
                doc.WriteToDocument(docu, "\tDerivative: \t" + method + "," + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3);
                
                method = "(none)";
                if (para.scatt2 == 1) method = "SNV detrend";
                else if (para.scatt2 == 2 || para.scatt2 == 102) method = "SNV";
                else if (para.scatt2 == 3) method = "detrend";
                else if (para.scatt2 == 4) method = "MSC";
                else if (para.scatt2 == 5) method = "EMSC";
                else if (para.scatt2 == 6) method = "Continuum removal";
                else if (para.scatt2 == 7) method = "Normalize";
                else if (para.scatt2 == 8) method = "Auto-scale";
                // The second scatter and second derivative lines are written only when their codes
                // are positive, so a single pretreatment gives a shorter settings block.
                if (para.scatt2 > 0) doc.WriteToDocument(docu, "\t2. Scatter: \t" + method);
                method = "(none)";
                if (para.d2er == 1) method = "ISI";
                else if (para.d2er == 2) method = "Norris";
                else if (para.d2er == 3) method = "Savitzky-Golay";
                if (para.d2er > 0) doc.WriteToDocument(docu, "\t2. Derivative: \t" + method + "," + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3);
                
                doc.WriteToDocument(docu, "\tSkip: \t" + para.rf);

                if (mode == 0) doc.WriteToDocument(docu, "PLS regression");
                else if (mode == 1) doc.WriteToDocument(docu, "PCA regression");
                else if (mode == 2) doc.WriteToDocument(docu, "next PLS (mPLS) regression");
                // BVSPLS takes precedence over rPLS here, and only one of the two is ever printed.
                if (para.bvs) doc.WriteToDocument(docu, "\tBVSPLS");
                else if (para.rpls) doc.WriteToDocument(docu, "\trPLS");

                doc.WriteToDocument(docu, "\tmax no. factors: \t" + para.Faktors);
                method = "";
                // CVtype 0 means no cross-validation, so the CV type line is printed with an empty
                // description.
                if (para.CVtype == 0) method = "";
                else if (para.CVtype == 1) method = "as given, blockwise";
                else if (para.CVtype == 2) method = "sorted by lab value, blockwise";
                else if (para.CVtype == 3) method = "as given, every ith";
                else if (para.CVtype == 4) method = "sorted by lab value, every ith";
                else if (para.CVtype == 5) method = "pseudo randomized";
                else if (para.CVtype == 6) method = "by scan date";
                else if (para.CVtype == 7) method = "by scan year";
                else if (para.CVtype == 8) method = "by categorical variable";
                doc.WriteToDocument(docu, "\tCV type: \t" + method);
                doc.WriteToDocument(docu, "\tCV groups: \t" + para.CVg);
                doc.WriteToDocument(docu, "Outlier runs: \t\t" + para.OutlierPasses);
                if (para.OutlierPasses > 0)
                {
                    // outlType is treated as a bit mask: value 64 enables the t test, 1 enables
                    // gH, 4 enables T2 and 32 enables Cook's distance. For example, 69 = 64+4+1
                    // turns on t, gH and T2, but not Cook's, because 69 % 64 = 5 is below 32.
                    if (para.outlType % 128 >= 64)
                        doc.WriteToDocument(docu, "\tt limit: \t" + para.TOutl);
                    if (para.outlType % 2 >= 1)
                        doc.WriteToDocument(docu, "\tgH limit: \t" + para.HOutl);
                    if (para.outlType % 8 >= 4)
                        doc.WriteToDocument(docu, "\tT2 limit: ");
                    if (para.outlType % 64 >= 32)
                        doc.WriteToDocument(docu, "\tCook's limit: \t" + para.CDOutl);
                }
                doc.WriteToDocument(docu, "Remove redundant samples: \t" + para.RedSample + "\t(nH limit: " + para.nH + ")");
                doc.WriteToDocument(docu, "\n");
                doc.WriteToDocument(docu, "Wavelength range");
                doc.WriteToDocument(docu, "\tused:\t" + para.swll + " - " + para.swlu + " " + aktiveserie.xUnit);
                // An excluded range is reported only when its lower bound lies at least 0.1 below
                // its upper bound, so a pair of equal bounds means no exclusion.
                if (para.swell - para.swelu <= -0.1)
                    doc.WriteToDocument(docu, "\texcluded:\t" + para.swell + " - " + para.swelu + " " + aktiveserie.xUnit);
                if (para.swe2ll - para.swe2lu <= -0.1)
                    doc.WriteToDocument(docu, "\texcluded:\t" + para.swe2ll + " - " + para.swe2lu + " " + aktiveserie.xUnit);

                // This paragraph starts the model list in the report. One line per finished model
                // (position, name, UID) is added as its own paragraph near the end of each
                // constituent's loop.
                Paragraph paragraph = docu.Sections[0].AddParagraph();
                string text = "\n\nPos.\tName\t\tUID\n";
                paragraph.AddText(text);


                #endregion
                #region 1 initialize

                DateTime time = DateTime.Now;
                string name = para.name;
                int maxfactors = para.Faktors;
                int OutlierPasses = para.OutlierPasses;
                int skipFactor = para.rf;
                double TOutlier = para.TOutl;
                double HOutlier = para.HOutl;
                int groupsused = para.CVg;
                int CVtype = para.CVtype;
                double missingValue = para.missingValue;
                float[,] spectrum = para.spect;
                float[,] tspectrum = para.tspect;
                var tserie = para.tserie;
                float[,] l_tspec = para.l_tspec;
                var rserie = para.rserie;
                float[,] l_rspec = para.l_rspec;
                double PLSRfactor = para.PLSRfactor;
                int verbosity = para.verbosity;
                int nw = para.nw;
                float[] meanvect = new float[nw];
                float[] weight1 = new float[nw];
                double[,] CV_predictions = null; //temp store all CV predictions
                int i, j, k;
                int eqa_nw;
                // all is a shared field and receives the total number of constituents.
                all = spc.nc;

                // Counts how many columns survive the pre-offset, the skip step and the
                // post-offset. Example: nw=20, ppreoffset=2, skip 3, ppostoffset=4 keeps j = 2, 5,
                // 8, 11, 14 (j must stay below 16), giving eqa_nw = 5.
                for (j = nmdl.ppreoffset, eqa_nw = 0; j < nw; j++)
                {
                    if ((j - nmdl.ppreoffset) % skipFactor == 0 && j < nw - nmdl.ppostoffset)
                    { eqa_nw++; }
                }
                if (para.mode >= 100)
                /*  code for the use of all wavelengths; 
                    by using mode 1xx, every step width in the spectrum file is kept. It's a new way for handling of wide spectral ranges 
                */
                { eqa_nw = nw; }
                // The run stops silently when spectra exist but no column survives the sampling.
                // With para.nw == 0 the design matrix is built from lab variables further down
                // instead.
                if (eqa_nw < 1&&para.nw>0)
                { return; }

                PrepareCVClass pcv = new PrepareCVClass();
                //3 Straight through all constituents
                for (int ii = 0; ii < spc.nc; ii++)
                {
                    // woutput is the shared text buffer that the progress handler reads. It is
                    // refreshed before each ReportProgress call.
                    woutput = spc.const_name[ii] + "\t\t\t\t\t\t";
                    const_name = spc.const_name[ii];
                    int allsamples = 0;
                    float min = 1000000, max = -1000000;
                    double cdOutlier = para.CDOutl;
                    for (i = 0; i < spc.ns; i++)
                    {
                        // A lab value counts as present when it differs from missingValue by more
                        // than 1e-6 and its sample is not marked deleted. The same test is
                        // repeated when the samples are collected.
                        if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0)
                        {
                            allsamples++;
                            // Every valid value is tested against both max and min.
                            if (spc.l_lab[i, ii] > max) max = spc.l_lab[i, ii];
                            if (spc.l_lab[i, ii] < min) min = spc.l_lab[i, ii];
                        }
                    }
                    int totalsamples = allsamples;
                    // A constituent is modelled only with more than two valid samples, a nonzero
                    // reference range and its checkbox ticked. Its checkbox sits at index ii+2 of
                    // cbItems.
                    if (allsamples > 2 && cbItems.ElementAt(ii + 2).IsChecked && max - min > 0)
                    {
                        doc.WriteToDocument(docu, "Parameter: " + spc.const_name[ii], true);
                        doc.WriteToDocument(docu, "ns\tmin\tmax\n" + allsamples + "\t" + min.ToString("#.000") + "\t" + max.ToString("#.000"));
                        woutput = spc.const_name[ii] + "\tpreparing";
                        if (verbosity == 1) woutput = spc.const_name[ii] + "\tCV in progress";
                        else if (verbosity > 1) woutput = spc.const_name[ii] + "\tscreen output disabled";
                        // Progress code -2 asks the UI to show the model table. It is skipped for
                        // BVS, rPLS and scripted runs.
                        if (!para.bvs && !para.rpls && !para.scripted)
                            ((BackgroundWorker)sender).ReportProgress(-2, -2); //show model table

                        #region 2 prepare model

                        double[][] inputs = null;
                        double[][] outputs = new double[allsamples][];
                        string[] snames = new string[allsamples];
                        List<CVSample> cvsamples = new List<CVSample>();
                        string[] wavenames = null;
                        //create model depending on selected wavelengths
                        #region 3 check wavelengths
                        if (para.nw == 0)
                        {
                            //count
                            int l = 0;
                            // The count uses every entry of cbItems1, while the copy loop below
                            // checks entry f+2 for constituent f. Only the constituents found by
                            // the copy loop fill spectrum columns and wavenames.
                            for (int f = 0; f < cbItems1.Count; f++) { if (cbItems1.ElementAt(f).IsChecked) l++; }
                            nw = l; spc.nw = nw; spc.ew = nw; eqa_nw = nw;
                            spectrum = new float[spc.ns, nw];
                            wavenames = new string[nw];
                            int ll = 0;
                            for (int f = 0; f < spc.nc; f++)
                            {
                                if (cbItems1.ElementAt(f + 2).IsChecked)
                                {
                                    for (int ls = 0; ls < spc.ns; ls++)
                                    {
                                        spectrum[ls, ll] = spc.l_lab[ls, f];
                                    }
                                    wavenames[ll] = spc.const_name[f];
                                    ll++;
                                }
                            }
                            // Variable mode drops the repeatability set, so the repset blocks
                            // below are skipped.
                            rserie = null;
                        }
                        #endregion


                        // oi marks, with value 1, each original spectral column that feeds the
                        // model, and is stored on the model as Oi. In mode 100 and above it is
                        // sized from the wavelength range: sw=1100, ew=2500, wi=2 gives 701
                        // entries.
                        byte[] oi = new byte[nw];
                        if (para.mode >= 100) //no wavelength selection
                            oi = new byte[(int)((spc.ew - spc.sw) / spc.wi) + 1];
                        allsamples = 0;
                        for (i = 0; i < spc.ns; i++)
                        {
                            if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0)
                            {
                                // wnw and wnc are shared fields and receive the model width and
                                // the constituent count.
                                wnw = eqa_nw;
                                wnc = spc.nc;
                                CVSample cv = new CVSample();
                                cv.Name = spc.l_samplename[i];
                                cv.Date = spc.l_datetimes[i];
                                snames[allsamples] = spc.l_samplename[i];
                                for (j = 0; j < eqa_nw; j++)
                                {
                                    // Branch order matters. A BVS column with bvs_io[j] == 0 takes
                                    // the sampled value; in rPLS the value is scaled by
                                    // rpls_weights[ii, j]; mode 100 and above takes column j
                                    // directly; otherwise the sampled column is used. For a BVS
                                    // column with nonzero bvs_io[j], no branch assigns Inn[j].
                                    if (para.bvs && bvs_io[j] == 0)
                                        cv.Inn[j] = spectrum[i, j * skipFactor + nmdl.ppreoffset];
                                    else if (para.rpls)
                                        cv.Inn[j] = spectrum[i, j * skipFactor + nmdl.ppreoffset] * rpls_weights[ii, j];
                                    else if (para.mode >= 100) //no wavelength selection
                                        cv.Inn[j] = spectrum[i, j];
                                    else if (!para.bvs)
                                        cv.Inn[j] = spectrum[i, j * skipFactor + nmdl.ppreoffset];
                                    oi[(j) * skipFactor + nmdl.ppreoffset] = 1;
                                }
                                double c = 0.0;
                                // With logValue the reference becomes its base-10 logarithm, so
                                // 100 becomes 2. cv.Out carries the transformed value, while
                                // outputs below keeps the raw lab value until it is rebuilt from
                                // cv.Out for the final model.
                                if (!para.logValue) c = spc.l_lab[i, ii];
                                else c = Math.Log(spc.l_lab[i, ii], 10);
                                cv.Out = c;
                                // Lab keeps every constituent's raw value for the sample. The
                                // categorical CV grouping and the lab correlations read it later.
                                for (var csi = 0; csi < spc.nc; csi++)
                                {
                                    cv.Lab[csi] = spc.l_lab[i, csi];
                                }
                                //Input arrays
                                outputs[allsamples] = new double[1];
                                outputs[allsamples][0] = spc.l_lab[i, ii];
                                allsamples++;

                                // Position is the 1-based row in spc. Outlier removal uses it to
                                // find samples, and the stored model keeps it as origPosition.
                                cv.Position = i + 1;
                                cvsamples.Add(cv);
                            }
                        } // all is done
                        #endregion

                        double[][] vInputs = null, vOutputs = null; int vCount = 0;
                        #region 2.2 - prepare test set if not embedded in design matrix
                        if (tserie != null)
                        {
                            // Finds the test-set column whose name matches this constituent's
                            // checkbox data, with a lower-case match as a fallback when validation
                            // is not case sensitive. If several columns match, the last one wins;
                            // if none does, constituent stays -1 and no test data is built.
                            int constituent = -1;
                            for (i = 0; i < tserie.Nc; i++)
                            {
                                if (tserie.constituents[i].Name == cbItems.ElementAt(ii + 2).ObjectData.ToString())
                                    constituent = i;
                                else if (!defaults[0].ValidationCaseSensitive &&
                                    tserie.constituents[i].Name.ToLower() == cbItems.ElementAt(ii + 2).ObjectData.ToString().ToLower())
                                    constituent = i;
                            }
                            // In variable mode the test spectra are rebuilt from the test set's
                            // lab columns whose names equal the model's variable names, using the
                            // same case rule as above.
                            if (para.nw == 0)
                            {
                                l_tspec = new float[tserie.Ns, eqa_nw];
                                bool[] b = new bool[eqa_nw];
                                //find wavelengths in validation set
                                for (j = 0; j < eqa_nw; j++)
                                {
                                    for (i = 0; i < tserie.Nc; i++)
                                    {
                                        if ((defaults[0].ValidationCaseSensitive &&
                                            tserie.constituents[i].Name == wavenames[j]) ||
                                            (!defaults[0].ValidationCaseSensitive &&
                                            tserie.constituents[i].Name.ToLower() == wavenames[j].ToLower()))
                                        { //spectra found
                                            b[j] = true;
                                            for (int ls = 0; ls < tserie.Ns; ls++)
                                            {

                                                l_tspec[ls, j] = tserie.samples[ls].Lab[i];
                                            }
                                        }
                                    }
                                }
                                //missing spectra?--> stop
                                if (!b.Min())
                                {
                                    woutput = "Pos.\tfound\tvariable\n";
                                    for (int f = 0; f < wavenames.Length; f++)
                                        woutput += (f + 1) + "\t" + b[f] + "\t" + wavenames[f] + "\n";
                                    wait = true;
                                    ((BackgroundWorker)sender).ReportProgress(-10, -10); //insufficient validation set
                                    while (wait) { Thread.Sleep(2000); }
                                    e.Result = para; return;
                                }
                            }
                            // Two passes with the same validity test: the first counts the samples
                            // to size the arrays, the second fills them. Missing or deleted test
                            // samples are left out.
                            if (constituent >= 0)
                            {
                                for (i = 0; i < tserie.Ns; i++)
                                {
                                    if (Math.Abs(tserie.samples[i].Lab[constituent] - missingValue) > 0.000001 && !tserie.samples[i].Deleted)
                                    {
                                        vCount++;
                                    }
                                }
                                vInputs = new double[vCount][];
                                vOutputs = new double[vCount][];
                                j = 0;
                                for (i = 0; i < tserie.Ns; i++)
                                {
                                    if (Math.Abs(tserie.samples[i].Lab[constituent] - missingValue) > 0.000001 && !tserie.samples[i].Deleted)
                                    {
                                        vInputs[j] = new double[eqa_nw];
                                        vOutputs[j] = new double[1];
                                        for (k = 0; k < eqa_nw; k++)
                                        {
                                            // Test columns are sampled with the same skip and
                                            // offset as the calibration spectra, and rPLS weights
                                            // are applied the same way, so test rows line up with
                                            // the model columns.
                                            if (para.rpls) vInputs[j][k] = l_tspec[i, k * skipFactor + nmdl.ppreoffset] * rpls_weights[ii, k];
                                            else vInputs[j][k] = l_tspec[i, k * skipFactor + nmdl.ppreoffset];
                                        }
                                        vOutputs[j][0] = tserie.samples[i].Lab[constituent];




                                        // The test reference gets the same log transform as the
                                        // calibration reference, so RMSEP is in the same units as
                                        // the model.
                                        if (para.logValue) vOutputs[j][0] = Math.Log(vOutputs[j][0], 10);
                                        j++;
                                    }
                                }

                            }
                        }
                        #endregion
                        #region 2.3 prepare repset if not embedded

                        // Repeatability rows get a target of 0. Their spectra are reduced to
                        // deviations from the mean scan of the same sample name, so they carry
                        // only the scan-to-scan variation.
                        double[][] inputsr = null, outputsr = null;// no repset
                        
                        if (rserie != null)
                        {
                            inputsr = new double[rserie.Ns][];
                            outputsr = new double[rserie.Ns][];
                            for (i = 0; i < rserie.Ns; i++)
                            {
                                inputsr[i] = new double[eqa_nw];
                                outputsr[i] = new double[1];
                                for (j = 0; j < eqa_nw; j++)
                                {
                                    inputsr[i][j] = l_rspec[i, j * skipFactor + nmdl.ppreoffset];
                                }
                                outputsr[i][0] = 0;
                            }
                            //differences to average per sample
                            HashSet<string> averages = new HashSet<string>();
                            for (i = 0; i < rserie.samples.Count; i++)
                            {
                                averages.Add(rserie.samples[i].Name);
                            }
                            for (i = 0; i < averages.Count; i++)
                            {
                                double[] sum = new double[eqa_nw];
                                int scanCount = 0;
                                for (j = 0; j < inputsr.GetLength(0); j++)
                                {
                                    if (averages.ElementAt(i) == rserie.samples[j].Name)
                                    {
                                        for (k = 0; k < eqa_nw; k++) sum[k] = sum[k] + inputsr[j][k];
                                        scanCount++;
                                    }
                                }
                                for (k = 0; k < eqa_nw; k++) sum[k] = sum[k] / scanCount;

                                for (j = 0; j < inputsr.GetLength(0); j++)
                                {
                                    if (averages.ElementAt(i) == rserie.samples[j].Name)
                                    {
                                        for (k = 0; k < eqa_nw; k++) inputsr[j][k] = inputsr[j][k] - sum[k];
                                    }
                                }
                            }

                        }
                        #endregion

                        #region 2.4 - init vars

                        int factorsused = 0, factors_choosen = 0;
                        double[,] result = null;
                        int groups = 0;
                        string cnHs = "";
                        string cnHs2 = "";
                        string[,] cvdata = null;
                        double[,,] Bs = null;

                        #endregion

                        #region 3.1 - T2 run

                        sw_line += "\n6 " + stopWatch.Elapsed.TotalMilliseconds;

                        // Caps the factor count by sample count. For example, 120 samples with
                        // maxfactors 20 gives min(20, 15) = 15. PrepareExpansion raises the cap to
                        // at least 24, whatever the sample count.
                        if (allsamples > 500) factorsused = Math.Min(maxfactors, 25);
                        else if (allsamples > 200) factorsused = Math.Min(maxfactors, 20);
                        else if (allsamples > 100) factorsused = Math.Min(maxfactors, 15);
                        else if (allsamples > 50) factorsused = Math.Min(maxfactors, 10);
                        else factorsused = Math.Min(maxfactors, 5);
                        if (para.PrepareExpansion) factorsused = Math.Max(factorsused, 24);
                        #endregion
                        #region 3.2 - Outlier run
                        // The CV and outlier loop runs only when cross-validation or outlier
                        // passes are requested. Otherwise the else branch picks the last factor
                        // without validation.
                        if (CVtype != 0 || OutlierPasses > 0)
                        {
                            // Runs OutlierPasses + 1 times. Outliers are removed only while outl <
                            // OutlierPasses, so the last pass is a final fit with no removal. Any
                            // pass that flags nothing ends the loop early.
                            for (int outl = 0; outl < OutlierPasses + 1; outl++)
                            {
                                bool outliersFound = false;
                                sw_line += "\n6 " + stopWatch.Elapsed.TotalMilliseconds;
                                //prepare order
                                if (CVtype == 2
                                    || CVtype == 4)
                                {
                                    // Sorting by reference value gives the "sorted by lab value"
                                    // CV types their blocks. Type 5 sorts by the fractional part
                                    // of Inn[0]*1000, so 0.123456 sorts on 0.456: the order is
                                    // repeatable for the same data.
                                    cvsamples = cvsamples.OrderBy(s => s.Out).ToList();
                                }
                                else if (CVtype == 5)
                                {
                                    cvsamples = cvsamples.OrderBy(s => s.Inn[0] * 1000 % 1).ToList();
                                }

                                // allsamples is refreshed from cvsamples because earlier passes
                                // may have removed samples.
                                allsamples = cvsamples.Count;
                                List<int> outliers = new List<int>();
                                // This cap gives 8 rather than 10 factors for 51 to 100 samples,
                                // unlike the cap computed before the loop. EXPERT mode and mode
                                // 100 and above bypass it and use maxfactors.
                                if (allsamples > 500) factorsused = Math.Min(maxfactors, 25);
                                else if (allsamples > 200) factorsused = Math.Min(maxfactors, 20);
                                else if (allsamples > 100) factorsused = Math.Min(maxfactors, 15);
                                else if (allsamples > 50) factorsused = Math.Min(maxfactors, 8);
                                else factorsused = Math.Min(maxfactors, 5);
                                if (EXPERT || para.mode >= 100) factorsused = maxfactors;
                                if (para.PrepareExpansion) factorsused = Math.Max(factorsused, 24);

                                groups = groupsused;
                                #region prepare CV groups
                                // CVtype 6 groups by calendar day, 7 by year and 8 by the integer
                                // part of the lab column para.CVcat. Each limits factorsused to
                                // the smallest group size. Example: 3 samples on one day and 5 on
                                // another give 2 groups and at most 3 factors.
                                if (CVtype == 0)
                                {
                                    groups = 1;
                                }
                                else if (CVtype == 6)
                                {
                                    HashSet<DateTime> groupnames = new HashSet<DateTime>();
                                    for (j = 0; j < cvsamples.Count; j++)
                                    {
                                        groupnames.Add(cvsamples[j].Date.Date);
                                    }
                                    groups = groupnames.Count;
                                    int[] groupcount = new int[groups];
                                    for (i = 0; i < cvsamples.Count; i++)
                                    {
                                        for (j = 0; j < groups; j++)
                                        {
                                            if (groupnames.ElementAt(j) == cvsamples[i].Date.Date)
                                                groupcount[j]++;
                                        }
                                    }
                                    factorsused = Math.Min(factorsused, groupcount.Min());
                                }
                                else if (CVtype == 7)
                                {
                                    HashSet<int> groupnames = new HashSet<int>();
                                    for (j = 0; j < cvsamples.Count; j++)
                                    {
                                        groupnames.Add(cvsamples[j].Date.Year);
                                    }
                                    groups = groupnames.Count;
                                    int[] groupcount = new int[groups];
                                    for (i = 0; i < cvsamples.Count; i++)
                                    {
                                        for (j = 0; j < groups; j++)
                                        {
                                            if (groupnames.ElementAt(j) == cvsamples[i].Date.Year)
                                                groupcount[j]++;
                                        }
                                    }
                                    factorsused = Math.Min(factorsused, groupcount.Min());
                                }
                                else if (CVtype == 8)
                                {
                                    HashSet<int> groupnames = new HashSet<int>();
                                    for (j = 0; j < cvsamples.Count; j++)
                                    {
                                        groupnames.Add((int)cvsamples[j].Lab[para.CVcat]);
                                    }
                                    groups = groupnames.Count;
                                    int[] groupcount = new int[groups];
                                    for (i = 0; i < cvsamples.Count; i++)
                                    {
                                        for (j = 0; j < groups; j++)
                                        {
                                            if (groupnames.ElementAt(j) == (int)cvsamples[i].Lab[para.CVcat])
                                                groupcount[j]++;
                                        }
                                    }
                                    factorsused = Math.Min(factorsused, groupcount.Min());
                                }

                                // Group count 0 means automatic: 150 samples gives max(CVg, 10),
                                // and 20 samples gives 20, which is leave-one-out. -1 means
                                // leave-one-out, and any count above the sample count is cut down
                                // to it. The date and category types set groups from data and pass
                                // through the same clamp.
                                if (groups != 1)
                                {
                                    if (groups == 0)
                                    {
                                        if (allsamples > 2000) groups = Math.Max(groupsused, 2);
                                        else if (allsamples > 1000) groups = Math.Max(groupsused, 3);
                                        else if (allsamples > 500) groups = Math.Max(groupsused, 4);
                                        else if (allsamples > 200) groups = Math.Max(groupsused, 6);
                                        else if (allsamples > 100) groups = Math.Max(groupsused, 10);
                                        else if (allsamples > 24) groups = Math.Max(groupsused, 12);
                                        else groups = Math.Max(groupsused, allsamples);

                                    }
                                    else if (groups == -1)
                                    {
                                        groups = allsamples; //loo
                                    }
                                    else if (groups > allsamples)
                                    {
                                        groups = allsamples;
                                    }
                                }
                                #endregion
                                double p;
                                // result row l holds factor l+1. Column 0 is the RMSECV computed
                                // below, column 1 SEC and column 2 the calibration R2, the last
                                // two filled only by the inline statistics path.
                                result = new double[factorsused, 4];
                                
                                llist = new List<string[]>();

                                // CV_predictions[sample, factor] and results[factor, group] are
                                // shared output arrays that every group run writes into. Bs holds
                                // one coefficient vector per group and factor.
                                CV_predictions = new double[cvsamples.Count, factorsused];
                                double[,] results = new double[factorsused, groups];
                                Bs = new double[groups, factorsused, eqa_nw];
                                cvdata = new string[factorsused + 3, groups + 1];
                                // CV groups run one at a time unless verbosity is above 1, which
                                // allows all but one processor core.
                                var cv = new ParallelOptions(); cv.MaxDegreeOfParallelism = 1;
                                if (verbosity > 1)
                                    cv.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);
                                sw_line += "\n7 " + stopWatch.Elapsed.TotalMilliseconds;
                                // Each parallel iteration handles one CV group gg through pcv.Run,
                                // passing the shared arrays and the stopped flag. CV_predictions
                                // is read below as the prediction for each sample and factor
                                // count.
                                Parallel.For(0, groups, cv, gg => { //model CV
                                    pcv.Run(factorsused, groups, allsamples, cvsamples, this,
                                        eqa_nw, mode, verbosity, tserie, stopWatch,
                                        transfer, defaults, logger, gg,
                                        results, CV_predictions, stopped, Bs,
                                        spc.nc, nw, wns
                                        );
                                });
                                sw_line += "\n8 " + stopWatch.Elapsed.TotalMilliseconds;
                                // RMSECV per factor count: with references 10 and 12 and CV
                                // predictions 11 and 12, p = 1 + 0, giving sqrt(1/2) ≈ 0.707.
                                for (int l = 0; l < factorsused; l++)
                                {
                                    p = 0;
                                    for (j = 0; j < cvsamples.Count; j++)
                                    {
                                        p += (cvsamples[j].Out - CV_predictions[j, l]) * (cvsamples[j].Out - CV_predictions[j, l]);
                                    }
                                    result[l, 0] = Math.Sqrt(p / cvsamples.Count);
                                }
                                //choose factor with smallest SEP
                                p = 1000000;
                                int yy = 0;
                                // j keeps the number of factors actually cross-validated. The cap
                                // is recomputed from the current sample count and then limited to
                                // j, so the search never reads rows of result that were not
                                // filled.
                                j = factorsused;
                                if (allsamples > 500) factorsused = Math.Min(para.Faktors, 25);
                                else if (allsamples > 200) factorsused = Math.Min(para.Faktors, 20);
                                else if (allsamples > 100) factorsused = Math.Min(para.Faktors, 15);
                                else if (allsamples > 50) factorsused = Math.Min(para.Faktors, 8);
                                else factorsused = Math.Min(para.Faktors, 5);
                                if (EXPERT || para.mode >= 100)
                                    factorsused = Math.Min(j, para.Faktors);
                                factorsused = Math.Min(factorsused, j);
                                // Picks the factor count with the lowest RMSECV. The strict
                                // comparison keeps the first of equal minima.
                                for (i = 0; i < factorsused; i++)
                                {
                                    if (result[i, 0] < p)
                                    {
                                        p = result[i, 0];
                                        yy = i;
                                        factors_choosen = i;
                                    }
                                }

                                // Rules 1–4 step down from the best factor while the RMSECV ratio
                                // to the next lower factor stays above 0.99, 0.98, 0.95 or 0.9.
                                // Example for rule 1 with RMSECV 0.60, 0.50, 0.497, 0.495 at
                                // indices 1–4: best index 4 steps to 3 (ratio 0.996), then to 2
                                // (0.994), then stops (0.833). That selects 3 factors. The loop
                                // stops at g = 2, so index 0 is never chosen by a rule.
                                if (para.StopRule == 1)
                                    for (int g = yy; g > 1; g--)
                                        if (result[g, 0] / result[g - 1, 0] > 0.99)
                                            factors_choosen = g - 1;
                                        else break;
                                else if (para.StopRule == 2)
                                    for (int g = yy; g > 1; g--)
                                        if (result[g, 0] / result[g - 1, 0] > 0.98)
                                            factors_choosen = g - 1;
                                        else break;
                                else if (para.StopRule == 3)
                                    for (int g = yy; g > 1; g--)
                                        if (result[g, 0] / result[g - 1, 0] > 0.95)
                                            factors_choosen = g - 1;
                                        else break;
                                else if (para.StopRule == 4)
                                    for (int g = yy; g > 1; g--)
                                        if (result[g, 0] / result[g - 1, 0] > 0.9)
                                            factors_choosen = g - 1;
                                        else break;
                                else if (para.StopRule == 5)
                                    for (int g = factorsused; g > 1; g--)
                                        if (result[g - 1, 0] / result[g - 2, 0] > 0.99)
                                            factors_choosen = g - 2;
                                        else break;
                                else if (para.StopRule == 6)
                                    for (int g = factorsused; g > 1; g--)
                                        if (result[g - 1, 0] / result[g - 2, 0] > 0.98)
                                            factors_choosen = g - 2;
                                        else break;
                                else if (para.StopRule == 7)
                                    for (int g = factorsused; g > 1; g--)
                                        if (result[g - 1, 0] / result[g - 2, 0] > 0.95)
                                            factors_choosen = g - 2;
                                        else break;
                                else if (para.StopRule == 8)
                                    for (int g = factorsused; g > 1; g--)
                                        if (result[g - 1, 0] / result[g - 2, 0] > 0.9)
                                            factors_choosen = g - 2;
                                        else break;

                                // The stopped flag is checked once per pass, after the parallel
                                // CV, and returns with para as the result.
                                if (stopped)
                                {
                                    e.Result = para; return;
                                }
                                #region prepare T2 limit
                                if (outl < OutlierPasses)
                                {
                                    // The Cook's limit defaults to 4/n, so 100 samples gives 0.04.
                                    // Once set it is nonzero, so later passes keep the first
                                    // value.
                                    if (cdOutlier == 0) cdOutlier = 4.0 / cvsamples.Count;
                                    // T2 limit from the F critical value with a = chosen factors +
                                    // 1 and n samples: F·a·(n²−1)/(n·(n−a)). For a = 3 and n = 50
                                    // the multiplier is 7497/2350 ≈ 3.19. T2limit is a shared
                                    // field.
                                    var fTestR = new FTest(0, factors_choosen + 1, cvsamples.Count - (factors_choosen + 1), TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
                                    T2limit = fTestR.CriticalValue * ((float)(factors_choosen + 1) * (float)(cvsamples.Count * cvsamples.Count - 1)) /
                                        (cvsamples.Count * (cvsamples.Count - (factors_choosen + 1)));

                                    for (int zz = 0; zz < cvsamples.Count; zz++)
                                    {
                                        // Leverage h = gH·a/(n−1) + 1/n, built from each sample's
                                        // gH, with the prediction Pre read from the same sample.
                                        // The residual term divides the squared error by a times
                                        // the chosen RMSECV and multiplies by h/(1−h)², which is
                                        // compared with the Cook's limit.
                                        double h = cvsamples.ElementAt(zz).gH * (factors_choosen + 1) / (cvsamples.Count - 1)
                                            + 1.0 / cvsamples.Count; //potential
                                        double residual = (cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre)
                                        * (cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre)
                                        / ((factors_choosen + 1) * result[factors_choosen, 0])
                                        * h / ((1 - h) * (1 - h));
                                        // The checks run in a fixed order (t, gH, T2, Cook's,
                                        // redundancy), so a sample is flagged and listed at most
                                        // once per pass. The "**" in its report line marks the
                                        // criterion that fired.
                                        if (para.outlType % 128 >= 64 //t test check
                                        && Math.Abs(cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre) / result[factors_choosen, 0] > TOutlier)
                                        {
                                            cnHs = cnHs + (outl + 1) + "/" + OutlierPasses + "\t" + cvsamples.ElementAt(zz).Name + "\t"
                                                  + Math.Round(cvsamples.ElementAt(zz).Out, 3) + "\t" + Math.Round(cvsamples.ElementAt(zz).Pre, 3)
                                                  + "\t" + Math.Round(cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre, 3) + "\t" +
                                                  Math.Round((cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre) / result[factors_choosen, 0], 3) +
                                                  "**\t" + Math.Round(cvsamples.ElementAt(zz).gH, 2) + "\t" + Math.Round(cvsamples.ElementAt(zz).gH * (factors_choosen + 1), 2) + "\t" +
                                                  Math.Round(residual, 2) + "\n";

                                            outliers.Add(cvsamples.ElementAt(zz).Position);
                                            outliersFound = true;
                                        }
                                        else if (para.outlType % 2 >= 1 //gH check
                                            && cvsamples.ElementAt(zz).gH > HOutlier)
                                        {
                                            cnHs = cnHs + (outl + 1) + "/" + OutlierPasses + "\t" + cvsamples.ElementAt(zz).Name + "\t"
                                                + Math.Round(cvsamples.ElementAt(zz).Out, 3) + "\t" + Math.Round(cvsamples.ElementAt(zz).Pre, 3)
                                                + "\t" + Math.Round(cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre, 3) + "\t" +
                                                Math.Round((cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre) / result[factors_choosen, 0], 3) +
                                                "\t" + Math.Round(cvsamples.ElementAt(zz).gH, 2) + "**\t" + Math.Round(cvsamples.ElementAt(zz).gH * (factors_choosen + 1), 2) + "\t" +
                                                Math.Round(residual, 2) + "\n";

                                            outliers.Add(cvsamples.ElementAt(zz).Position);
                                            outliersFound = true;
                                        }
                                        else if (para.outlType % 8 >= 4 //T2 check
                                            && cvsamples.ElementAt(zz).gH * (factors_choosen + 1) > T2limit)
                                        {
                                            cnHs = cnHs + (outl + 1) + "/" + OutlierPasses + "\t" + cvsamples.ElementAt(zz).Name + "\t"
                                                     + Math.Round(cvsamples.ElementAt(zz).Out, 3) + "\t" + Math.Round(cvsamples.ElementAt(zz).Pre, 3)
                                                     + "\t" + Math.Round(cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre, 3) + "\t" +
                                                     Math.Round((cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre) / result[factors_choosen, 0], 3) +
                                                     "\t" + Math.Round(cvsamples.ElementAt(zz).gH, 2) + "\t" + Math.Round(cvsamples.ElementAt(zz).gH * (factors_choosen + 1), 2) + "**\t" +
                                                     Math.Round(residual, 2) + "\n";

                                            outliers.Add(cvsamples.ElementAt(zz).Position);
                                            outliersFound = true;
                                        }
                                        else if (para.outlType % 64 >= 32 //Cook's distance check
                                            && residual > cdOutlier)
                                        {
                                            cnHs = cnHs + (outl + 1) + "/" + OutlierPasses + "\t" + cvsamples.ElementAt(zz).Name + "\t"
                                                + Math.Round(cvsamples.ElementAt(zz).Out, 3) + "\t" + Math.Round(cvsamples.ElementAt(zz).Pre, 3)
                                                + "\t" + Math.Round(cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre, 3) + "\t" +
                                                Math.Round((cvsamples.ElementAt(zz).Out - cvsamples.ElementAt(zz).Pre) / result[factors_choosen, 0], 3) +
                                                "\t" + Math.Round(cvsamples.ElementAt(zz).gH, 2) + "\t" + Math.Round(cvsamples.ElementAt(zz).gH * (factors_choosen + 1), 2) + "\t" +
                                                Math.Round(residual, 2) + "**\n";

                                            outliers.Add(cvsamples.ElementAt(zz).Position);
                                            outliersFound = true;
                                        }
                                        else if (para.RedSample && outl == OutlierPasses - 1 && cvsamples.ElementAt(zz).nH < para.nH)
                                        {//prepare neighborhood
                                            cnHs2 += cvsamples.ElementAt(zz).Name + "\t" + Math.Round(cvsamples.ElementAt(zz).Out, 3) + "\t"
                                                + Math.Round(cvsamples.ElementAt(zz).nH, 2) + "\t" + cvsamples.ElementAt(zz).neighbor + "\n";
                                            outliers.Add(cvsamples.ElementAt(zz).Position);
                                            outliersFound = true;
                                        }
                                    }

                                    // Flagged positions are removed from cvsamples by matching
                                    // Position, not by list index, because the list may have been
                                    // re-sorted for the CV type.
                                    outliers.Sort();
                                    for (int zz = outliers.Count - 1; zz > -1; zz--)
                                    {
                                        for (int z = 0; z < cvsamples.Count; z++)
                                        {
                                            if (cvsamples.ElementAt(z).Position == outliers.ElementAt(zz))
                                                cvsamples.RemoveAt(z);
                                        }
                                    }
                                }


                                sw_line += "\n11 " + stopWatch.Elapsed.TotalMilliseconds;
                                #endregion
                                // A pass with no outliers writes the current cvdata table as the
                                // final run and leaves the loop. A pass with removals writes it as
                                // an outlier run, or as the final run on the last pass.
                                if (!outliersFound)
                                {
                                    doc.WriteToDocument(docu, "Final run: ");
                                    doc.WriteToDocument(docu, cvdata);
                                    break; //no more outliers
                                }

                                if (outl < OutlierPasses) doc.WriteToDocument(docu, "Outlier run: " + (outl + 1));
                                else doc.WriteToDocument(docu, "Final run: ");
                                doc.WriteToDocument(docu, cvdata);
                            }
                        }
                        else //skip CV, repeat last model
                        {
                            // Without CV or outlier passes, the largest factor count is selected
                            // directly.
                            factors_choosen = factorsused - 1;
                        }
                        #endregion
                        #region 3.3 - cnH msg outliers only

                        // The outlier table is written only when some text was collected, which
                        // the length threshold of 5 tests. In interactive runs with verbosity
                        // below 2 the worker reports progress and pauses until the UI clears wait.
                        if (cnHs.Length > 5 && !para.bvs && !para.rpls)
                        {
                            doc.WriteToDocument(docu, "Outliers:\n\nPass\tName\tRef\tPre\tDiff\tt\tgH\tT2\tCook's\n" + cnHs, true);
                            woutput = "";
                            if (!para.scripted && !para.bvs && !para.rpls && verbosity < 2)
                            {
                                wait = true;
                                ((BackgroundWorker)sender).ReportProgress(k1 + 1, k1 + 1); //1 = progress, 4 = pause
                                while (wait) { System.Threading.Thread.Sleep(3000); }
                            }
                        }
                        // Redundant samples get their own report table and the same interactive
                        // pause as the outlier list.
                        if (cnHs2.Length > 5)
                        {
                            doc.WriteToDocument(docu, "Redundant samples:\n\nName\tRef\tnH\tneighbor\n" + cnHs2, true);
                            woutput = "";
                            if (!para.scripted && !para.bvs && !para.rpls && verbosity < 2)
                            {
                                ((BackgroundWorker)sender).ReportProgress(k1 + 1, k1 + 1);
                                wait = true;
                                ((BackgroundWorker)sender).ReportProgress(k1 + 1, k1 + 1); //1 = progress, 3 = pause
                                while (wait) { System.Threading.Thread.Sleep(3000); }
                            }
                        }
                        #endregion

                        if (para.PrepareExpansion) factorsused = Math.Max(factorsused, 24);
                        #region 3.4 - prepare final model with only 1 run

                        // The final design matrix is built from the samples that survived all
                        // passes, using the possibly log-transformed references.
                        inputs = new double[cvsamples.Count][];
                        outputs = new double[cvsamples.Count][];
                        snames = new string[cvsamples.Count];
                        //prepare for PLS regression
                        double[] spec_mean = new double[eqa_nw];
                        double lab_mean = 0;
                        for (j = 0; j < inputs.GetLength(0); j++)
                        {
                            inputs[j] = new double[eqa_nw];
                            outputs[j] = new double[1];

                            for (k = 0; k < eqa_nw; k++)
                            {
                                inputs[j][k] = cvsamples.ElementAt(j).Inn[k];
                                spec_mean[k] += inputs[j][k];
                            }
                            outputs[j][0] = cvsamples.ElementAt(j).Out;
                            lab_mean += outputs[j][0];
                            snames[j] = cvsamples.ElementAt(j).Name;
                        }
                        // Mean-centres every column and the reference. spec_mean and lab_mean are
                        // stored on the model and reused to centre the test set and to rebuild the
                        // intercept.
                        for (k = 0; k < eqa_nw; k++)
                        {
                            spec_mean[k] = spec_mean[k] / inputs.GetLength(0);
                        }
                        lab_mean = lab_mean / inputs.GetLength(0);
                        for (j = 0; j < inputs.GetLength(0); j++)
                        {
                            for (k = 0; k < eqa_nw; k++)
                            {
                                inputs[j][k] = inputs[j][k] - spec_mean[k];
                            }
                            outputs[j][0] = outputs[j][0] - lab_mean;
                        }
                        #endregion
                        #region 3.5 - screen output of model terms
                        // Keeps copies of the centred calibration rows before repset rows are
                        // appended and before the deflation below overwrites inputs in place.
                        // Calibration statistics use these copies.
                        double[][] inputs_orig = new double[cvsamples.Count][];
                        double[][] outputs_orig = new double[cvsamples.Count][];
                        for (j = 0; j < inputs.GetLength(0); j++)
                        {
                            inputs_orig[j] = new double[eqa_nw];
                            outputs_orig[j] = new double[1];
                            for (k = 0; k < eqa_nw; k++)
                            {
                                inputs_orig[j][k] = inputs[j][k];
                            }
                            outputs_orig[j][0] = outputs[j][0];
                        }

                        #endregion
                        #region 3.7 - add repset fo final model
                        if (rserie != null)
                        { //work on a copy 
                            // Appends the repeatability deviations, scaled by
                            // PLSRfactor·sqrt((n−11)/(r−1)), with targets of 0 and the name "Rep".
                            // For 61 calibration rows, 11 repset rows and factor 1 the scale is
                            // sqrt(50/10) ≈ 2.24.
                            var inpR = new double[inputsr.GetLength(0) + inputs.GetLength(0)][];
                            var outR = new double[inputsr.GetLength(0) + inputs.GetLength(0)][];
                            var snaR = new string[inputsr.GetLength(0) + inputs.GetLength(0)];
                            for (int i1 = 0; i1 < inputs.GetLength(0); i1++)
                            {
                                inpR[i1] = new double[eqa_nw];
                                outR[i1] = new double[1];
                                for (int j1 = 0; j1 < eqa_nw; j1++)
                                {
                                    inpR[i1][j1] = inputs[i1][j1];
                                }
                                outR[i1][0] = outputs[i1][0];
                                snaR[i1] = snames[i1];
                            }
                            for (int i1 = 0; i1 < inputsr.GetLength(0); i1++)
                            {
                                inpR[i1 + inputs.GetLength(0)] = new double[eqa_nw];
                                outR[i1 + inputs.GetLength(0)] = new double[1];
                                for (int j1 = 0; j1 < eqa_nw; j1++)
                                {
                                    inpR[i1 + inputs.GetLength(0)][j1] = inputsr[i1][j1] * PLSRfactor * Math.Sqrt((float)(inputs.GetLength(0) - 10 - 1) /
                                        (float)(inputsr.GetLength(0) - 1));
                                }
                                outR[i1 + inputs.GetLength(0)][0] = outputsr[i1][0];
                                snaR[i1 + inputs.GetLength(0)] = "Rep";
                            }
                            inputs = inpR; outputs = outR;
                        }
                        #endregion

                        double lab_mean2 = 0;
                        // Weights and loadings hold at most one row per factor and never more rows
                        // than model columns.
                        double[][] weights = new double[Math.Min(factorsused, eqa_nw)][];
                        double[][] loadings = new double[Math.Min(factorsused, eqa_nw)][];


                        double[] wavb = null;
                        PLShome plsh = null;
                        #region 3.8 - run final PLS model
                        // Modes 10, 11 and 15 fit with Accord's PartialLeastSquaresAnalysis,
                        // SIMPLS by default and NIPALS for mode 15. Coefficients, per-factor
                        // weights and loadings are copied out; the inner loop fills wavb again for
                        // every factor with the same values.
                        if (para.mode == 10 || para.mode == 11 || para.mode == 15)
                        {
                            var comparingPLS = new PartialLeastSquaresAnalysis(
                                     AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS);
                            comparingPLS.Algorithm = PartialLeastSquaresAlgorithm.SIMPLS;
                            if (para.mode == 15) //slow
                            {
                                comparingPLS = new PartialLeastSquaresAnalysis(
                                     AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS);
                                comparingPLS.Algorithm = PartialLeastSquaresAlgorithm.NIPALS;
                            }

                            comparingPLS.NumberOfLatentFactors = Math.Min(factorsused, eqa_nw);
                            var mlr = comparingPLS.Learn(inputs, outputs);

                            //location parameters
                            factorsused = comparingPLS.NumberOfLatentFactors;
                            lab_mean2 = comparingPLS.Dependents.Means[0]; //average
                            wavb = new double[eqa_nw];
                            for (i = 0; i < factorsused; i++)
                            {
                                weights[i] = new double[eqa_nw];
                                loadings[i] = new double[eqa_nw];
                            }
                            for (int l = 0; l < factorsused; l++)
                            {
                                for (j = 0; j < eqa_nw; j++)
                                {
                                    wavb[j] = mlr.Coefficients[j, 0];
                                    weights[l][j] = comparingPLS.Weights[j][l];//optimal factors
                                    loadings[l][j] = comparingPLS.Factors.ElementAt(l).IndependentLatentVectors[j];
                                }
                            }
                        }
                        else
                        {
                            // All other modes fit with PLShome, passing the reduced mode. The
                            // chosen factor is clipped so it stays below the factor count that was
                            // fitted.
                            plsh = new PLShome(inputs, outputs, Math.Min(factorsused, eqa_nw), mode);
                            factorsused = Math.Min(factorsused, eqa_nw);
                            if (factors_choosen >= factorsused) factors_choosen = factorsused - 1;
                            lab_mean2 = 0;
                            for (i = 0; i < factorsused; i++)
                            {
                                weights[i] = new double[eqa_nw];
                                loadings[i] = new double[eqa_nw];
                            }

                            wavb = plsh.b;// coefficients;
                            for (j = 0; j < eqa_nw; j++)
                            {
                                for (i = 0; i < factorsused; i++)
                                {
                                    weights[i][j] = plsh.Weights[j, i];//Weights;
                                    loadings[i][j] = plsh.Loadings[j, i];
                                }
                            }
                        }
                        #endregion

                        #region 3.8 - calculate model terms
                        if (factors_choosen >= factorsused) factors_choosen = factorsused - 1;
                        // Scores come from sequential deflation: each factor's score is the dot
                        // product of the current row with that factor's weights, and the row then
                        // loses score·loading. After this loop inputs holds the X residuals, while
                        // inputs_fit keeps the centred rows.
                        double[][] scores = new double[inputs.GetLength(0)][];
                        double[] tt = new double[inputs.GetLength(0)];
                        double[] sssum = new double[factorsused];
                        double[][] inputs_fit = inputs.Select(r => (double[])r.Clone()).ToArray();
                        for (int i1 = 0; i1 < inputs.GetLength(0); i1++)
                        {
                            scores[i1] = new double[factorsused];
                            for (int f = 0; f < factorsused; f++)
                            {
                                for (j = 0; j < eqa_nw; j++)
                                    scores[i1][f] += inputs[i1][j] * weights[f][j];
                                for (j = 0; j < eqa_nw; j++) inputs[i1][j] -= scores[i1][f] * loadings[f][j];
                            }
                        }
                        // sssum is the mean squared score of each factor. It serves as the factor
                        // variance when scaling distances into nH and T2 values.
                        for (int f = 0; f < factorsused; f++)
                        {
                            for (int i1 = 0; i1 < inputs.GetLength(0); i1++)
                                sssum[f] += scores[i1][f] * scores[i1][f];
                            sssum[f] = sssum[f] / inputs.GetLength(0);
                        }


                        // sd uses n−1, and since the reference is centred, the sum of squares is
                        // taken around zero. min and max are found on centred values and shifted
                        // back by lab_mean when stored.
                        double sd = 0;
                        min = 1000000; max = -1000000;
                        for (j = 0; j < outputs_orig.Length; j++)
                        {
                            if (outputs_orig[j][0] < min) min = (float)outputs_orig[j][0]; //min in Normalize
                            if (outputs_orig[j][0] > max) max = (float)outputs_orig[j][0];
                            sd += outputs_orig[j][0] * outputs_orig[j][0];
                        }
                        sd = Math.Sqrt(sd / (outputs_orig.Length - 1));

                        // ns here is outputs.Length, which includes appended repset rows when a
                        // repeatability set is used. Min and max are read from the centred
                        // references.
                        doc.WriteToDocument(docu, "ns\tmean\tSD\tmin\tmax\n" + outputs.Length + "\t" + lab_mean.ToString("#.00") + "\t"
                            + sd.ToString("#.00") + "\t" + Accord.Math.Matrix.Min(outputs_orig).ToString("#.00") + "\t" + Accord.Math.Matrix.Max(outputs_orig).ToString("#.00"), true);
                        doc.WriteToDocument(docu, "max no of factors used:\t" + factorsused);
                        doc.WriteToDocument(docu, "factors choosen:\t" + (factors_choosen + 1));

                        //write model selection
                        wns = totalsamples;
                        PLSModel newPLSModel = new PLSModel();
                        // The UID joins a timestamp to the second, the constituent name and
                        // key[1], so two models of the same constituent built within one second
                        // share a UID.
                        newPLSModel.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + spc.const_name[ii] + "-" + key[1];
                        newPLSModel.Position = newPLSModels.Count + 1;
                        newPLSModel.Factor = factors_choosen + 1;
                        newPLSModel.Cvg = groups;
                        newPLSModel.CvType = CVtype;
                        newPLSModel.Ns = inputs_orig.GetLength(0);
                        newPLSModel.All = totalsamples;
                        newPLSModel.Eqa_nw = eqa_nw;
                        newPLSModel.Sw = spc.sw;
                        newPLSModel.Ew = spc.ew;
                        newPLSModel.Nw = spc.nw;
                        newPLSModel.Dc = spc.nw1;
                        newPLSModel.Rf = skipFactor;

                        newPLSModel.Name = spc.const_name[ii];
                        newPLSModel.Unit = aktiveserie.constituents.ElementAt(ii).Unit;
                        newPLSModel.xUnit = aktiveserie.xUnit;
                        newPLSModel.yUnit = aktiveserie.yUnit;

                        newPLSModel.LogValue = para.logValue;
                        newPLSModel.TransformX = para.PLSSquare;
                        newPLSModel.Scatter = para.scatt;
                        newPLSModel.Scatter2 = para.scatt2;
                        // Scatter code 2 is stored as 102, so both codes end up with the same code
                        // and description on the model.
                        if (para.scatt == 0) newPLSModel.ScatterDesc = " - ";
                        else if (para.scatt == 1) newPLSModel.ScatterDesc = "SNV detrend ";
                        else if (para.scatt == 2 || para.scatt == 102) { newPLSModel.Scatter = 102; newPLSModel.ScatterDesc = "SNV "; }
                        else if (para.scatt == 3) { newPLSModel.ScatterDesc = "detrend "; }
                        else if (para.scatt == 4) { newPLSModel.ScatterDesc = "MSC "; }
                        else if (para.scatt == 5) { newPLSModel.ScatterDesc = "EMSC "; }
                        else if (para.scatt == 6) { newPLSModel.ScatterDesc = "Continuum removal "; }
                        else if (para.scatt == 7) { newPLSModel.ScatterDesc = "Normalize "; }
                        else if (para.scatt == 8) { newPLSModel.ScatterDesc = "Auto-scale "; }
                        else if (para.scatt == 9) { newPLSModel.ScatterDesc = "EPO "; }

                        if (para.scatt2 != 0)
                        {
                            newPLSModel.ScatterDesc += "\n";
                            if (para.scatt2 == 1)
                                newPLSModel.ScatterDesc += "SNV detrend ";
                            else if (para.scatt2 == 2 || para.scatt2 == 102) { newPLSModel.Scatter2 = 102; newPLSModel.ScatterDesc += "SNV "; }
                            else if (para.scatt2 == 3)
                                newPLSModel.ScatterDesc += "detrend ";
                            else if (para.scatt2 == 4)
                                newPLSModel.ScatterDesc += "MSC ";
                            else if (para.scatt2 == 5)
                                newPLSModel.ScatterDesc += "EMSC ";
                            else if (para.scatt2 == 6)
                                newPLSModel.ScatterDesc += "Continuum removal ";
                            else if (para.scatt2 == 7)
                                newPLSModel.ScatterDesc += "Normalize ";
                            else if (para.scatt2 == 8)
                                newPLSModel.ScatterDesc += "Auto-scale ";
                        }
                        newPLSModel.Der = new int[] { para.der,para.der0,para.der1,para.der2,para.der3 };
                        newPLSModel.Der2 = new int[] { para.d2er, para.d2er0, para.d2er1, para.d2er2, para.d2er3 };
                        newPLSModel.Derivative = "";
                        if (para.der == 0) newPLSModel.Derivative = " - ";
                        else if (para.der == 1) newPLSModel.Derivative = "ISI: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                        else if (para.der == 2) newPLSModel.Derivative = "Norris: " + para.der0 + "," + para.der1 + "," + para.der2;
                        else if (para.der == 3) newPLSModel.Derivative = "SG: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                        if (para.d2er != 0)
                        {
                            newPLSModel.Derivative += "\n";
                            if (para.d2er == 1)
                                newPLSModel.Derivative += "ISI: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3;
                            else if (para.d2er == 2)
                                newPLSModel.Derivative += "Norris: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2;
                            else if (para.d2er == 3)
                                newPLSModel.Derivative += "SG: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3;
                        }
                        newPLSModel.Signal = para.signal;
                        newPLSModel.Signal2 = para.signal2;
                        // MSC stores one reference spectrum; EMSC and auto-scale store two arrays.
                        // Both are taken from shared fields, mscmean1 and emsc_vector, filled
                        // elsewhere.
                        if (para.scatt == 4) //msc
                        {
                            newPLSModel.ScatterCorrection = new float[1][];
                            newPLSModel.ScatterCorrection[0] = mscmean1;
                        }
                        else if (para.scatt == 5 || para.scatt == 8) //5=emsc, 8=autoscale
                        {
                            newPLSModel.ScatterCorrection = new float[2][];
                            newPLSModel.ScatterCorrection[0] = mscmean1;
                            newPLSModel.ScatterCorrection[1] = emsc_vector;
                        }
                        // Signal correction stores each column of sc.V, scaled by sc.Factor, as a
                        // float vector of length Nw. The inner allocation is replaced at once by
                        // av.
                        if (para.signal == 1) //signal correction
                        {
                            newPLSModel.SignalCorrection = new float[sc.V.GetLength(1)][];
                            for (int kv = 0; kv < sc.V.GetLength(1); kv++)
                            {
                                newPLSModel.SignalCorrection[kv] = new float[newPLSModel.Nw];
                                var av = new float[newPLSModel.Nw];
                                for (int av1 = 0; av1 < newPLSModel.Nw; av1++)
                                {
                                    av[av1] = (float)sc.V[av1, kv] * (float)sc.Factor;
                                }
                                newPLSModel.SignalCorrection[kv] = av;
                            }
                        }
                        newPLSModel.Mscmean = null;
                        newPLSModel.Emscmean = null; //initialize in any case
                        if (para.scatt2 == 4) //msc
                        {
                            newPLSModel.ScatterCorrection2 = new float[1][];
                            newPLSModel.ScatterCorrection2[0] = mscmean2;
                        }
                        else if (para.scatt2 == 5 || para.scatt2 == 8) //5=emsc, 8=autoscale
                        {
                            newPLSModel.ScatterCorrection2 = new float[2][];
                            newPLSModel.ScatterCorrection2[0] = mscmean2;
                            newPLSModel.ScatterCorrection2[1] = emsc_vector2;
                        }
                        if (para.signal2 == 1) //signal correction
                        {
                            newPLSModel.SignalCorrection2 = new float[sc.V.GetLength(1)][];
                            for (int kv = 0; kv < sc.V.GetLength(1); kv++)
                            {
                                newPLSModel.SignalCorrection2[kv] = new float[newPLSModel.Nw];
                                var av = new float[newPLSModel.Nw];
                                for (int av1 = 0; av1 < newPLSModel.Nw; av1++)
                                {
                                    av[av1] = (float)sc.V[av1, kv] * (float)sc.Factor;
                                }
                                newPLSModel.SignalCorrection2[kv] = av;
                            }
                        }
                        newPLSModel.Mscmean2 = null;
                        newPLSModel.Emscmean2 = null; //initialize in any case
                        // Mean and XMean are the centring values that a prediction has to add
                        // back. Max and Min are shifted back into reference units.
                        newPLSModel.Mean = (float)lab_mean;
                        newPLSModel.XMean = spec_mean;
                        newPLSModel.Sd = (float)sd;
                        newPLSModel.Max = max + (float)lab_mean;
                        newPLSModel.Min = min + (float)lab_mean;
                        newPLSModel.Oi = oi;
                        newPLSModel.Mn = spc.mn;
                        newPLSModel.Source = name;
                        newPLSModel.TOutlier = TOutlier;
                        newPLSModel.HOutlier = HOutlier;
                        newPLSModel.CDOutlier = cdOutlier;
                        newPLSModel.OutlierPasses = OutlierPasses;
                        if (rserie != null)
                        {
                            newPLSModel.RepeatSet = rserie.Name;
                            newPLSModel.RFactor = (float)PLSRfactor;
                        }
                        // Range order: used lower bound, first excluded range, second excluded
                        // range, used upper bound.
                        newPLSModel.Range = new float[6] { (float)para.swll, (float)para.swell, (float)para.swelu, (float)para.swe2ll,(float)para.swe2lu, (float)para.swlu };

                        newPLSModel.Created = DateTime.Now;

                        // One PCASample per calibration row, renumbered from 1 in final order.
                        // origPosition keeps the row in the source set.
                        for (int i1 = 0; i1 < inputs_orig.GetLength(0); i1++)
                        { // prepare model
                            PCASample pCASample = new PCASample();
                            pCASample.Name = cvsamples[i1].Name;
                            pCASample.Position = i1 + 1;
                            pCASample.Lab = cvsamples[i1].Out;
                            pCASample.Labs = cvsamples[i1].Lab;
                            pCASample.Constituents = new string[spc.nc];
                            for (int f = 0; f < spc.nc; f++)
                                pCASample.Constituents[f] = spc.const_name[f];
                            pCASample.origPosition = cvsamples[i1].Position;
                            pCASample.Id = cvsamples[i1].ID;
                            pCASample.DateTime = cvsamples[i1].Date;
                            newPLSModel.samples.Add(pCASample);
                        }

                        doc.WriteToDocument(docu, "Samples in final model: " + newPLSModel.Ns + "\n");
                        cvdata = new string[factorsused + 2, 10];
                        cvdata[0, 0] = "Factor";
                        cvdata[0, 1] = "Selected";
                        cvdata[0, 2] = "SEC";
                        cvdata[0, 3] = "RMSECV";
                        cvdata[0, 4] = "R2";
                        cvdata[0, 5] = "nH";
                        // Test rows are centred with the calibration means so that they fit the
                        // centred regression. Without a usable test set, the RMSEP and R2v columns
                        // stay blank.
                        if (tserie != null && vCount > 0)
                        {
                            cvdata[0, 6] = "RMSEP";
                            cvdata[0, 7] = "R2v";
                            for (i = 0; i < vInputs.GetLength(0); i++)
                            {
                                for (j = 0; j < vInputs[i].GetLength(0); j++)
                                {
                                    vInputs[i][j] = vInputs[i][j] - spec_mean[j];
                                }
                                vOutputs[i][0] = vOutputs[i][0] - lab_mean;
                            }
                        }
                        else
                        {
                            cvdata[0, 6] = ""; cvdata[0, 7] = "";
                        }
                        cvdata[0, 8] = ""; cvdata[0, 9] = "";
                        llist = new List<string[]>();
                        #endregion
                        #region 3.9 - write scripted information
                        // A scripted run sends four or five header lines to the UI, waiting for
                        // the handshake in 30 ms polls after each one.
                        if (para.scripted)
                        {
                            string sLine = "";
                            sLine = "\tScatt\tDer\tSegment\tGap\t \t\n";
                            woutput = sLine;
                            wait = true;
                            ((BackgroundWorker)sender).ReportProgress(0, 0); //1 = progress, 3 = pause
                            while (wait) { System.Threading.Thread.Sleep(30); }
                            sLine = "Math treatment\t" + para.scatt + "\t" + para.der0 + "\t" + para.der1 + "\t" + para.der2 + "\t \t\n";
                            woutput = sLine;
                            wait = true;
                            ((BackgroundWorker)sender).ReportProgress(0, 0);
                            while (wait) { System.Threading.Thread.Sleep(30); }
                            if (para.scatt2 > 0 || para.d2er > 0)
                            {
                                sLine = "2nd math treat.\t" + para.scatt2 + "\t" + para.d2er0 + "\t" + para.d2er1 + "\t" + para.d2er2 + "\t \t\n";
                                woutput = sLine;
                                wait = true;
                                ((BackgroundWorker)sender).ReportProgress(0, 0);
                                while (wait) { System.Threading.Thread.Sleep(30); }
                            }
                            sLine = "\t\t\t\t\t \t\n";
                            woutput = sLine;
                            wait = true;
                            ((BackgroundWorker)sender).ReportProgress(0, 0);
                            while (wait) { System.Threading.Thread.Sleep(30); }
                        }
                        #endregion

                        #region 3.10 - calc model residuals

                        // Modes 10, 11 and 15 have no PLShome model, so they compute per-factor
                        // statistics inline; all other modes do it in modelTerms, run in parallel
                        // over the factors.
                        if (11 == para.mode || para.mode == 10 || para.mode == 15)
                        {
                            woutput = "";
                            // Refits SIMPLS on the centred rows, repset rows included, and builds
                            // one regression per factor count with CreateRegression(fa + 1).
                            // Statistics are then taken on the calibration rows only.
                            var mlPLS = new PartialLeastSquaresAnalysis(
                                        AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS);
                            mlPLS.Algorithm = PartialLeastSquaresAlgorithm.SIMPLS;
                            mlPLS.NumberOfLatentFactors = Math.Min(factorsused, eqa_nw);
                            var mlr = mlPLS.Learn(inputs_fit, outputs);
                            factorsused = mlPLS.NumberOfLatentFactors;
                            for (int fa = 0; fa < factorsused; fa++)
                            {

                                // The stop check runs once per factor, so a stop request ends the
                                // loop before the next factor's statistics.
                                if (stopped)
                                {
                                    e.Result = para; return;
                                }
                                PLSFactor plsfac = new PLSFactor();
                                MultivariateLinearRegression regression = mlPLS.CreateRegression(fa + 1);
                                double[,] regR = regression.Coefficients;
                                double[] regC = regression.CoefficientOfDetermination(inputs_orig, outputs_orig);
                                double[][] predicted_outputs = regression.Transform(inputs_orig);
                                plsfac.Selected = false;
                                plsfac.Fac = fa + 1;
                                double repc = 0;
                                // Rep is the RMS prediction on repset rows, whose targets are 0.
                                // It measures how much scan-to-scan variation still moves the
                                // prediction.
                                if (rserie != null)
                                {
                                    double[][] predReps = regression.Transform(inputsr);
                                    for (i = 0; i < inputsr.GetLength(0); i++)
                                    {
                                        repc += predReps[i][0] * predReps[i][0];
                                    }
                                    repc = Math.Sqrt(repc / inputsr.GetLength(0));
                                }
                                #region prepare and apply validation set
                                if (tserie != null && vCount > 0)
                                {
                                    double[][] predV = regression.Transform(vInputs);
                                    // rew is the mean bias on the test set. SEP removes it from
                                    // the MSE: with MSE 0.25, bias 0.3 and 10 samples,
                                    // (0.25−0.09)·10/9 ≈ 0.178, and the square root gives 0.42.
                                    double rew = 0;
                                    for (int zz = 0; zz < vInputs.GetLength(0); zz++)
                                    {
                                        rew += (vOutputs[zz][0] - predV[zz][0]);
                                    }
                                    double lossValues = new SquareLoss(vOutputs).Loss(predV);

                                    rew /= vCount;
                                    plsfac.R2v = (float)regression.CoefficientOfDetermination(vInputs, vOutputs)[0];
                                    plsfac.Rmsep = (float)Math.Sqrt(lossValues);
                                    if (vCount > 1) plsfac.Sep = (float)Math.Sqrt((lossValues - rew * rew) * vCount / (vCount - 1));
                                    // Without CV the test set picks the factor: a factor is
                                    // selected whenever its RMSEP beats the previous factor's, and
                                    // earlier selections are cleared. RMSEP 0.8, 0.6, 0.65, 0.55
                                    // ends on factor 4.
                                    if (CVtype == 0) //T2 run
                                    {
                                        if (newPLSModel.factors.Count == 0)
                                        {
                                            plsfac.Selected = true;
                                            factors_choosen = 0;
                                        }
                                        else if (plsfac.Rmsep < newPLSModel.factors[newPLSModel.factors.Count - 1].Rmsep)
                                        {
                                            plsfac.Selected = true;
                                            for (j = 0; j < newPLSModel.factors.Count; j++) newPLSModel.factors[j].Selected = false;
                                            factors_choosen = plsfac.Fac - 1;
                                        }
                                    }
                                }
                                // With CV, or with no test set, the factor chosen in the CV loop
                                // is marked.
                                if (fa == factors_choosen && (CVtype != 0 || tserie == null))
                                    plsfac.Selected = true;
                                #endregion

                                // SEC adjusts the calibration MSE for degrees of freedom: 50 rows,
                                // 3 factors and an MSE of 0.04 give 0.04·50/46 ≈ 0.0435, so SEC ≈
                                // 0.209.
                                double SEC1 = (new SquareLoss(outputs_orig).Loss(predicted_outputs));

                                // The model was fitted on centred X, so the intercept for raw
                                // spectra subtracts spec_mean·b and adds lab_mean back. That gives
                                // B0 = response mean − spec_mean·b + lab_mean.
                                double predictions = 0;
                                for (j = 0; j < regression.NumberOfInputs; j++)
                                    predictions += spec_mean[j] * regR[j, 0];
                                double[] faktor = mlPLS.Predictors.FactorMatrix.ElementAt(fa);
                                double[] weig = mlPLS.Weights.ElementAt(fa);

                                plsfac.Fac = fa + 1;
                                plsfac.Sec = (float)Math.Round(Math.Sqrt(SEC1 * inputs_orig.GetLength(0) / (inputs_orig.GetLength(0) - fa - 2)), 3);
                                plsfac.Rep = (float)Math.Round(repc, 3);
                                // R2c = 1 − (SEC/sd)², floored at 0 and rounded to three decimals.
                                plsfac.R2c = (float)Math.Round(Math.Max(0, 1 - (float)plsfac.Sec / (float)sd * (float)plsfac.Sec / (float)sd), 3);
                                if (CVtype != 0)
                                {
                                    // RMSECV compares CV predictions with the uncentred reference.
                                    // RPD is sd/RMSECV and RER is range/RMSECV, both taken from
                                    // result column 0.
                                    double SEP = 0;
                                    for (j = 0; j < inputs_orig.GetLength(0); j++)
                                    {
                                        SEP += (outputs_orig[j][0] + lab_mean - CV_predictions[j, fa]) * (outputs_orig[j][0] + lab_mean - CV_predictions[j, fa]);
                                    }

                                    result[fa, 1] = Math.Sqrt(SEC1 * inputs_orig.GetLength(0) / (inputs_orig.GetLength(0) - fa - 2));
                                    result[fa, 2] = regC[0];
                                    plsfac.Rmsecv = (float)Math.Round(Math.Sqrt(SEP / inputs_orig.GetLength(0)), 3);
                                    plsfac.Rpd = (float)Math.Round(sd / result[fa, 0], 3);
                                    plsfac.Rer = (float)Math.Round((max - min) / result[fa, 0], 3);
                                    plsfac.R2 = (float)Math.Round(Math.Max(0, 1 - result[fa, 0] / (float)sd * result[fa, 0] / (float)sd), 3);
                                }
                                plsfac.Loadings = mlPLS.Factors.ElementAt(fa).IndependentLatentVectors;
                                double[] wavem = new double[regression.NumberOfInputs];
                                for (i = 0; i < regression.NumberOfInputs; i++) wavem[i] = mlPLS.Weights[i][fa];
                                plsfac.Weights = wavem;
                                plsfac.PLSSS = sssum[fa];
                                double[] sc1 = new double[inputs_orig.GetLength(0)];
                                for (i = 0; i < inputs_orig.GetLength(0); i++) sc1[i] = scores[i][fa];
                                plsfac.Scores = sc1;
                                float[] wavoc = new float[regression.NumberOfInputs];
                                for (i = 0; i < regression.NumberOfInputs; i++) wavoc[i] = (float)regR[i, 0];
                                plsfac.B = wavoc;
                                plsfac.B0 = (float)(mlPLS.Dependents.Means[0] - predictions + lab_mean);
                                // With more than one CV group, each group's coefficient vector for
                                // this factor is stored, and Sdb summarises their spread around
                                // the average vector.
                                if (groups > 1)
                                {
                                    for (i = 0; i < groups; i++)
                                    {
                                        PLSFactorBs pb = new PLSFactorBs();
                                        for (j = 0; j < regression.NumberOfInputs; j++)
                                            pb.B[j] = (float)Bs[i, fa, j];
                                        plsfac.bs.Add(pb);
                                    }
                                    float[] techw = new float[regression.NumberOfInputs];
                                    for (i = 0; i < groups; i++)
                                    {
                                        for (j = 0; j < regression.NumberOfInputs; j++)
                                            techw[j] += (float)Bs[i, fa, j];
                                    }
                                    for (j = 0; j < regression.NumberOfInputs; j++) techw[j] = techw[j] / regression.NumberOfInputs;
                                    float SDb = 0;
                                    for (i = 0; i < groups; i++)
                                    {
                                        for (j = 0; j < regression.NumberOfInputs; j++)
                                        {
                                            SDb += ((float)Bs[i, fa, j] - techw[j]) * ((float)Bs[i, fa, j] - techw[j]);
                                        }
                                    }
                                    SDb = (float)Math.Sqrt(SDb / (regression.NumberOfInputs * groups));
                                    plsfac.Sdb = (float)Math.Round(SDb, 3);
                                }
                                #region  validation set residual

                                // nH sums the squared scores over the first fa+1 factors, each
                                // divided by that factor's variance, which gives T2. Hvalue is
                                // T2/(fa+1), and the leverage L is T2/(n−1) + 1/n.
                                double HT2 = 0, L = 0;//average leverage
                                for (i = 0; i < inputs_orig.GetLength(0); i++)
                                {
                                    double nH = 0;
                                    for (j = 0; j < fa + 1; j++)
                                    {
                                        nH += (scores[i][j] * scores[i][j]) / sssum[j];
                                    }
                                    PCASample sample = new PCASample();
                                    sample.Name = newPLSModel.samples.ElementAt(i).Name;
                                    sample.Id = newPLSModel.samples.ElementAt(i).Id;
                                    sample.DateTime = newPLSModel.samples.ElementAt(i).DateTime;
                                    sample.Labs = newPLSModel.samples.ElementAt(i).Labs;
                                    sample.Constituents = newPLSModel.samples.ElementAt(i).Constituents;
                                    sample.Position = newPLSModel.samples.ElementAt(i).Position;
                                    sample.origPosition = newPLSModel.samples.ElementAt(i).origPosition;
                                    if (CVtype != 0) sample.CV_Pre = CV_predictions[i, fa];
                                    sample.Pre = predicted_outputs[i][0] + lab_mean;
                                    sample.Lab = outputs_orig[i][0] + lab_mean;
                                    sample.Hvalue = nH / (fa + 1); //Hvalue
                                    sample.T2 = nH;
                                    sample.L = nH / (inputs_orig.GetLength(0) - 1) + (float)1 / inputs_orig.GetLength(0);
                                    L += nH / (fa + 1);

                                    // When bit 2 of DisplayOutlier is set, each sample's
                                    // nearest-neighbour distance in score space is found by
                                    // comparison with every other row. This is O(n²) per factor,
                                    // and min2 stays 100000 when there is only one row.
                                    if (defaults[0].DisplayOutlier % 4 >= 2)
                                    { //calc nH only for last factor
                                        double min2 = 100000; string nHs = "";
                                        for (int l = 0; l < inputs_orig.GetLength(0); l++)
                                        {
                                            nH = 0;
                                            for (j = 0; j < fa + 1; j++) nH += ((scores[i][j] - scores[l][j]) * (scores[i][j] - scores[l][j])) / sssum[j];
                                            nH = nH / (fa + 1);
                                            if ((l != i) && (nH < min2))
                                            {
                                                min2 = nH; nHs = "";
                                            }
                                        }

                                        sample.nHvalue = min2; //nH value mean
                                        HT2 += min2;
                                    }

                                    plsfac.samples.Add(sample);
                                }
                                // Mean_nH is the root mean of the nearest-neighbour distances; it
                                // is 0 when that option is off.
                                L = Math.Sqrt(L / inputs_orig.GetLength(0));
                                plsfac.Mean_nH = Math.Sqrt(HT2 / inputs_orig.GetLength(0));

                                // Correlates this factor's scores with each column of the deflated
                                // X residuals. The correlations are computed by Correlation1.
                                for (i = 0; i < inputs[0].Length; i++)
                                {
                                    double[] t = new double[inputs_orig.GetLength(0)];
                                    for (j = 0; j < inputs_orig.GetLength(0); j++) t[j] = inputs[j][i];
                                    plsfac.CorrelNw[i] = Correlation1(sc1, t);
                                }

                                // Correlates the scores with every constituent, using only samples
                                // whose value differs from miss. At least two such samples are
                                // needed, otherwise the entry is left unset.
                                for (int l = 0; l < spc.nc; l++)
                                {
                                    int ns = 0; for (i = 0; i < cvsamples.Count; i++) if (Math.Abs(cvsamples.ElementAt(i).Lab[l] - miss) > 0.001) ns++;
                                    double[][] av = new double[2][];
                                    av[0] = new double[ns];
                                    av[1] = new double[ns];
                                    ns = 0; //available samples for analyte
                                    for (i = 0; i < cvsamples.Count; i++)
                                    {
                                        if (Math.Abs(cvsamples.ElementAt(i).Lab[l] - miss) > 0.001)
                                        {
                                            av[0][ns] = sc1[i];
                                            av[1][ns] = cvsamples.ElementAt(i).Lab[l];
                                            ns++;
                                        }
                                    }
                                    if (ns > 1)
                                        plsfac.CorrelLab[l] = Correlation1(av[0], av[1]);
                                }
                                #endregion

                                newPLSModel.factors.Add(plsfac);

                                // Row fa+1 of cvdata holds this factor's table line. The decimals
                                // setting controls the error columns, and column 1 gets an x for
                                // the chosen factor.
                                cvdata[fa + 1, 0] = (fa + 1).ToString();
                                cvdata[fa + 1, 2] = plsfac.Sec.ToString("N" + defaults[0].DecimalsResults.ToString());
                                cvdata[fa + 1, 3] = plsfac.Rmsecv.ToString("N" + defaults[0].DecimalsResults.ToString());
                                cvdata[fa + 1, 4] = plsfac.R2.ToString("N4");
                                cvdata[fa + 1, 5] = plsfac.Mean_nH.ToString("0.##");
                                if (tserie != null && vCount > 0)
                                {
                                    cvdata[fa + 1, 6] = plsfac.Rmsep.ToString("N" + defaults[0].DecimalsResults.ToString());
                                    cvdata[fa + 1, 7] = plsfac.R2v.ToString("N4");
                                }

                                if (factors_choosen == fa)
                                {
                                    cvdata[fa + 1, 1] = "x";
                                }
                                // Rebuilds X from the first fa+1 scores and loadings. RMSEPX is
                                // the root of the residual sum of squares over n·(p − a); it is
                                // set to −1 when there are no more columns than factors.
                                double[][] reg1 = new double[inputs_orig.Length][];
                                for (i = 0; i < inputs_orig.Length; i++)
                                {
                                    reg1[i] = new double[inputs_orig[0].Length];
                                    for (j = 0; j < inputs_orig[0].Length; j++)
                                    {
                                        reg1[i][j] = 0;
                                    }
                                    for (int l = 0; l < fa + 1; l++)
                                    {
                                        for (j = 0; j < inputs_orig[0].Length; j++)
                                        {
                                            reg1[i][j] += scores[i][l] * loadings[l][j];
                                        }
                                    }
                                }
                                double predictionserror = 0; // residuals
                                for (i = 0; i < inputs_orig.Length; i++)
                                {
                                    double lsum = 0;
                                    for (j = 0; j < inputs_orig[0].Length; j++)
                                    {
                                        lsum += (inputs_orig[i][j] - reg1[i][j]) *
                                            (inputs_orig[i][j] - reg1[i][j]);
                                    }
                                    predictionserror += lsum;
                                }
                                if (inputs_orig[0].Length - (fa + 1) > 0)
                                    newPLSModel.factors.ElementAt(fa).RMSEPX = (float)Math.Sqrt(predictionserror / (inputs_orig.Length * (inputs_orig[0].Length - (fa + 1))));
                                else newPLSModel.factors.ElementAt(fa).RMSEPX = -1;

                                // The progress line shows RMSEP and R2v when a test set was used,
                                // SEC and R2c without CV, and otherwise RMSECV and R2. Each line
                                // waits for the UI handshake.
                                string linsement = "";
                                if (tserie != null && vCount > 0)
                                {
                                    linsement = linsement + spc.const_name[ii] + "\tfinal \tfinal \t"
                                        + (fa + 1) + "\t" + newPLSModel.Ns + " \t" + Math.Round((float)plsfac.Sec, project.defaults[0].DecimalsResults)
                                        .ToString("N" + project.defaults[0].DecimalsResults.ToString()) + " \t"
                                        + Math.Round((float)plsfac.Rmsep, project.defaults[0].DecimalsResults)
                                        .ToString("N" + project.defaults[0].DecimalsResults.ToString()) + 
                                        " \t" + Math.Round((float)plsfac.R2v, 3).ToString("N3");
                                }
                                else if (CVtype == 0)
                                {
                                    linsement = linsement + spc.const_name[ii] + "\tfinal \tfinal \t"
                                        + (fa + 1) + "\t" + newPLSModel.Ns + " \t" + Math.Round((float)plsfac.Sec, project.defaults[0].DecimalsResults)
                                        .ToString("N" + project.defaults[0].DecimalsResults.ToString()) + " \t \t" + Math.Round((float)plsfac.R2c, 3).ToString("N3");
                                }
                                else
                                {
                                    linsement = linsement + spc.const_name[ii] + "\tfinal \tfinal \t"
                                        + (fa + 1) + "\t" + newPLSModel.Ns + "\t" + Math.Round((float)plsfac.Sec, project.defaults[0].DecimalsResults)
                                        .ToString("N" + project.defaults[0].DecimalsResults.ToString()) + "\t" +
                                        Math.Round((float)plsfac.Rmsecv, project.defaults[0].DecimalsResults).ToString("N" + project.defaults[0].DecimalsResults.ToString()) +
                                        " \t" + Math.Round((float)plsfac.R2, 3).ToString("N3");
                                }
                                woutput = linsement;
                                wait = true;
                                ((BackgroundWorker)sender).ReportProgress(0, 0); //1 = progress, 3 = pause
                                while (wait) { System.Threading.Thread.Sleep(30); }
                            }
                        }
                        else
                        {
                            // The other modes compute each factor's statistics in modelTerms,
                            // running factors in parallel unless verbosity is 0.
                            woutput = "";
                            var cv = new ParallelOptions(); cv.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);
                            if (verbosity == 0)
                                cv.MaxDegreeOfParallelism = 1;
                            Parallel.For(0, factorsused, cv, fa => { //model CV
                                modelTerms(factorsused, allsamples, cv, inputs_orig, outputs_orig,
                                    tserie, inputs, scores, sssum, weights, loadings, outputs, spec_mean, lab_mean,
                                    fa, spc, eqa_nw, plsh, sd,
                                    defaults, max, min, factors_choosen, min, rserie, inputsr, PLSRfactor, newPLSModel);
                            });

                        }
                        //recalc per validation samples
                        double[][] cache = new double[1][];
                        if (para.mode < 10)
                            for (int l = 0; l < factorsused; l++)
                            {
                                for (int i1 = 0; i1 < 1; i1++)
                                {
                                    cache[i1] = new double[inputs_orig[0].Length];

                                    for (int j1 = 0; j1 < inputs_orig[0].Length; j1++)
                                    {
                                        cache[i1][j1] = 0;
                                    }
                                    for (int l1 = 0; l1 < inputs_orig[0].Length; l1++)
                                    {
                                        for (int k2 = 0; k2 < l + 1; k2++)
                                        {
                                            cache[i1][l1] += plsh.Scores[i1, k2] * loadings[k2][l1];
                                        }
                                    }
                                    double predictionserror = 0; // residuals
                                    for (int j1 = 0; j1 < inputs_orig[0].Length; j1++)
                                    {
                                        predictionserror += (inputs_orig[i1][j1] - cache[i1][j1]) *
                                            (inputs_orig[i1][j1] - cache[i1][j1]);
                                    }
                                }
                            }

                        // The model's sample list becomes the chosen factor's samples, which carry
                        // predictions, leverages and nH values.
                        newPLSModel.samples = newPLSModel.factors.ElementAt(factors_choosen).samples;
                        doc.WriteToDocument(docu, cvdata);

                        #endregion
                        #region 3.11 - write results
                        // A stop request here discards the finished model before it is logged or
                        // stored.
                        if (stopped) { e.Result = para; return; }
                        // Each new model adds an entry to the shared history with its name, UID,
                        // source and the current user name.
                        Message message = new Message(newPLSModel.Name, newPLSModel.UID, newPLSModel.Source, "created a new PLS model from serie " +
                            newPLSModel.Source, key[0] + "." + key[1], Environment.UserName);
                        history.Add(message);
                        Paragraph pg = docu.Sections[0].AddParagraph();
                        text = newPLSModel.Position + "\t" + newPLSModel.Name + " \t" + newPLSModel.UID;
                        pg.AddText(text);

                        newPLSModel.Validated = "";
                        newPLSModel.Alligator_version = "Created with Alligator version: " + version;
                        // SubType follows the same precedence as the report: rPLS, then BVS, then
                        // PCR or mPLS by mode, otherwise PLS.
                        if (para.rpls) newPLSModel.SubType = "rPLS";
                        else if (para.bvs) newPLSModel.SubType = "BVSPLS / iPLS";
                        else if (para.mode == 1) newPLSModel.SubType = "PCR";
                        else if (para.mode == 2) newPLSModel.SubType = "mPLS";
                        else newPLSModel.SubType = "PLS";
                        if (!para.rpls) newPLSModel.rPLS_w = null;
                        // When BVS is running, or wwwoutput already holds text, the model's SEC,
                        // RMSECV and RMSEP are appended to wwwoutput and copied into
                        // bvs_results_0.
                        if (para.bvs || wwwoutput.Length > 0)
                        {
                            wwwoutput += Math.Round(newPLSModel.Sec, 3) + "\t" + Math.Round(newPLSModel.Rmsecv, 3)
                                + "\t" + Math.Round(newPLSModel.Rmsep, 3) + "\n";
                            bvs_results_0[0] = newPLSModel.Sec;
                            bvs_results_0[1] = newPLSModel.Rmsecv;
                            bvs_results_0[2] = newPLSModel.Rmsep;
                        }
                        if (para.nw == 0) newPLSModel.Variables = wavenames;
                        newPLSModels.Add(newPLSModel);
                        #endregion
                    }
                    // After every constituent, modelled or not, the UI is sent a blank row and k1
                    // advances. This keeps progress positions aligned with the constituent list.
                    woutput = "\t\t\t\t\t\t";
                    if (!para.bvs && !para.rpls && !para.scripted)
                        ((BackgroundWorker)sender).ReportProgress(k1, k1); //next item
                    k1++;
                }
                #endregion
                #region 4 write file

                // Only interactive runs save the report. The PDF name combines the output path,
                // the file id and the finish time.
                if (!para.bvs && !para.rpls && !para.scripted)
                {
                    time = DateTime.Now;
                    doc.WriteToDocument(docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", time));
                    PDFfilename = pathname + "\\PLS_" + spc.fileid + "_" + string.Format("{0:yyyyMMdd-HHmmss}", time) + ".pdf";
                    doc.CloseDocument(docu, PDFfilename);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception whose message carries the original
                // message and stack trace. RunWorkerCompleted then receives it as the worker
                // error.
                throw new Exception(ex.Message.ToString() + "\n\n" + ex.StackTrace);
            }
            Console.WriteLine("End: " + DateTime.Now.ToLongTimeString());

            e.Result = para; //to provide access to errors in runworkercomplete
        }
    }
}
