/*
 * Builds SVM regression or neural-network calibrations on a BackgroundWorker thread, one for each
 * checked constituent of the active sample set, and writes a PDF report of the run. For each
 * constituent it keeps the samples whose reference value is present and not deleted. The inputs
 * are every rf-th spectral point, or the checked lab columns when para.nw is 0. The samples are
 * split alternately into two halves for a two-fold cross-validation, then one more model is
 * trained on all samples and, when a test set has a matching column, used to predict it. SVM walks
 * a grid of complexity and kernel width, keeps each grid point as a submodel and marks the one
 * with the lowest RMSECV or RMSEP. ANN trains one network through the same three stages. Results
 * go to newSVMModels or newANNModels, the report document and the woutput/wwwoutput text. The
 * stopped flag is polled between stages, and shared state such as spc.nw, tspc.nw and para.Sigma
 * is changed along the way.
 */
using Accord;
using Accord.Diagnostics;
using Accord.MachineLearning;
using Accord.Math;
using Accord.Math.Optimization;
using Accord.Math.Optimization.Losses;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using ClosedXML.Excel;
using Ionic.Zlib;
using MahApps.Metro.Controls;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using Microsoft.Scripting.Hosting;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using RDotNet;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Alligator;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using OxyPlot.Wpf;
using PdfSharpCore.Pdf;
using Renci.SshNet.Sftp;
using Accord.Diagnostics;
using Newtonsoft.Json;
using Vector = Accord.Math.Vector;
using Matrix = Accord.Math.Matrix;

namespace GarteTix
{
    /// <summary>
    /// Logical interaction for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// SVM / ANN calibration development
        /// </summary>
        private void workerSVMANN_DoWork(object sender, DoWorkEventArgs e)
        {
            // Everything runs inside one try block. Any exception ends the whole run, and e.Result
            // becomes a string starting with "Error" plus the message instead of the Parameter
            // object, so the PDF is not written. Models already added to newSVMModels or
            // newANNModels for earlier constituents stay in those lists, because each is added as
            // soon as its constituent finishes.
            try
            {

                int statuscheck = 2;

                if (aktivepcamodel != null || aktiveplsmodel != null)
                    statuscheck = 0;

                // All settings come from the Parameter object passed in through e.Argument. The
                // same object is handed back as e.Result on normal completion and on every early
                // return, so changes made to it here travel back with it. These include
                // para.Sigma, stepped during the grid search, and para.rserie.UID when it was
                // empty.
                Parameter para = (Parameter)e.Argument;
                string algorithm = para.algorithm;
                double numC = para.numC;
                double numT = para.numT;
                double Sigma = para.Sigma;
                double numEpsilon = para.numEpsilon;
                int power = para.power;
                int ANNalgorithm = para.annalgorithm;
                double learningrate = para.learningrate;
                int[] hidden = para.hidden;
                double alpha = para.alpha;
                int function = para.function;
                int max_iter = para.max_iter;
                double max_error_setting = para.max_error;
                double missingValue = para.missingValue;
                // count is reused for several tallies: usable samples for a constituent, the fill
                // position while arrays are built, and the number of sample pairs after the
                // two-fold split. Each use sets it again before reading it, so its value depends
                // on which stage last ran.
                int count = 0;
                int rf = para.rf;
                int eqa_nw = 0;
                // The first preoffset data points are skipped and the last postoffset points are
                // excluded when inputs are picked from a spectrum. A model already chosen in the
                // window overrides both to 0 just below.
                int preoffset = nmdl.preoffset;
                int postoffset = nmdl.postoffset;
                // Counts how many spectral points become model inputs: every rf-th index starting
                // at preoffset and stopping before spc.nw - postoffset. With spc.nw = 100,
                // preoffset = 2, postoffset = 3 and rf = 4, indices 2, 6, ..., 94 qualify, giving
                // eqa_nw = 24. The sampling test (i - preoffset) % rf == 0 is what makes input j
                // land on column j * rf + preoffset later on.
                for (int i = preoffset; i < spc.nw; i++)
                {
                    if (((i - preoffset) % rf == 0) && (i < spc.nw - postoffset))
                        eqa_nw++;
                }
                // With a PCA or PLS model active, the input count is the series' own Nw and no
                // points are trimmed at either end. The rf stride still applies when columns are
                // read, so rf must be 1 here for input j to be column j.
                if (aktivepcamodel != null || aktiveplsmodel != null)
                {
                    eqa_nw = aktiveserie.Nw;
                    preoffset = 0;
                    postoffset = 0;
                }
                // spect and tspect are indexed [sample, data point]. Input j of a sample is read
                // from column j * rf + preoffset, so in the counting example above input 0 is
                // column 2 and input 23 is column 94.
                float[,] spect = para.spect;
                float[,] tspect = para.tspect;
                double[,] CV_predictions = null;
                string output = "";
                int C, K, c, k;

                // tcount holds the number of usable test samples for the current constituent. It
                // is recounted inside the constituent loop before the test arrays are sized.
                int tcount = 0;
                int anz = 0;
                // anz counts the constituents ticked in cbItems. Entry i + 2 belongs to
                // constituent i, so the first two entries of cbItems are never read as
                // constituents.
                for (int i = 0; i < spc.nc; i++)
                {
                    if (cbItems[i + 2].IsChecked)
                    {
                        anz++;
                    }
                }

                // all holds the total number of steps for the run: one per constituent for ANN,
                // and one per grid point per constituent for SVM. With 3 ticked constituents and a
                // 4 x 5 grid it is 60.
                all = 0;
                if (algorithm == "SVM")
                    all = anz * para.Csteps * para.Gsteps;
                else
                    all = anz;

                // A new report document is started for every run. doc and docu are fields, so a
                // later run replaces them. The title line depends on the algorithm string, and any
                // value other than "SVM" or "ANN" gets the generic title.
                doc = new Documentation();
                docu = doc.CreateDocument();

                if(algorithm == "SVM")
                    doc.WriteToDocument(docu, "Calibration Development Report - SVM ");
                else if (algorithm == "ANN")
                    doc.WriteToDocument(docu, "Calibration Development Report - ANN");
                else
                    doc.WriteToDocument(docu, "Calibration Development Report");

                doc.WriteToDocument(docu, "\n\n");
                // The header names the calibration series and its sample count. Wavelength limits
                // come from the active PCA model when one is set, otherwise from the series
                // itself.
                doc.WriteToDocument(docu, "Calibration set: \t" + aktiveserie.Name);
                doc.WriteToDocument(docu, "\tNo. of samples: \t" + aktiveserie.Ns);
                if (aktivepcamodel != null)
                    doc.WriteToDocument(docu, "\tWavelengths: \t" + aktivepcamodel.Sw.ToString() + "-" + aktivepcamodel.Ew.ToString() + " " + aktivepcamodel.xUnit + ", " + aktivepcamodel.Nw + " dp");
                else
                    doc.WriteToDocument(docu, "\tWavelengths: \t" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + " " + aktiveserie.xUnit + ", " + aktiveserie.Nw + " dp");

                // Test and repeatability sets are listed only when they were supplied. A missing
                // test set also hides the test-validation table and all RMSEP columns later in the
                // report.
                if (para.tserie != null)
                    doc.WriteToDocument(docu, "Test set: \t" + para.tserie.Name + "\tn = " + para.tserie.Ns);
                if (para.rserie != null)
                    doc.WriteToDocument(docu, "Repeatability set: " + para.rserie.Name);
                doc.WriteToDocument(docu, "\n\n");


                doc.WriteToDocument(docu, "Options settings: ");
                // Maps the scatter-correction code to its label for the report. Codes 2 and 102
                // both print "SNV", and any code not listed, including 0, leaves "(none)".
                string scatter = "(none)";
                if (para.scatt == 1) scatter="SNV detrend";
                else if (para.scatt == 2 || para.scatt == 102) scatter="SNV";
                else if (para.scatt == 3) scatter="detrend";
                else if (para.scatt == 4) scatter="MSC";
                else if (para.scatt == 5) scatter="EMSC";
                else if (para.scatt == 6) scatter="Continuum removal";
                else if (para.scatt == 7) scatter="Normalize";
                else if (para.scatt == 8) scatter="Auto-scale";
                doc.WriteToDocument(docu, "\tScatter: \t" + scatter);


                // Derivative codes 1 to 3 get a name. Any other code prints an empty name, and its
                // four settings are only written when para.der is above 0.
                string der = "";
                if (para.der == 1) der = "ISI";
                else if (para.der == 2) der = "Norris";
                else if (para.der == 3) der = "Savitzky-Golay";
                doc.WriteToDocument(docu, "\tDerivative type: \t" + der);
                if (para.der > 0)
                    doc.WriteToDocument(docu, "\tsettings: \t" + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3);
                // The stride shown as "Every ith dp" is derived from the PCA model as Nw / Eqa_nw
                // with integer division when such a model is active. Otherwise it is para.rf as
                // given.
                if (aktivepcamodel != null)
                    doc.WriteToDocument(docu, "\tEvery ith dp: \t" + aktivepcamodel.Nw / aktivepcamodel.Eqa_nw);
                else
                    doc.WriteToDocument(docu, "\tEvery ith dp: \t" + para.rf);
                doc.WriteToDocument(docu, "\tOutlier passes: \t" + para.OutlierPasses);
                doc.WriteToDocument(docu, "\n\n");

                // A model's own range text is used when a PCA model is active. Otherwise the used
                // range is swll-swlu and up to two excluded intervals are printed.
                doc.WriteToDocument(docu, "Wavelength range: ");
                if (aktivepcamodel != null)
                {
                    doc.WriteToDocument(docu, "\tused: \t" + aktivepcamodel.Range1);
                }
                else
                {
                    doc.WriteToDocument(docu, "\tused: \t" + para.swll + " - " + para.swlu + " " + aktiveserie.xUnit);

                    // An excluded interval is printed only when its lower bound lies at least 0.1
                    // below its upper bound. An interval of 1400-1500 is written, while 0-0 or a
                    // reversed pair is treated as "no exclusion".
                    if (para.swell - para.swelu <= -0.1)
                        doc.WriteToDocument(docu, "\texcluded: \t" + para.swell + " - " + para.swelu + " " + aktiveserie.xUnit);

                    if (para.swe2ll - para.swe2lu <= -0.1)
                        doc.WriteToDocument(docu, "\texcluded: \t" + para.swe2ll + " - " + para.swe2lu + " " + aktiveserie.xUnit);
                }
                doc.WriteToDocument(docu, " ");

                // Reports the kernel chosen by para.kernel. Codes outside 0 to 3 print no kernel
                // block, but the complexity, tolerance and epsilon lines below still appear.
                if (algorithm == "SVM")
                {
                    if (para.kernel == 0)
                    {
                        doc.WriteToDocument(docu, "SVM\tKernel: \tGaussian / RBF");
                        doc.WriteToDocument(docu, "\tSigma: \t" + para.Sigma);
                        // Gamma is derived from the Gaussian width as 1 / (2 * Sigma^2). Sigma = 2
                        // gives 1 / 8 = 0.125, rounded to six decimals.
                        doc.WriteToDocument(docu, "\tGamma: \t" + Math.Round(1 / (2 * para.Sigma * para.Sigma), 6));
                    }
                    else if (para.kernel == 1)
                    {
                        doc.WriteToDocument(docu, "SVM\tKernel: \tPolynomial");
                        doc.WriteToDocument(docu, "\tPolynomial degree: \t" + para.Degree);
                        doc.WriteToDocument(docu, "\tPolynomial constant: \t" + para.Polynom);
                    }
                    else if (para.kernel == 2)
                    {
                        doc.WriteToDocument(docu, "SVM\tKernel: \tLaplacian");
                        doc.WriteToDocument(docu, "\tSigma: \t" + para.LSigma);
                    }
                    else if (para.kernel == 3)
                    {
                        doc.WriteToDocument(docu, "SVM\tKernel: \tSigmoid");
                        doc.WriteToDocument(docu, "\tAlpha: \t" + para.Alpha);
                        doc.WriteToDocument(docu, "\tB: \t" + para.B);
                    }
                    // Complexity is an exponent, not the value itself: the SVM cost is power^numC.
                    // With power = 2 and numC = 3 the cost is 8, and with numC = -1 it is 0.5.
                    doc.WriteToDocument(docu, "\tComplexity: \t" + Math.Pow(power, numC));
                    doc.WriteToDocument(docu, "\tTolerance: \t" + numT);
                    doc.WriteToDocument(docu, "\tEpsilon: \t" + numEpsilon);
                    // The grid-search block appears only when at least one axis has more than one
                    // step. A 1 x 1 run trains a single submodel and prints no ranges.
                    if (para.Gsteps > 1 || para.Csteps > 1)
                    {
                        doc.WriteToDocument(docu, "Grid search: \t\t" + para.Csteps + "*" + para.Gsteps);
                        // The printed ranges follow the grid stepping in the main loop. Cost runs
                        // from power^numC to power^(numC + Csteps - 1). Sigma grows by sqrt(power)
                        // per step, so with Sigma = 1, power = 4 and Gsteps = 3 it covers 1, 2 and
                        // 4, and gamma falls from 0.5 to 0.03125.
                        doc.WriteToDocument(docu, "range \tComplexity: \t" + Math.Pow(power, numC) + "-" + Math.Pow(power, numC + (para.Csteps - 1)));
                        doc.WriteToDocument(docu, "range \tSigma: \t" + Sigma + "-" + (para.Sigma * Math.Pow(power, (para.Gsteps - 1) / 2.0)));
                        doc.WriteToDocument(docu, "range \tGamma: \t" + Math.Round(1 / (2 * para.Sigma * para.Sigma), 6) + "-" + Math.Round(1 / (2 * para.Sigma * para.Sigma) / Math.Pow(power, (para.Gsteps - 1)), 6));
                        // selectby 0 chooses the final submodel by cross-validation error. Any
                        // other value asks for test-set error, but that only takes effect when a
                        // test set with usable samples exists.
                        if (para.selectby == 0)
                            doc.WriteToDocument(docu, "\tSelect by: \tRMSECV");
                        else
                            doc.WriteToDocument(docu, "\tSelect by: \tRMSEP");
                    }
                }
                else if (algorithm == "ANN")
                {
                    // The design line lists the input count followed by the hidden array. The last
                    // entry of hidden is the output layer, and only its first output is read when
                    // predicting.
                    doc.WriteToDocument(docu, "ANN\tDesign: \tInput, hidden, output nodes:\t" + eqa_nw + ", " + string.Join(", ", hidden));
                    // Activation codes outside 0 to 2 print no activation line. The network then
                    // keeps the linear function it is constructed with.
                    if (function == 0)
                        doc.WriteToDocument(docu, "\t\tActivation function:\tlinear with alpha" + alpha);
                    else if (function == 1)
                        doc.WriteToDocument(docu, "\t\tActivation function:\tsigmoid with alpha " + alpha);
                    else if (function == 2)
                        doc.WriteToDocument(docu, "\t\tActivation function:\tIdentity" + alpha);

                    if (ANNalgorithm == 0)
                        doc.WriteToDocument(docu, "\tLearning:\tBackPropagation");
                    else if (ANNalgorithm == 1)
                        doc.WriteToDocument(docu, "\tLearning:\tLevenberg Marquardt");
                    else if (ANNalgorithm == 2)
                        doc.WriteToDocument(docu, "\tLearning:\tResilient Backpropagation");

                    doc.WriteToDocument(docu, "\t\tLearning rate:\t" + (float)learningrate);
                    doc.WriteToDocument(docu, "\tStop rule: \tMax iterations:\t" + max_iter);
                    doc.WriteToDocument(docu, "\t\tMin error:\t" + max_error_setting);
                }
                doc.WriteToDocument(docu, " ");
                // Four summary paragraphs are created now, before any per-constituent output, and
                // filled row by row as constituents finish. The validation paragraph gets a header
                // only when a test set is given, otherwise it stays empty.
                var modelsParagraph = docu.Sections[0].AddParagraph();
                var sampleSetParagraph = docu.Sections[0].AddParagraph();
                var calibrationParagraph = docu.Sections[0].AddParagraph();
                var validationParagraph = docu.Sections[0].AddParagraph();
                
                modelsParagraph.AddText("\n\nModels\n" + "Pos." + "\t" + "Name" + "\t\t" + "UID" + "\n");
                sampleSetParagraph.AddText("\n\nSample set description\n" + "Pos." + "\t" + "Name" + "\t" + "n" + "\t" + "mean" + "\t" + "min" + "\t" + "max" + "\t" + "SD" + "\n");
                calibrationParagraph.AddText("\n\nCalibration development\n" + "Pos." + "\t" + "Name" +"\t"+ "SEC" + "\t" + "R2_cal" +"\t" + "SECV" + "\t" + "R2" + "\n");
                if (para.tserie != null)
                    validationParagraph.AddText("\n\nTest set validation\n" + "Pos." + "\t" + "Name" + "\t" + "n" + "\t" + "RMSEP" + "\t" + "bias" + "\t" + "SEP" + "\t" + "R2" + "\n");
                
                l_db.Clear();
                int selectedModelCount = 1;
                List<PLSModel> selectedmodels = new List<PLSModel>();

                // With a PLS model active, selectedmodels collects every PLS model with the same
                // Group, start and end wavelength and scatter setting. The active model matches
                // itself, so at least one entry is collected when it is among plsmodels.
                // selectedModelCount counts them and stays 1 without a PLS model.
                if (aktiveplsmodel != null)
                {
                    selectedModelCount = 0;
                    for (int i = 0; i < plsmodels.Count; i++)
                    {
                        if (plsmodels.ElementAt(i).Group == aktiveplsmodel.Group
                            && plsmodels.ElementAt(i).Sw == aktiveplsmodel.Sw
                            && plsmodels.ElementAt(i).Ew == aktiveplsmodel.Ew
                            && plsmodels.ElementAt(i).Scatter == aktiveplsmodel.Scatter)
                        {
                            selectedmodels.Add(plsmodels.ElementAt(i));
                            selectedModelCount++;
                        }
                    }
                }

                // wwwoutput accumulates the finished rows of the results table for one
                // constituent. woutput is rebuilt from it plus the row currently in progress, and
                // both are cleared after each constituent.
                wwwoutput = "";

                // One pass per constituent column ii, including unticked ones. Those are skipped
                // by the condition below, but ii still advances, so model positions and progress
                // values leave gaps for skipped columns.
                for (int ii = 0; ii < spc.nc; ii++)
                {
                    count = 0;
                    // These sentinels give the reference range of the usable samples and assume
                    // values inside plus or minus 1,000,000.
                    double miny = 1000000;
                    double maxy = -1000000;
                    for (int i = 0; i < spc.ns; i++)
                    {
                        // A sample is usable when its reference value differs from missingValue by
                        // more than 1e-6 and its delete flag is 0. The same test is repeated below
                        // when the samples are collected, so both passes see the same set.
                        if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0) 
                        {
                            count++;

                            if (spc.l_lab[i, ii] > maxy) 
                                maxy = spc.l_lab[i, ii];
                            if (spc.l_lab[i, ii] < miny) 
                                miny = spc.l_lab[i, ii];
                        }
                    }

                    // A constituent is calibrated only when it is ticked, has at least three
                    // usable samples and its values are not all equal. A spread of zero would
                    // divide by zero when max_error and the ANN output scaling are formed.
                    if (count > 2 && cbItems[ii + 2].IsChecked && maxy - miny > 0)
                    {
                        double[][] inputs = null;
                        string[] samplenames = new string[count];
                        List<CVSample> cvsamples = new List<CVSample>();
                        double[] outputs = new double[count];
                        string[] variables = null;
                        // When para.nw is 0 the inputs are not spectra but the lab columns ticked
                        // in cbItems1, read with the same offset of 2. spect is rebuilt with one
                        // column per ticked column in column order, and variables records their
                        // names for matching against the test set.
                        if (para.nw == 0)
                        {
                            int nw = 0;
                            for (int imc = 2; imc < cbItems1.Count; imc++)
                                if (cbItems1.ElementAt(imc).IsChecked)
                                    nw++;

                            // This writes spc.nw and spc.ew on the shared object, so they keep the
                            // ticked-column count after the run. eqa_nw follows so the loops below
                            // use one input per ticked column.
                            spc.nw = nw;
                            spc.ew = nw;
                            eqa_nw = nw;

                            spect = new float[spc.ns, nw];
                            variables = new string[nw];

                            count = 0;
                            for (int i = 0; i < spc.nc; i++)
                            {
                                if (cbItems1.ElementAt(i + 2).IsChecked)
                                {
                                    for (int j = 0; j < spc.ns; j++)
                                        spect[j, count] = spc.l_lab[j, i];

                                    variables[count] = spc.const_name[i];
                                    count++;
                                }
                            }
                        }


                        // minx and maxx start at the same sentinels as the reference range and end
                        // as the lowest and highest raw value of each input over the usable
                        // samples.
                        double[] minx = new double[eqa_nw];
                        double[] maxx = new double[eqa_nw];
                        for (int i = 0; i < eqa_nw; i++)
                        {
                            minx[i] = 1000000;
                            maxx[i] = -1000000;
                        }

                        double mean = 0;

                        count = 0;
                        // Collects the usable samples into cvsamples in series order, together
                        // with their reference values and names. The order matters, because the
                        // two-fold split later pairs neighbouring entries.
                        for (int i = 0; i < spc.ns; i++)
                        {
                            if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0) 
                            {
                                mean += spc.l_lab[i, ii];
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    // These per-input ranges later map ANN inputs onto [0, 1]. Each
                                    // value is checked against both maxx and minx.
                                    if (spect[i, j * rf + preoffset] > maxx[j])
                                        maxx[j] = spect[i, j * rf + preoffset];
                                    if (spect[i, j * rf + preoffset] < minx[j])
                                        minx[j] = spect[i, j * rf + preoffset];
                                }
                                // wnw is set to the input count while samples are collected and
                                // set back to spc.nw once the input matrix is built.
                                wnw = eqa_nw;
                                CVSample sample = new CVSample();
                                sample.Name = spc.l_samplename[i];
                                samplenames[count] = spc.l_samplename[i];
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    // Each input is read from column j * rf + preoffset. With rf =
                                    // 1 and preoffset = 0, input j is simply column j.
                                    sample.Inn[j] = (spect[i, j * rf + preoffset]);
                                }
                                sample.Out = (spc.l_lab[i, ii]);
                                outputs[count] = spc.l_lab[i, ii];
                                count++;
                                // Position is the sample's 1-based row in the full series, so
                                // deleted or missing-value rows leave gaps in the numbering.
                                sample.Position = i + 1;
                                cvsamples.Add(sample);
                            }
                        }

                        // Sample standard deviation of the reference values with n - 1 in the
                        // denominator. For 2, 4 and 6 the mean is 4, the squared deviations sum to
                        // 8, and sd = sqrt(8 / 2) = 2. It feeds the report, R2 and RPD.
                        double sd = 0;
                        for (int i = 0; i < count; i++)
                        {
                            sd += (outputs[i] - outputs.Average()) * (outputs[i] - outputs.Average());
                        }
                        sd = Math.Sqrt(sd / (count - 1));

                        // The stop error is given in reference units but training runs on targets
                        // scaled to [0, 1], so it is divided by the reference range. A setting of
                        // 0.5 with values from 10 to 20 becomes 0.05.
                        double max_error = max_error_setting / (maxy - miny);

                        // Writes the parameter heading and its sample statistics to the running
                        // text and to the sample-set summary table. Both use the decimal count
                        // from the first defaults entry.
                        doc.WriteToDocument(docu, "Parameter: \t" + spc.const_name[ii], true);
                        doc.WriteToDocument(docu, "\tno. samples\tmean\tmin\tmax\tSD" + "\n\t" + count + "\t" + outputs.Average().ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + miny.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + maxy.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + sd.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\n");
                        sampleSetParagraph.AddText("\t" + spc.const_name[ii] + "\t" + count + "\t" + outputs.Average().ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + miny.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + maxy.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + sd.ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\n");

                        mean /= count;

                        // A kernel is built from the settings once here for the complexity
                        // estimate. It is built again for every grid point after para.Sigma has
                        // been stepped.
                        Accord.Statistics.Kernels.IKernel kernel = createKernel(para);

                        // All three activation functions are created, and the one chosen by
                        // function replaces the linear function the network starts with. alpha
                        // sets the slope of the linear and sigmoid functions.
                        var LinearFunction = new Accord.Neuro.LinearFunction(alpha);
                        var Sigmoid = new Accord.Neuro.SigmoidFunction(alpha);
                        var Identity = new Accord.Neuro.IdentityFunction();

                        // Without a hidden-layer setting the network gets one hidden neuron and
                        // one output neuron.
                        if (hidden == null)
                            hidden = new int[] { 1, 1 };

                        // One network is made per constituent. ANN runs have a single grid point,
                        // so this instance is trained for fold 1, fold 2 and the full data in
                        // turn.
                        var network = new ActivationNetwork(LinearFunction, eqa_nw, hidden);

                        if (function == 0)
                            network.SetActivationFunction(LinearFunction);
                        else if (function == 1)
                            network.SetActivationFunction(Sigmoid);
                        else if (function == 2)
                            network.SetActivationFunction(Identity);

                        // The three teachers all wrap the same network, and ANNalgorithm picks
                        // which one runs each epoch. Only the backpropagation teacher takes the
                        // learning rate.
                        var teacherANN0 = new BackPropagationLearning(network);
                        teacherANN0.LearningRate = learningrate;
                        // Levenberg-Marquardt is created with regularization enabled.
                        var teacherANN1 = new LevenbergMarquardtLearning(network, true);
                        var teacherANN2 = new ResilientBackpropagationLearning(network);
                        int max_iteration = max_iter;
                        // unit is the [0, 1] range that ANN inputs and targets are mapped onto and
                        // mapped back from.
                        DoubleRange unit = new DoubleRange(0, 1);

                        // The reference range and mean are recomputed from cvsamples. That list
                        // holds exactly the samples used in the first pass, so the values come out
                        // the same.
                        miny = 1000000;
                        maxy = -1000000;

                        mean = 0;

                        // Per-input mean and sample standard deviation over the calibration
                        // samples are used to standardize SVM inputs. For an input with values 1,
                        // 2 and 3, mean = 2 and sd = 1, so 3 becomes 1.
                        double[] means = new double[eqa_nw];
                        double[] sds = new double[eqa_nw];
                        inputs = new double[cvsamples.Count][];
                        count = 0;

                        means = new double[eqa_nw];
                        sds = new double[eqa_nw];
                        for (int i = 0; i < cvsamples.Count; i++)
                        {
                            for (int j = 0; j < eqa_nw; j++)
                                means[j] += cvsamples.ElementAt(i).Inn[j];
                            count++;
                        }
                        for (int j = 0; j < eqa_nw; j++)
                            means[j] = means[j] / count;
                        for (int i = 0; i < cvsamples.Count; i++)
                        {
                            for (int j = 0; j < eqa_nw; j++)
                                sds[j] += (cvsamples.ElementAt(i).Inn[j] - means[j]) * (cvsamples.ElementAt(i).Inn[j] - means[j]);
                        }
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            // A constant input has sd 0, which is replaced by 1 so that
                            // standardization gives 0 for it instead of dividing by zero.
                            sds[j] = Math.Sqrt(sds[j] / (count - 1));
                            if (sds[j] == 0) sds[j] = 1;
                        }
                        count = 0;
                        // Raw, unstandardized inputs are copied here. They feed only the
                        // complexity estimate, because the training inputs are rebuilt for every
                        // grid point.
                        for (int index = 0; index < cvsamples.Count; index++)
                        {
                            inputs[count] = new double[eqa_nw];
                            wnw = eqa_nw;
                            for (int i = 0; i < eqa_nw; i++)
                            {
                                inputs[index][i] = cvsamples.ElementAt(index).Inn[i];
                            }
                            outputs[count] = cvsamples.ElementAt(index).Out;
                            count++;
                            if (cvsamples.ElementAt(index).Out > maxy)
                                maxy = cvsamples.ElementAt(index).Out;
                            if (cvsamples.ElementAt(index).Out < miny)
                                miny = cvsamples.ElementAt(index).Out;
                            mean += cvsamples.ElementAt(index).Out;
                        }
                        mean /= count;
                        wnw = spc.nw;

                        // With the reference range recomputed, the stop error in [0, 1] units is
                        // formed again from the same setting.
                        max_error = max_error_setting / (maxy - miny);


                        // Both model objects are created, but only the one matching the algorithm
                        // is filled and stored.
                        SVMModel NewSVMModel = new SVMModel();
                        ANNModel NewANNModel = new ANNModel();

                        if (algorithm == "SVM")
                        {
                            // Estimates a complexity value from the kernel and the raw inputs. It
                            // is printed in the report only, and the grid keeps using power^numC.
                            double cplx = Accord.Statistics.Kernels.Kernel.EstimateComplexity(kernel, inputs);
                            doc.WriteToDocument(docu, "est. Complexity: \t" + Math.Round(cplx, 4));
                            doc.WriteToDocument(docu, "");

                            // UID joins a local timestamp to the second, the constituent name and
                            // key[1]. Two runs for the same constituent within one second get the
                            // same UID.
                            NewSVMModel.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + aktiveserie.constituents.ElementAt(ii).Name + "-" + key[1];
                            NewSVMModel.Position = newSVMModels.Count + 1;
                            NewSVMModel.Name = aktiveserie.constituents.ElementAt(ii).Name;
                            // The unit is copied from the constituent only when no PCA or PLS
                            // model is active.
                            if (aktivepcamodel == null && aktiveplsmodel == null)
                                NewSVMModel.Unit = aktiveserie.constituents[ii].Unit;
                            NewSVMModel.Ns = count;
                            NewSVMModel.xUnit = aktiveserie.xUnit;
                            NewSVMModel.yUnit = aktiveserie.yUnit;
                            // Mean, Max, Min and Sd describe the reference values of the samples
                            // used. Sd is recomputed from the final training outputs at the first
                            // grid point.
                            NewSVMModel.Mean = (float)mean;
                            NewSVMModel.Max = (float)maxy;
                            NewSVMModel.Min = (float)miny;
                            NewSVMModel.Sd = (float)sd;
                            // XMean and XSd store the per-input statistics used to standardize SVM
                            // inputs, so the same scaling can be applied when the model predicts.
                            NewSVMModel.XMean = means;
                            NewSVMModel.XSd = sds;


                            // Wavelength layout comes from the active PLS model first, then the
                            // PCA model, and otherwise from the current spectra with the para
                            // ranges.
                            if (aktiveplsmodel != null)
                            {
                                NewSVMModel.Sw = aktiveplsmodel.Sw;
                                NewSVMModel.Ew = aktiveplsmodel.Ew;
                                NewSVMModel.Nw = aktiveplsmodel.Nw;
                                NewSVMModel.Dc = aktiveplsmodel.Dc;
                                // Rf is recovered from the model by integer division: Nw = 700
                                // with Eqa_nw = 350 gives 2, and so does Nw = 701.
                                NewSVMModel.Rf = aktiveplsmodel.Nw / aktiveplsmodel.Eqa_nw;
                                NewSVMModel.Range = aktiveplsmodel.Range;
                            }
                            else if (aktivepcamodel != null)
                            {
                                NewSVMModel.Sw = aktivepcamodel.Sw;
                                NewSVMModel.Ew = aktivepcamodel.Ew;
                                NewSVMModel.Nw = aktivepcamodel.Nw;
                                NewSVMModel.Dc = aktivepcamodel.Dc;
                                NewSVMModel.Rf = aktivepcamodel.Nw / aktivepcamodel.Eqa_nw;
                                NewSVMModel.Range = aktivepcamodel.Range;
                            }
                            else
                            {
                                NewSVMModel.Sw = spc.sw;
                                NewSVMModel.Ew = spc.ew;
                                NewSVMModel.Nw = spc.nw;
                                NewSVMModel.Dc = spc.nw1;
                                NewSVMModel.Rf = rf;
                                // The six range values are the used lower bound, the first
                                // excluded interval, the second excluded interval and the used
                                // upper bound, in the order the report prints them.
                                NewSVMModel.Range = new float[6] { (float)para.swll, (float)para.swell, (float)para.swelu, (float)para.swe2ll, (float)para.swe2lu, (float)para.swlu };
                            }
                            // ScatterDesc repeats the report mapping, with " - " for code 0 and a
                            // trailing space after each label.
                            NewSVMModel.Scatter = para.scatt;
                            if (para.scatt == 0) NewSVMModel.ScatterDesc = " - ";
                            else if (para.scatt == 1) NewSVMModel.ScatterDesc = "SNV detrend ";
                            else if (para.scatt == 2 || para.scatt == 102) NewSVMModel.ScatterDesc = "SNV ";
                            else if (para.scatt == 3) NewSVMModel.ScatterDesc = "detrend ";
                            else if (para.scatt == 4) NewSVMModel.ScatterDesc = "MSC ";
                            else if (para.scatt == 5) NewSVMModel.ScatterDesc = "EMSC ";
                            else if (para.scatt == 6) NewSVMModel.ScatterDesc = "Continuum removal ";
                            else if (para.scatt == 7) NewSVMModel.ScatterDesc = "Normalize ";
                            else if (para.scatt == 8) NewSVMModel.ScatterDesc = "Auto-scale ";
                            // A second scatter step is added on its own line after a newline,
                            // using the same code table as the first.
                            if (para.scatt2 != 0)
                                NewSVMModel.ScatterDesc += "\n";
                            if (para.scatt2 == 1) NewSVMModel.ScatterDesc += "SNV detrend ";
                            else if (para.scatt2 == 2 || para.scatt2 == 102) NewSVMModel.ScatterDesc += "SNV ";
                            else if (para.scatt2 == 3) NewSVMModel.ScatterDesc += "detrend ";
                            else if (para.scatt2 == 4) NewSVMModel.ScatterDesc += "MSC ";
                            else if (para.scatt2 == 5) NewSVMModel.ScatterDesc += "EMSC ";
                            else if (para.scatt2 == 6) NewSVMModel.ScatterDesc += "Continuum removal ";
                            else if (para.scatt2 == 7) NewSVMModel.ScatterDesc += "Normalize ";
                            else if (para.scatt2 == 8) NewSVMModel.ScatterDesc += "Auto-scale ";


                            bool correctionvector = false;
                            // MSC stores one correction vector (mscmean). EMSC and auto-scale
                            // store mscmean and emsc_vector as they stand when the model is built.
                            // Other codes leave ScatterCorrection unset.
                            if (para.scatt == 4)
                            {
                                NewSVMModel.ScatterCorrection = new float[1][];
                                NewSVMModel.ScatterCorrection[0] = mscmean;
                            }
                            else if (para.scatt == 5 || para.scatt == 8)
                            {
                                NewSVMModel.ScatterCorrection = new float[2][];
                                NewSVMModel.ScatterCorrection[0] = mscmean;
                                NewSVMModel.ScatterCorrection[1] = emsc_vector;
                            }
                            // When para.signal is 1, each column i of sc.V is turned into one
                            // float vector. Its first Nw rows are multiplied by sc.Factor, so sc.V
                            // needs at least Nw rows.
                            if (para.signal == 1)
                            {
                                NewSVMModel.SignalCorrection = new float[sc.V.GetLength(1)][];
                                for (int i = 0; i < sc.V.GetLength(1); i++)
                                {
                                    NewSVMModel.SignalCorrection[i] = new float[NewSVMModel.Nw];
                                    float[] vector = new float[NewSVMModel.Nw];
                                    for (int j = 0; j < NewSVMModel.Nw; j++)
                                    {
                                        vector[j] = (float)(sc.V[j, i]) * sc.Factor;
                                    }
                                    NewSVMModel.SignalCorrection[i] = vector;
                                }
                            }
                            NewSVMModel.Mscmean = null;
                            NewSVMModel.Emscmean = null;

                            // Der keeps the derivative code and its four settings in that order.
                            // The Norris label shows only the first three settings.
                            NewSVMModel.Der = new int[5] { para.der, para.der0, para.der1, para.der2, para.der3 };
                            NewSVMModel.Derivative = "";
                            if (para.der == 0) NewSVMModel.Derivative = " - ";
                            else if (para.der == 1) NewSVMModel.Derivative = "ISI: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                            else if (para.der == 2) NewSVMModel.Derivative = "Norris: " + para.der0 + "," + para.der1 + "," + para.der2;
                            else if (para.der == 3) NewSVMModel.Derivative = "SG: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;

                            // Processing settings are copied unchanged from para and spc. The
                            // database UID is recorded only when the calibration came through a
                            // PCA or PLS model.
                            NewSVMModel.Mn = spc.mn;
                            NewSVMModel.OutlierPasses = para.OutlierPasses;
                            NewSVMModel.TOutlier = para.TOutl;
                            NewSVMModel.Validated = "";
                            NewSVMModel.Source = aktiveserie.Name;
                            if (aktivepcamodel != null || aktiveplsmodel != null)
                                NewSVMModel.Database = aktiveserie.UID;

                            // With a repeatability set, its name and PLSRfactor are stored. A set
                            // without a UID is given a timestamp UID here, which changes the
                            // caller's rserie object.
                            if (para.rserie != null)
                            {
                                NewSVMModel.RepeatSet = para.rserie.Name;
                                NewSVMModel.RFactor = para.PLSRfactor;
                                if (para.rserie.UID == null || para.rserie.UID.Length == 0)
                                    para.rserie.UID = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now);
                            }

                            // The column header written here is replaced at once. The real header
                            // is put in front of the table only when the constituent is finished.
                            woutput = "Pos.\tCompl.\tGamma\tCV run\tConstit.\tRMSEC\t R2\tRMSECV\t bias\t SECV\tR2\t\r\n";
                            woutput += "\tCost\tSigma\t \t \t \t \t\t\t\r\n";

                            // Both text buffers start with a row of blank tab-separated cells, so
                            // the first result row begins on a new line under the header added at
                            // the end.
                            woutput = "\t \t \t \t \t \t \t \t \t \t \t";
                            wwwoutput += "\t \t \t \t \t \t \t \t \t \t \t";
                        }
                        else if (algorithm == "ANN")
                        {
                            // The ANN model gets the same metadata as the SVM model, except XMean
                            // and XSd. ANN inputs are not standardized but scaled with Minx and
                            // Maxx, which are stored after training.
                            NewANNModel.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + aktiveserie.constituents.ElementAt(ii).Name + "-" + key[1];
                            NewANNModel.Position = newANNModels.Count + 1;
                            NewANNModel.Name = aktiveserie.constituents.ElementAt(ii).Name;
                            if (aktivepcamodel == null && aktiveplsmodel == null)
                                NewANNModel.Unit = aktiveserie.constituents[ii].Unit;
                            NewANNModel.Ns = count;
                            NewANNModel.xUnit = aktiveserie.xUnit;
                            NewANNModel.yUnit = aktiveserie.yUnit;
                            NewANNModel.Mean = (float)mean;
                            NewANNModel.Max = (float)maxy;
                            NewANNModel.Min = (float)miny;
                            NewANNModel.Sd = (float)sd;

                            if (aktiveplsmodel != null)
                            {
                                NewANNModel.Sw = aktiveplsmodel.Sw;
                                NewANNModel.Ew = aktiveplsmodel.Ew;
                                NewANNModel.Nw = aktiveplsmodel.Nw;
                                NewANNModel.Dc = aktiveplsmodel.Dc;
                                NewANNModel.Rf = aktiveplsmodel.Nw / aktiveplsmodel.Eqa_nw;
                                NewANNModel.Range = aktiveplsmodel.Range;
                            }
                            else if (aktivepcamodel != null)
                            {
                                NewANNModel.Sw = aktivepcamodel.Sw;
                                NewANNModel.Ew = aktivepcamodel.Ew;
                                NewANNModel.Nw = aktivepcamodel.Nw;
                                NewANNModel.Dc = aktivepcamodel.Dc;
                                NewANNModel.Rf = aktivepcamodel.Nw / aktivepcamodel.Eqa_nw;
                                NewANNModel.Range = aktivepcamodel.Range;
                            }
                            else
                            {
                                NewANNModel.Sw = spc.sw;
                                NewANNModel.Ew = spc.ew;
                                NewANNModel.Nw = spc.nw;
                                NewANNModel.Dc = spc.nw1;
                                NewANNModel.Rf = rf;
                                NewANNModel.Range = new float[6] { (float)para.swll, (float)para.swell, (float)para.swelu, (float)para.swe2ll, (float)para.swe2lu, (float)para.swlu };
                            }
                            NewANNModel.Scatter = para.scatt;
                            if (para.scatt == 0) NewANNModel.ScatterDesc = " - ";
                            else if (para.scatt == 1) NewANNModel.ScatterDesc = "SNV detrend ";
                            else if (para.scatt == 2 || para.scatt == 102) NewANNModel.ScatterDesc = "SNV ";
                            else if (para.scatt == 3) NewANNModel.ScatterDesc = "detrend ";
                            else if (para.scatt == 4) NewANNModel.ScatterDesc = "MSC ";
                            else if (para.scatt == 5) NewANNModel.ScatterDesc = "EMSC ";
                            else if (para.scatt == 6) NewANNModel.ScatterDesc = "Continuum removal ";
                            else if (para.scatt == 7) NewANNModel.ScatterDesc = "Normalize ";
                            else if (para.scatt == 8) NewANNModel.ScatterDesc = "Auto-scale ";
                            if (para.scatt2 != 0)
                                NewANNModel.ScatterDesc += "\n";
                            if (para.scatt2 == 1) NewANNModel.ScatterDesc += "SNV detrend ";
                            else if (para.scatt2 == 2 || para.scatt2 == 102) NewANNModel.ScatterDesc += "SNV ";
                            else if (para.scatt2 == 3) NewANNModel.ScatterDesc += "detrend ";
                            else if (para.scatt2 == 4) NewANNModel.ScatterDesc += "MSC ";
                            else if (para.scatt2 == 5) NewANNModel.ScatterDesc += "EMSC ";
                            else if (para.scatt2 == 6) NewANNModel.ScatterDesc += "Continuum removal ";
                            else if (para.scatt2 == 7) NewANNModel.ScatterDesc += "Normalize ";
                            else if (para.scatt2 == 8) NewANNModel.ScatterDesc += "Auto-scale ";

                            bool correctionvector = false;
                            if (para.scatt == 4)
                            {
                                NewANNModel.ScatterCorrection = new float[1][];
                                NewANNModel.ScatterCorrection[0] = mscmean;
                            }
                            else if (para.scatt == 5 || para.scatt == 8)
                            {
                                NewANNModel.ScatterCorrection = new float[2][];
                                NewANNModel.ScatterCorrection[0] = mscmean;
                                NewANNModel.ScatterCorrection[1] = emsc_vector;
                            }
                            if (para.signal == 1)
                            {
                                NewANNModel.SignalCorrection = new float[sc.V.GetLength(1)][];
                                for (int i = 0; i < sc.V.GetLength(1); i++)
                                {
                                    NewANNModel.SignalCorrection[i] = new float[NewANNModel.Nw];
                                    float[] vector = new float[NewANNModel.Nw];
                                    for (int j = 0; j < NewANNModel.Nw; j++)
                                    {
                                        vector[j] = (float)(sc.V[j, i]) * sc.Factor;
                                    }
                                    NewANNModel.SignalCorrection[i] = vector;
                                }
                            }
                            NewANNModel.Mscmean = null;
                            NewANNModel.Emscmean = null;

                            NewANNModel.Der = new int[5] { para.der, para.der0, para.der1, para.der2, para.der3 };
                            NewANNModel.Derivative = "";
                            if (para.der == 0) NewANNModel.Derivative = " - ";
                            else if (para.der == 1) NewANNModel.Derivative = "ISI: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                            else if (para.der == 2) NewANNModel.Derivative = "Norris: " + para.der0 + "," + para.der1 + "," + para.der2;
                            else if (para.der == 3) NewANNModel.Derivative = "SG: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;

                            NewANNModel.Mn = spc.mn;
                            NewANNModel.Source = aktiveserie.Name;
                            if (aktivepcamodel == null && aktiveplsmodel == null)
                                NewANNModel.Range = new float[6] { (float)para.swll, (float)para.swell, (float)para.swelu, (float)para.swe2ll, (float)para.swe2lu, (float)para.swlu };
                            NewANNModel.OutlierPasses = para.OutlierPasses;
                            NewANNModel.TOutlier = para.TOutl;
                            NewANNModel.Validated = "";
                            if (aktivepcamodel != null || aktiveplsmodel != null)
                                NewANNModel.Database = aktiveserie.UID;

                            if (para.rserie != null)
                            {
                                NewANNModel.RepeatSet = para.rserie.Name;
                                NewANNModel.RFactor = para.PLSRfactor;
                                if (para.rserie.UID == null || para.rserie.UID.Length == 0)
                                    para.rserie.UID = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now);
                            }
                            woutput = "\t \t \t \t \t \t \t \t \t \t \t";
                            wwwoutput += "\t \t \t \t \t \t \t \t \t \t \t";
                        }
                        int poscount = 0;
                        List<double[]> results = new List<double[]>();

                        double[][] tinputs = null;
                        tcount = 0;
                        // testColumn finds the test-set column for this constituent by name. An
                        // exact match is always accepted, a case-insensitive one only when
                        // NotCaseSensitive is set, and the last matching column wins. -1 means no
                        // test predictions for this constituent.
                        int testColumn = -1;
                        if (para.tserie != null)
                        {
                            for (int i = 0; i < tspc.nc; i++)
                            {
                                if (tspc.const_name[i] == aktiveserie.constituents.ElementAt(ii).Name || (tspc.const_name[i].ToLower() == aktiveserie.constituents.ElementAt(ii).Name.ToLower() && NotCaseSensitive))
                                    testColumn = i;
                            }

                            // Test samples use the same usability rule as calibration samples: a
                            // value not equal to missingValue within 1e-6 and a delete flag of 0.
                            if (testColumn >= 0)
                            {
                                for (int i = 0; i < para.tserie.Ns; i++)
                                {
                                    if (Math.Abs(tspc.l_lab[i, testColumn] - missingValue) > 0.000001 && tspc.l_delete[i] == 0)
                                    {
                                        tcount++;
                                    }
                                }
                            }
                        }

                        // Test arrays are sized to the usable count. When it is 0 they are empty,
                        // and every test-set step below is skipped because each one also requires
                        // tcount > 0.
                        double[] toutputs = new double[tcount];
                        tinputs = new double[tcount][];
                        if (tcount > 0)
                        {
                            // For lab-column inputs, tspect is rebuilt with the calibration's
                            // variables in the same order, so input j of a test sample matches
                            // input j used in training.
                            if (para.nw == 0)
                            {
                                tspc.nw = tspc.nc - 1;
                                tspect = new float[tspc.ns, eqa_nw];

                                bool[] foundit = new bool[eqa_nw];
                                for (int imc = 0; imc < eqa_nw; imc++)
                                {
                                    for (int i = 0; i < tspc.nc; i++)
                                    {
                                        // Name matching here follows
                                        // defaults[0].ValidationCaseSensitive rather than
                                        // NotCaseSensitive, so the two settings can match
                                        // differently for the same names.
                                        if ((defaults[0].ValidationCaseSensitive &&  tspc.const_name[i] == variables[imc]) || (!defaults[0].ValidationCaseSensitive &&  tspc.const_name[i].ToLower() == variables[imc].ToLower()))
                                        {
                                            foundit[imc] = true;
                                            for (int j = 0; j < tspc.ns; j++)
                                            {
                                                tspect[j, imc] = tspc.l_lab[j, i];
                                            }
                                        }
                                    }
                                }
                                // Matrix.Min over the bool array is false when at least one
                                // variable was not found in the test set. In that case the run
                                // cannot continue.
                                if (!Matrix.Min(foundit))
                                {
                                    // woutput is replaced with a table of each variable's
                                    // position, whether it was found and its name, so the missing
                                    // ones can be shown.
                                    woutput = "Pos.\tfound\tvariable\n";
                                    for (int im=0; im < variables.Length; im++)
                                    {
                                        woutput += (im+1) + "\t" + foundit[im] + "\t" + variables[im] + "\n";
                                    }
                                    // wait is set before reporting, then the worker sleeps in
                                    // 2-second steps until wait becomes false. After that the
                                    // whole run ends, including the remaining constituents, and no
                                    // PDF is written.
                                    wait = true;
                                    BackgroundWorker worker = sender as BackgroundWorker;
                                    worker.ReportProgress(-10, -10); // if variable is missing, the calibration of the model is not possible
                                    while (wait)
                                    {
                                        Thread.Sleep(2000);
                                    }
                                    e.Result = para;
                                    return;
                                }
                            }

                            // Test inputs are built with the same column rule and filter as
                            // calibration inputs. Test reference values are kept in original units
                            // and never centred.
                            tcount = 0;
                            for (int i = 0; i < tspc.ns; i++)
                            {
                                if (Math.Abs(tspc.l_lab[i, testColumn] - missingValue) > 0.000001 && tspc.l_delete[i] == 0)
                                {
                                    tinputs[tcount] = new double[eqa_nw];
                                    // For SVM, test inputs are standardized with the calibration
                                    // means and sds, never their own, so they land in the same
                                    // space as the training inputs.
                                    if (algorithm == "SVM")
                                    {
                                        for (int j = 0; j < eqa_nw; j++)
                                        {
                                            tinputs[tcount][j] = (tspect[i, j * rf + preoffset] - means[j]) / sds[j];
                                        }
                                        toutputs[tcount] = (tspc.l_lab[i, testColumn]);
                                    }
                                    else
                                    {
                                        // ANN test inputs stay raw here and are mapped to [0, 1]
                                        // with minx and maxx only at prediction time.
                                        for (int j = 0; j < eqa_nw; j++)
                                        {
                                            tinputs[tcount][j] = (tspect[i, j * rf + preoffset]);
                                        }

                                        toutputs[tcount] = (tspc.l_lab[i, testColumn]);
                                    }
                                    tcount++;
                                }
                            }
                        }
                        // numC starts one below the setting because it is incremented at the top
                        // of each complexity step. Step c therefore uses exponent para.numC + c.
                        numC = para.numC - 1;
                        // ANN uses a single grid point, while SVM crosses Csteps complexity values
                        // with Gsteps kernel widths.
                        C = 1;
                        if (algorithm == "SVM")
                            C = para.Csteps;

                        K = 1;
                        if (algorithm == "SVM")
                            K = para.Gsteps;

                        // CV_predictions has one row per calibration sample and one column per
                        // grid point of this constituent. Each cell holds that sample's prediction
                        // from the fold in which it was held out.
                        CV_predictions = new double[cvsamples.Count, C * K];

                        // Outer loop over complexity steps. The cost is power^numC, so with power
                        // = 2 and para.numC = -1, three steps give 0.5, 1 and 2.
                        for (c = 0; c < C; c++)
                        {
                            numC++;
                            output += numC + " \t";
                            numT = para.numT - 1;
                            numT = para.numT;
                            // para.Sigma is rewound to one step below the base width for each
                            // complexity step, so the first k step lands on Sigma exactly. The
                            // grid is the same for every complexity.
                            para.Sigma = Sigma / Math.Sqrt(power);

                            for (k = 0; k < K; k++)
                            {
                                // Each width step multiplies Sigma by sqrt(power). With Sigma = 1
                                // and power = 4, steps give 1, 2 and 4, and gamma = 1 / (2 *
                                // Sigma^2) gives 0.5, 0.125 and 0.03125.
                                para.Sigma = para.Sigma * Math.Sqrt(power);

                                if (count > 0)
                                {
                                    Console.WriteLine(DateTime.Now.ToLongTimeString());

                                    int iterations = 0;
                                    double error = 100.2;

                                    // The training matrix is rebuilt from cvsamples at every grid
                                    // point. SVM gets standardized inputs, ANN raw inputs.
                                    inputs = new double[cvsamples.Count][];

                                    outputs = new double[cvsamples.Count];
                                    count = 0;
                                    for (int index = 0; index < cvsamples.Count; index++)
                                    {
                                        inputs[count] = new double[eqa_nw];
                                        for (int i = 0; i < eqa_nw; i++)
                                        {
                                            if (algorithm == "SVM")
                                                inputs[count][i] = (cvsamples.ElementAt(index).Inn[i] - means[i]) / sds[i];
                                            else
                                                inputs[count][i] = (cvsamples.ElementAt(index).Inn[i]);
                                        }
                                        // SVM targets are centred on the reference mean, and
                                        // predictions are shifted back by the same mean wherever
                                        // they are reported in original units. Errors and R2 come
                                        // out the same either way. ANN targets stay in original
                                        // units.
                                        if (algorithm == "SVM")
                                            outputs[count] = (cvsamples.ElementAt(index).Out - mean) ;
                                        else
                                            outputs[count] = (cvsamples.ElementAt(index).Out);
                                        count++;
                                    }

                                    double[][] support_inputs = null;
                                    // Each half holds count / 2 samples. With an odd count the
                                    // last sample goes into neither half, but it is still used for
                                    // the full-data model.
                                    double[] support_outputs = new double[count / 2];
                                    double[][] learning_inputs = null;
                                    double[] learning_outputs = new double[count / 2];

                                    support_inputs = new double[count / 2][];
                                    learning_inputs = new double[count / 2][];

                                    // even is count rounded down to an even number. With 7 samples
                                    // it is 6, giving three pairs: samples 0, 2 and 4 go to the
                                    // support half and 1, 3 and 5 to the learning half.
                                    int even = (count / 2) * 2;
                                    count = 0;
                                    // The loop advances n by two per pass, once in the header and
                                    // once at the end of the body, so sample n goes to the support
                                    // half and sample n + 1 to the learning half.
                                    for (int n = 0; n < even / 2 * 2; n++)
                                    {
                                        support_inputs[count] = new double[eqa_nw];
                                        learning_inputs[count] = new double[eqa_nw];
                                        for (int i = 0; i < eqa_nw; i++)
                                        {
                                            support_inputs[count][i] = inputs[n][i];
                                            learning_inputs[count][i] = inputs[n + 1][i];
                                        }
                                        support_outputs[count] = outputs[n];
                                        learning_outputs[count] = outputs[n + 1];
                                        count++;
                                        n++;
                                    }

                                    // modelposition numbers grid points across constituents,
                                    // starting at 1. With C = 3, K = 4, ii = 1, c = 2 and k = 1 it
                                    // is 12 + 8 + 1 + 1 = 22, and its CV_predictions column is 22
                                    // - 12 - 1 = 9.
                                    int modelposition = ii * C * K + c * K + k + 1;

                                    double[] support_predictions = new double[count];
                                    double[] learning_predictions = new double[count];

                                    // The kernel is rebuilt from para after para.Sigma has been
                                    // stepped, so each grid point trains with its own width.
                                    kernel = createKernel(para);

                                    // SMO regression with cost power^numC, tolerance numT and
                                    // epsilon numEpsilon. The learner is created at every grid
                                    // point, but only the SVM branches train with it.
                                    var learner = new Accord.MachineLearning.VectorMachines.Learning.SequentialMinimalOptimizationRegression()
                                    {
                                        Complexity = Math.Pow(power, numC), // Complexity
                                        Tolerance = numT,
                                        Epsilon = numEpsilon,
                                        Kernel = kernel
                                    };

                                    if (algorithm == "SVM")
                                    {
                                        try
                                        {
                                            // Fold 1 trains on the support half. Its predictions
                                            // on the learning half are the cross-validation
                                            // results for those samples.
                                            svm = learner.Learn(support_inputs, support_outputs);
                                        }
                                        catch (ConvergenceException e1)
                                        {
                                            svm = learner.Model;
                                            OnWarning("Convergence could not be attained. " +
                                                "The learned machine might still be usable.");
                                        }

                                        support_predictions = svm.Score(support_inputs);
                                        learning_predictions = svm.Score(learning_inputs);

                                        // Learning-half sample ix was row 2 * ix + 1 of the
                                        // training matrix, so its held-out prediction goes back to
                                        // that row.
                                        for (int ix = 0; ix < learning_outputs.Length; ix++)
                                        {
                                            CV_predictions[2 * ix + 1, modelposition - ii * C * K - 1] = learning_predictions[ix];
                                        }
                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        // The error is reset before each ANN training so the stop
                                        // test starts fresh. The loop runs at least one epoch when
                                        // max_error is below the reset value.
                                        iterations = 0;
                                        error = 100.2;

                                        // Targets are mapped from [miny, maxy] onto [0, 1] and
                                        // made a one-column jagged matrix for the teacher. With
                                        // miny = 10 and maxy = 30, a value of 25 becomes 0.75.
                                        double[][] adapted_outputs = Matrix.ToJagged(Vector.Scale(support_outputs, new DoubleRange(miny, maxy), unit), true);
                                        double[][] adapted_inputs = new double[support_inputs.GetLength(0)][];
                                        for (int isup = 0; isup < support_outputs.Length; isup++)
                                        {
                                            adapted_inputs[isup] = new double[eqa_nw];
                                            for (int j = 0; j < support_inputs[isup].Length; j++)
                                            {
                                                // Each input is mapped from its own [minx, maxx]
                                                // onto [0, 1]. With minx = 0.2 and maxx = 0.6, a raw
                                                // value of 0.5 becomes 0.75.
                                                adapted_inputs[isup][j] = Vector.Scale(support_inputs[isup][j], new DoubleRange(minx[j], maxx[j]), unit);
                                            }
                                        }

                                        // Training stops after max_iteration epochs or once the
                                        // epoch error falls to max_error in scaled units. The
                                        // stopped flag is checked before each epoch so a stop
                                        // takes effect within one epoch.
                                        while (iterations < max_iteration && error > max_error)
                                        {
                                            if (stopped)
                                            {
                                                e.Result = para;
                                                return;
                                            }

                                            iterations++;

                                            // An ANNalgorithm value outside 0 to 2 trains nothing,
                                            // so error keeps its reset value and the loop runs
                                            // until max_iteration.
                                            if (ANNalgorithm == 0)
                                                error = teacherANN0.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 1)
                                                error = teacherANN1.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 2)
                                                error = teacherANN2.RunEpoch(adapted_inputs, adapted_outputs);
                                            // Every 100 epochs the current error is shown in
                                            // reference units as sqrt(error / count) * (maxy -
                                            // miny), and progress is reported as iterations + 1,
                                            // for example 301 after 300 epochs.
                                            if (iterations % 100 == 0)
                                            {
                                                woutput = wwwoutput + "\r\n" + "\t\t\t1/2 \t" + iterations +" \t " + (Math.Round(Math.Sqrt(error / count) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t\t\t\t\t";
                                                Console.WriteLine(iterations + " - " + (Math.Round(Math.Sqrt(error / count) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults));
                                                BackgroundWorker worker = sender as BackgroundWorker;
                                                worker.ReportProgress(iterations + 1, iterations + 1);
                                            }
                                            // A NaN error would make error > max_error false and
                                            // end training early, so it is replaced to keep the
                                            // loop going until max_iteration.
                                            if (Double.IsNaN(error))
                                                error = 10.2;
                                        }

                                        // Predictions for each half use the same input scaling as
                                        // training. The network output in [0, 1] is mapped back to
                                        // [miny, maxy], so with 10 to 30 an output of 0.5 becomes
                                        // 20.
                                        double[][] support_predictions_values = new double[support_outputs.Length][];
                                        for (int i = 0; i < support_outputs.Length; i++)
                                        {
                                            double[] inputs_step = new double[eqa_nw];
                                            for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                            {
                                                inputs_step[ii1] = Vector.Scale(support_inputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                            }

                                            support_predictions_values[i] = network.Compute(inputs_step);
                                            support_predictions[i] = support_predictions_values[i][0];
                                        }
                                        support_predictions = Vector.Scale(support_predictions, unit, new DoubleRange(miny, maxy));

                                        double[][] learning_predictions_values = new double[learning_outputs.Length][];
                                        for (int i = 0; i < learning_outputs.Length; i++)
                                        {
                                            double[] inputs_step = new double[eqa_nw];
                                            for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                            {
                                                inputs_step[ii1] = Vector.Scale(learning_inputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                            }

                                            learning_predictions_values[i] = network.Compute(inputs_step);
                                            learning_predictions[i] = learning_predictions_values[i][0];
                                        }
                                        learning_predictions = Vector.Scale(learning_predictions, unit, new DoubleRange(miny, maxy));

                                        for (int ix = 0; ix < learning_outputs.Length; ix++)
                                        {
                                            CV_predictions[2 * ix + 1, modelposition - ii * C * K - 1] = learning_predictions[ix];
                                        }
                                    }
                                    // stopped is polled between every stage. On a stop the method
                                    // returns para at once, so the current constituent's model is
                                    // not added to the model lists and no PDF is written.
                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }

                                    // Calibration R2 for fold 1 compares the support-half fit with
                                    // its own targets.
                                    double r2c = Accord.Statistics.Tools.Determination(support_predictions, support_outputs);
                                            
                                    // RMSEC of fold 1 is the root mean squared error of the
                                    // support half predicted by the model trained on it.
                                    double rmsec = 0;
                                    string residualListing = "";
                                    for (int j = 0; j < support_outputs.Length; j++)
                                    {
                                        rmsec += (support_predictions[j] - support_outputs[j]) * (support_predictions[j] - support_outputs[j]);
                                        residualListing +=  j + ": \t" + Math.Round(support_predictions[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(support_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(support_predictions[j] - support_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + "\r\n";
                                    }
                                    rmsec = Math.Sqrt(rmsec / support_outputs.Length);

                                    // The fold 1 R2 and RMSECV come from the learning half, which
                                    // that model did not see.
                                    double r2cv = Accord.Statistics.Tools.Determination(learning_predictions, learning_outputs);

                                    double rmsecv = 0;
                                    residualListing = "";
                                    for (int j = 0; j < learning_outputs.Length; j++)
                                    {
                                        rmsecv += (learning_predictions[j] - learning_outputs[j]) * (learning_predictions[j] - learning_outputs[j]);
                                        residualListing +=  j + 100 + ": \t" + Math.Round(learning_predictions[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(learning_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(learning_predictions[j] - learning_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + "\r\n";
                                    }
                                    rmsecv = Math.Sqrt(rmsecv / learning_outputs.Length);

                                    // biasc is mean prediction minus mean reference on the
                                    // held-out half. Positive means the model reads high.
                                    double biasc = learning_predictions.Average() - learning_outputs.Average();
                                    // The spread left after bias is removed: with RMSECV 0.5 and
                                    // bias 0.3 this gives 0.4. The squared mean residual never
                                    // exceeds the mean squared residual, so the root is real.
                                    double biascv = Math.Sqrt(rmsecv * rmsecv - biasc * biasc);

                                    // An SVM row adds the cost and gamma of the grid point to the
                                    // fold 1 errors. Both R2 values are clamped at 0 for display.
                                    if (algorithm == "SVM")
                                    {
                                        woutput = woutput + "\r\n" + modelposition + "\t" + (Math.Round(Math.Pow(power, numC), 4)) + "\t" + (Math.Round(1 / (2 * para.Sigma * para.Sigma), 6)) + "\t 1/2 \t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c)).ToString("N4") + "\t" + (Math.Round(rmsecv, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(biasc, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(biascv, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Max(0, r2cv)).ToString("N4") + "\t";
                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        // An ANN row leaves the cost and gamma cells empty. The
                                        // row is kept by copying woutput into wwwoutput, so
                                        // progress lines written later start after it.
                                        woutput = wwwoutput + "\r\n" + modelposition + "\t\t\t 1/2 \t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec, defaults[0].DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Max(0, r2c)).ToString("N4") + "\t" + (Math.Round(rmsecv, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(biasc, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + Math.Round(biascv, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Max(0, r2cv)).ToString("N4") + "\t";
                                        wwwoutput = woutput;
                                    }

                                    // sender must be a BackgroundWorker with progress reporting
                                    // enabled. Otherwise ReportProgress throws, and the outer
                                    // catch turns that into an error result.
                                    BackgroundWorker worker1 = sender as BackgroundWorker;
                                    worker1.ReportProgress(0, 0);

                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }
                                    double[] support_predictions1 = new double[count];

                                    // Fold 2 swaps the roles: it trains on the learning half and
                                    // predicts the support half. After this, support_predictions
                                    // holds the learning-half fit and support_predictions1 the
                                    // held-out support-half predictions.
                                    if (algorithm == "SVM")
                                    {
                                        try
                                        {
                                            svm = learner.Learn(learning_inputs, learning_outputs);
                                        }
                                        catch (ConvergenceException e1)
                                        {
                                            svm = learner.Model;
                                            OnWarning("Convergence could not be attained. " +
                                                "The learned machine might still be usable.");
                                        }

                                        support_predictions = svm.Score(learning_inputs);
                                        support_predictions1 = svm.Score(support_inputs);

                                        for (int ix = 0; ix < support_outputs.Length; ix++)
                                        {
                                            // Support-half sample ix was row 2 * ix, so fold 2
                                            // fills the even rows that fold 1 left open.
                                            CV_predictions[2 * ix, modelposition - ii * C * K - 1] = support_predictions1[ix];
                                        }
                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        // The network is not recreated between folds, so fold 2,
                                        // and later the full-data fit, continue from the weights
                                        // the previous training left.
                                        iterations = 0;
                                        error = 100.2;

                                        double[][] adapted_outputs = Matrix.ToJagged(Vector.Scale(learning_outputs, new DoubleRange(miny, maxy), unit), true);
                                        double[][] adapted_inputs = new double[learning_inputs.GetLength(0)][];
                                        for (int isup = 0; isup < learning_outputs.Length; isup++)
                                        {
                                            adapted_inputs[isup] = new double[eqa_nw];
                                            for (int j = 0; j < learning_inputs[isup].Length; j++)
                                            {
                                                adapted_inputs[isup][j] = Vector.Scale(learning_inputs[isup][j], new DoubleRange(minx[j], maxx[j]), unit);
                                            }
                                        }
                                        while (iterations < max_iteration && error > max_error)
                                        {
                                            if (stopped)
                                            {
                                                e.Result = para;
                                                return;
                                            }

                                            iterations++;

                                            if (ANNalgorithm == 0)
                                                error = teacherANN0.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 1)
                                                error = teacherANN1.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 2)
                                                error = teacherANN2.RunEpoch(adapted_inputs, adapted_outputs);
                                            if (iterations % 100 == 0)
                                            {
                                                woutput = wwwoutput + "\r\n" + "\t\t\t2/2\t" + iterations +" \t " + (Math.Round(Math.Sqrt(error / count) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t\t\t\t\t";
                                                Console.WriteLine(iterations + " - " + (Math.Round(Math.Sqrt(error / count) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults));
                                                BackgroundWorker worker = sender as BackgroundWorker;
                                                worker.ReportProgress(iterations + 1, iterations + 1);
                                            }
                                            if (Double.IsNaN(error))
                                                error = 100.2;
                                        }

                                        for (int i = 0; i < learning_outputs.Length; i++)
                                        {
                                            double[] inputs_step = new double[eqa_nw];
                                            for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                            {
                                                inputs_step[ii1] = Vector.Scale(learning_inputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                            }

                                            double[] networkOutput = network.Compute(inputs_step);
                                            support_predictions[i] = networkOutput[0];
                                        }
                                        support_predictions = Vector.Scale(support_predictions, unit, new DoubleRange(miny, maxy));

                                        for (int i = 0; i < support_outputs.Length; i++)
                                        {
                                            double[] inputs_step = new double[eqa_nw];
                                            for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                            {
                                                inputs_step[ii1] = Vector.Scale(support_inputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                            }

                                            double[] networkOutput = network.Compute(inputs_step);
                                            support_predictions1[i] = networkOutput[0];
                                        }
                                        support_predictions1 = Vector.Scale(support_predictions1, unit, new DoubleRange(miny, maxy));

                                        for (int ix = 0; ix < support_outputs.Length; ix++)
                                        {
                                            CV_predictions[2 * ix, modelposition - ii * C * K - 1] = support_predictions1[ix];
                                        }
                                    }
                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }

                                    // Fold 2 statistics mirror fold 1: calibration R2 and RMSEC on
                                    // the learning half it trained on, and R2 and RMSECV on the
                                    // support half it predicted.
                                    r2c = Accord.Statistics.Tools.Determination(support_predictions, learning_outputs);

                                    double rmsec2 = 0;
                                    residualListing = "";
                                    for (int j = 0; j < learning_outputs.Length; j++)
                                    {
                                        rmsec2 += (support_predictions[j] - learning_outputs[j]) * (support_predictions[j] - learning_outputs[j]);
                                        residualListing += j + 100 + ": \t" + Math.Round(support_predictions[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(learning_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(support_predictions[j] - learning_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + "\r\n";
                                    }
                                    rmsec2 = Math.Sqrt(rmsec2 / learning_outputs.Length);

                                    r2cv = Accord.Statistics.Tools.Determination(support_predictions1, support_outputs);

                                    double rmsecv2 = 0;
                                    residualListing = "";
                                    for (int j = 0; j < support_outputs.Length; j++)
                                    {
                                        rmsecv2 += (support_predictions1[j] - support_outputs[j]) * (support_predictions1[j] - support_outputs[j]);
                                        residualListing += j + ": \t" + Math.Round(support_predictions1[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(support_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + " \t" + Math.Round(support_predictions1[j] - support_outputs[j], defaults[0].DecimalsResults).ToString("N" + defaults[0].DecimalsResults) + "\r\n";
                                    }
                                    rmsecv2 = Math.Sqrt(rmsecv2 / support_outputs.Length);

                                    // biasc2 is the fold 2 held-out bias, with the same sign
                                    // convention as fold 1. biascv is reused for the fold 2 value.
                                    double biasc2 = support_predictions1.Average() - support_outputs.Average();
                                    biascv = Math.Sqrt(rmsecv2 * rmsecv2 - biasc2 * biasc2);

                                    // The fold 2 row shows Sigma rounded to five decimals in place
                                    // of the position and cost.
                                    if (algorithm == "SVM")
                                    {
                                        woutput = woutput + "\r\n\t\t" + Math.Round(para.Sigma, 5) + "\t 2/2 \t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c)).ToString("N4") + "\t" + (Math.Round(rmsecv2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(biasc2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(biascv, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2cv)).ToString("N4") + "\t\t";
                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        woutput = wwwoutput + "\r\n\t\t\t 2/2 \t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c)).ToString("N4") + "\t" + (Math.Round(rmsecv2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(biasc2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(biascv, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2cv)).ToString("N4") + "\t\t";
                                        wwwoutput = woutput;
                                    }

                                    BackgroundWorker worker2 = sender as BackgroundWorker;
                                    worker2.ReportProgress(0, 0);

                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }

                                    // Pooled RMSEC and RMSECV over both folds, as sqrt((a^2 + b^2)
                                    // / 2), go to output. output is cleared after each complexity
                                    // step.
                                    output += System.Math.Round(Math.Sqrt((rmsec * rmsec + rmsec2 * rmsec2) / 2.0), defaults[0].DecimalsResults) + " \t" + System.Math.Round(Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2.0), defaults[0].DecimalsResults) + " \t\t";

                                    // The final model of the grid point is trained on all
                                    // calibration samples, including an odd last sample left out
                                    // of the folds. For SVM this machine is the one stored in the
                                    // submodel.
                                    if (algorithm == "SVM")
                                    {
                                        try
                                        {
                                            svm = learner.Learn(inputs, outputs);
                                        }
                                        catch (ConvergenceException e1)
                                        {
                                            svm = learner.Model;
                                            OnWarning("Convergence could not be attained. " +
                                                "The learned machine might still be usable.");
                                        }

                                        support_predictions = svm.Score(inputs);
                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        iterations = 0;
                                        error = 100.2;

                                        double[][] adapted_outputs = Matrix.ToJagged(Vector.Scale(outputs, new DoubleRange(miny, maxy), unit), true);
                                        double[][] adapted_inputs = new double[inputs.GetLength(0)][];
                                        for (int isup = 0; isup < outputs.Length; isup++)
                                        {
                                            adapted_inputs[isup] = new double[eqa_nw];
                                            for (int j = 0; j < inputs[isup].Length; j++)
                                            {
                                                adapted_inputs[isup][j] = Vector.Scale(inputs[isup][j], new DoubleRange(minx[j], maxx[j]), unit);
                                            }
                                        }
                                        while (iterations < max_iteration && error > max_error)
                                        {
                                            if (stopped)
                                            {
                                                e.Result = para;
                                                return;
                                            }

                                            iterations++;

                                            if (ANNalgorithm == 0)
                                                error = teacherANN0.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 1)
                                                error = teacherANN1.RunEpoch(adapted_inputs, adapted_outputs);
                                            else if (ANNalgorithm == 2)
                                                error = teacherANN2.RunEpoch(adapted_inputs, adapted_outputs);
                                            if (iterations % 100 == 0)
                                            {
                                                // Full-data progress scales the error by the full
                                                // sample count, outputs.Length, instead of the pair
                                                // count used during the folds.
                                                woutput = wwwoutput + "\r\n" + "\t\t\t\t" + iterations + " \t " + (Math.Round(Math.Sqrt(error / outputs.Length) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t\t\t\t\t";
                                                Console.WriteLine(iterations + " - " + (Math.Round(Math.Sqrt(error / outputs.Length) * (maxy - miny), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults));
                                                BackgroundWorker worker = sender as BackgroundWorker;
                                                worker.ReportProgress(iterations + 1, iterations + 1);
                                            }
                                            if (Double.IsNaN(error))
                                                error = 100.2;
                                        }

                                        support_predictions = new double[outputs.Length];

                                        for (int i = 0; i < outputs.Length; i++)
                                        {
                                            double[] inputs_step = new double[eqa_nw];
                                            for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                            {
                                                inputs_step[ii1] = Vector.Scale(inputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                            }

                                            double[] networkOutput = network.Compute(inputs_step);
                                            support_predictions[i] = networkOutput[0];
                                        }

                                        support_predictions = Vector.Scale(support_predictions, unit, new DoubleRange(miny, maxy));
                                    }
                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }
                                        
                                    // rmsec1 and r2c1 measure how well the full-data model fits
                                    // its own training samples.
                                    double rmsec1 = 0;
                                    double r2c1 = Accord.Statistics.Tools.Determination(support_predictions, outputs);
                                    for (int j = 0; j < outputs.Length; j++)
                                    {
                                        rmsec1 += (support_predictions[j] - outputs[j]) * (support_predictions[j] - outputs[j]);
                                    }
                                    rmsec1 = Math.Sqrt(rmsec1 / outputs.Length);

                                    double rmsep = 0;
                                    // Test predictions use the full-data model. SVM scores are
                                    // shifted back by the calibration mean, because SVM targets
                                    // were centred while test references were not.
                                    if (para.tserie != null && tcount > 0)
                                    {
                                        double[] test_predictions = new double[tcount];
                                        if (algorithm == "SVM")
                                        {
                                            test_predictions = svm.Score(tinputs);

                                            for (int j = 0; j < tcount; j++)
                                            {
                                                test_predictions[j] += (double)(mean);
                                            }
                                        }
                                        else if (algorithm == "ANN")
                                        {
                                            for (int i = 0; i < tcount; i++)
                                            {
                                                double[] inputs_step = new double[eqa_nw];
                                                for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                                {
                                                    inputs_step[ii1] = Vector.Scale(tinputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                                }

                                                double[] networkOutput = network.Compute(inputs_step);
                                                test_predictions[i] = networkOutput[0];
                                            }

                                            test_predictions = Vector.Scale(test_predictions, unit, new DoubleRange(miny, maxy));
                                        }

                                        // Test-set R2 and RMSEP are computed in reference units
                                        // over every usable test sample.
                                        double r2v1 = Accord.Statistics.Tools.Determination(test_predictions, toutputs);
                                        for (int j = 0; j < toutputs.Length; j++)
                                        {
                                            rmsep += (test_predictions[j] - toutputs[j]) * (test_predictions[j] - toutputs[j]);
                                        }
                                        rmsep = Math.Sqrt(rmsep / toutputs.Length);
                                        // With a test set, the "all" row puts RMSEP, test bias
                                        // (prediction minus reference) and test R2 where the
                                        // cross-validation values would go, ending with "test
                                        // set".
                                        if (algorithm == "SVM")
                                        {
                                            wwwoutput = wwwoutput + "\r\n" + modelposition + "\t" + (Math.Round(Math.Pow(power, numC), 4)) + "\t" + (Math.Round(1 / (2 * para.Sigma * para.Sigma), 6)) + "\tall\t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec1, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c1)).ToString("N4") + "\t" + (Math.Round(rmsep, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(test_predictions.Average() - toutputs.Average(), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t" + (Math.Max(0, r2v1)).ToString("N4") + "\ttest set";
                                        }
                                        else if (algorithm == "ANN")
                                        {
                                            woutput = wwwoutput + "\r\n" + modelposition + "\t\t\tall\t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec1, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c1)).ToString("N4") + "\t" + (Math.Round(rmsep, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(test_predictions.Average() - toutputs.Average(), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t" + (Math.Max(0, r2v1)).ToString("N4") + "\ttest set";
                                            wwwoutput = woutput;
                                        }
                                    }
                                    else
                                    {
                                        // Without a test set, the "all" row shows pooled RMSECV as
                                        // sqrt((rmsecv^2 + rmsecv2^2) / 2) and the average of the
                                        // two fold biases. Fold values of 0.3 and 0.4 pool to
                                        // 0.354.
                                        if (algorithm == "SVM")
                                        {
                                            wwwoutput = wwwoutput + "\r\n" + modelposition + "\t" + (Math.Round(Math.Pow(power, numC), 4)) + "\t" + (Math.Round(1 / (2 * para.Sigma * para.Sigma), 6)) + "\tall\t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec1, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c1)).ToString("N4") + "\t" + (Math.Round(System.Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2.0), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round((biasc + biasc2)/2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t\t";
                                        }
                                        else if (algorithm == "ANN")
                                        {
                                            woutput = wwwoutput + "\r\n" + modelposition + "\t\t\tall\t" + spc.const_name[ii] + "\t" + (Math.Round(rmsec1, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Max(0, r2c1)).ToString("N4") + "\t" + (Math.Round(System.Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2.0), defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round((biasc + biasc2) / 2, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t\t\t";
                                            wwwoutput = woutput;
                                        }
                                    }
                                    // woutput is set to the accumulated table, so the next grid
                                    // point's rows are added after the finished rows.
                                    woutput = wwwoutput;


                                    BackgroundWorker worker5 = sender as BackgroundWorker;
                                    worker5.ReportProgress(0, 0);

                                    // Each results entry holds, in order: position, full-fit
                                    // RMSEC, RMSEC of both folds, RMSECV of both folds, bias of
                                    // both folds, full-fit R2, pooled RMSEC, pooled RMSECV and
                                    // RMSEP. RMSEP is 0 without a test set.
                                    results.Add(new double[12] { modelposition, rmsec1, rmsec, rmsec2, rmsecv, rmsecv2, biasc, biasc2, r2c1, Math.Sqrt((rmsec * rmsec + rmsec2 * rmsec2) / 2.0), Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2.0), rmsep });

                                    if (algorithm == "SVM")
                                    {
                                        // Ns records the number of samples used in the two folds.
                                        // An odd last sample is not counted.
                                        NewSVMModel.Ns = even;
                                        // A machine with no support vectors is stored as a
                                        // placeholder with -99.9 errors, zeroed samples and no
                                        // svm. Selection later skips any submodel whose svm is
                                        // null, and no progress is reported for it.
                                        if (svm.SupportVectors.Length == 0)
                                        {
                                            SVMSubmodel submodel = new SVMSubmodel();
                                            submodel.Pos = ++poscount;
                                            submodel.Sec = -99.9f;
                                            submodel.Rmsecv = -99.9f;

                                            // The (int) cast truncates numC toward zero before it
                                            // is stored as the submodel's exponent.
                                            submodel.NumC = (int)numC;
                                            submodel.Cost = (float)Math.Pow(power, numC);
                                            submodel.NumG = k;
                                            submodel.Gamma = (float)(1 / (2 * para.Sigma * para.Sigma));
                                            for (int isup = 0; isup < cvsamples.Count; isup++)
                                            {
                                                PCASample sample = new PCASample();
                                                sample.Position = isup + 1;
                                                sample.Name = cvsamples.ElementAt(isup).Name;
                                                sample.Pre = 0;
                                                sample.Lab = 0;
                                                sample.Diff = 0;
                                                sample.t = 0;
                                                submodel.samples.Add(sample);
                                            }
                                            NewSVMModel.submodels.Add(submodel);
                                        }
                                        else
                                        {
                                            SVMSubmodel submodel = new SVMSubmodel();
                                            submodel.Pos = ++poscount;
                                            submodel.Sec = (float)rmsec1;
                                            // Rmsecv pools both folds: fold values 0.3 and 0.4
                                            // give sqrt((0.09 + 0.16) / 2) = 0.354. BiasCV is the
                                            // plain average of the two fold biases.
                                            submodel.Rmsecv = (float)Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2);
                                            submodel.BiasCV = (float)(biasc + biasc2) / 2;
                                            submodel.SV = svm.SupportVectors.Length;
                                            submodel.svm = svm;
                                            // R2 here is derived from the error instead of a
                                            // correlation: 1 - (Rmsecv / sd)^2, clamped at 0.
                                            // Rmsecv = 1 with sd = 2 gives 0.75, and any Rmsecv
                                            // above sd gives 0.
                                            submodel.R2 = (float)Math.Max(0, 1 - submodel.Rmsecv / (float)sd * submodel.Rmsecv / (float)sd);
                                            submodel.R2c = (float)Math.Max(0, 1 - rmsec1 / (float)sd * rmsec1 / (float)sd);

                                            for (int isup = 0; isup < cvsamples.Count; isup++)
                                            {
                                                PCASample sample = new PCASample();
                                                sample.Position = isup + 1;
                                                sample.Name = cvsamples.ElementAt(isup).Name;
                                                // Predictions and references are shifted back by the
                                                // calibration mean into reference units. A centred
                                                // value of -2 with mean 20 becomes 18.
                                                sample.Pre = (support_predictions[isup] + mean);
                                                sample.Lab = (outputs[isup] + mean);
                                                sample.Diff = sample.Lab - sample.Pre;
                                                // t is the residual in units of Rmsecv: a difference
                                                // of 0.6 with Rmsecv 0.3 gives t = 2.
                                                sample.t = (sample.Lab - sample.Pre) / submodel.Rmsecv;
                                                // CV_Pre is the held-out prediction from this grid
                                                // point's column, plus the mean. A sample left out
                                                // of both folds keeps a stored 0, so its CV_Pre
                                                // equals the mean.
                                                sample.CV_Pre = CV_predictions[isup, modelposition - ii * C * K -1] + mean;
                                                bool support = false;
                                                // Compares the sample's standardized inputs with
                                                // every support vector of the full-data machine. The
                                                // cost grows with samples times support vectors
                                                // times inputs.
                                                for (int j = 0; j < svm.SupportVectors.Length; j++)
                                                {
                                                    bool found = true;
                                                    for (int i = 0; i < svm.SupportVectors[j].Length; i++)
                                                    {
                                                        // A sample is flagged with Hvalue 4 when every one
                                                        // of its standardized input values lies within 0.0001
                                                        // of some support vector.
                                                        if (Math.Abs(inputs[isup][i] - svm.SupportVectors[j][i]) > 0.0001)
                                                            found = false;
                                                    }
                                                    if (found)
                                                        support = true;
                                                }
                                                if (support)
                                                    sample.Hvalue = 4;
                                                submodel.samples.Add(sample);
                                            }
                                            NewSVMModel.submodels.Add(submodel);

                                            BackgroundWorker worker3 = sender as BackgroundWorker;
                                            // Progress after a stored submodel is the global grid
                                            // index, ii * Csteps * Gsteps + c * Gsteps + k + 1,
                                            // which counts in the same order as modelposition.
                                            worker3.ReportProgress(ii * para.Csteps * para.Gsteps + c * para.Gsteps + k + 1, ii * para.Csteps * para.Gsteps + c * para.Gsteps + k + 1);

                                            // Model-level statistics are set once at the first
                                            // grid point. Centring does not change spread, so Sd
                                            // from the centred outputs equals the reference
                                            // standard deviation.
                                            if (k == 0 && c == 0)
                                            {
                                                float squaredsum = 0;
                                                for (int i = 0; i < outputs.Length; i++)
                                                {
                                                    squaredsum += (float)((outputs[i] - outputs.Average()) * (outputs[i] - outputs.Average()));
                                                }
                                                NewSVMModel.Sd = (float)Math.Sqrt(squaredsum / (outputs.Length - 1));
                                                NewSVMModel.Eqa_nw = inputs[0].Length;
                                                NewSVMModel.Created = DateTime.Now;
                                            }

                                            // Bias is taken on the full-data fit as mean
                                            // prediction minus mean reference. Centring cancels
                                            // out in the difference.
                                            submodel.Bias = (float)(support_predictions.Average() - outputs.Average());
                                            // RPD is Sd divided by pooled RMSECV: Sd 2 with Rmsecv
                                            // 1 gives 2.
                                            submodel.Rpd = (float)(NewSVMModel.Sd / submodel.Rmsecv);
                                            submodel.NumC = (int)numC;
                                            submodel.Cost = (float)Math.Pow(power, numC);
                                            submodel.NumG = k;
                                            submodel.Gamma = (float)(1 / (2 * para.Sigma * para.Sigma));

                                            System.Console.WriteLine(Math.Round(Math.Pow(power, numC), 4) + "\t" + Math.Round(1 / (2 * para.Sigma * para.Sigma), 6));
                                            // Each submodel is scored on the test set with its own
                                            // full-data machine, so RMSEP can differ across grid
                                            // points and drive selection by test error.
                                            if (para.tserie != null && tcount > 0)
                                            {
                                                support_predictions = submodel.svm.Score(tinputs);
                                                for (int j = 0; j < toutputs.Length; j++)
                                                {
                                                    support_predictions[j] += (double)(mean);
                                                    System.Console.WriteLine((j + 1) + " \t " + Math.Round(toutputs[j], 3) + " \t " + Math.Round(support_predictions[j], 3));
                                                }
                                                submodel.R2v = (float)Accord.Statistics.Tools.Determination(support_predictions, toutputs);
                                                // Compute the squared loss for the testing set.
                                                var squareLoss = new SquareLoss(toutputs);
                                                double lossValue = squareLoss.Loss(support_predictions);
                                                // biasv is reference minus prediction, the opposite
                                                // order to the bias columns, but it only enters Sep
                                                // squared.
                                                double biasv = toutputs.Average() - support_predictions.Average();
                                                // SEP removes the bias from the mean squared error
                                                // and corrects for degrees of freedom. Loss 0.25,
                                                // bias 0.3 and n = 10 give sqrt((0.25 - 0.09) * 10 /
                                                // 9) = 0.42. With a single test sample, n - 1 would
                                                // be 0, so Sep is left unset.
                                                if (tcount > 1)
                                                    submodel.Sep = (float)Math.Sqrt((lossValue - biasv*biasv) * tcount / (tcount - 1));
                                                submodel.Rmsep = (float)Math.Sqrt(lossValue);
                                            }
                                        }

                                    }
                                    else if (algorithm == "ANN")
                                    {
                                        // ANN keeps one model, not submodels. Its values are set
                                        // at the single grid point, and the network reference is
                                        // stored together with the weights from the full-data
                                        // training.
                                        NewANNModel.Ns = even;
                                        NewANNModel.network = network;
                                      
                                        NewANNModel.Sec = (float)rmsec1;
                                        NewANNModel.Rmsecv = (float)Math.Sqrt((rmsecv * rmsecv + rmsecv2 * rmsecv2) / 2);
                                        NewANNModel.R2 = (float)Math.Max(0, 1 - NewANNModel.Rmsecv / (float)sd * NewANNModel.Rmsecv / (float)sd);
                                        NewANNModel.R2c = (float)Math.Max(0, 1 - rmsec1 / (float)sd * rmsec1 / (float)sd);

                                        // ANN sample values stay in reference units, because ANN
                                        // targets were never centred.
                                        for (int isup = 0; isup < cvsamples.Count; isup++)
                                        {
                                            PCASample sample = new PCASample();
                                            sample.Position = isup + 1;
                                            sample.Name = cvsamples.ElementAt(isup).Name;
                                            sample.Pre = (support_predictions[isup]);
                                            sample.Lab = (outputs[isup]);
                                            sample.Diff = sample.Lab - sample.Pre;
                                            sample.t = (sample.Lab - sample.Pre) / NewANNModel.Rmsecv;
                                            sample.CV_Pre = CV_predictions[isup, modelposition - ii * C * K -1];
                                            NewANNModel.samples.Add(sample);
                                        }

                                        if (k == 0 && c == 0)
                                        {
                                            float squaredsum = 0;
                                            for (int n = 0; n < outputs.Length; n++)
                                            {
                                                squaredsum += (float)((outputs[n] - outputs.Average()) * (outputs[n] - outputs.Average()));
                                            }
                                            NewANNModel.Sd = (float)Math.Sqrt(squaredsum / (outputs.Length - 1));
                                            NewANNModel.Eqa_nw = inputs[0].Length;
                                            NewANNModel.Created = DateTime.Now;
                                        }

                                        NewANNModel.Bias = (float)(support_predictions.Average() - outputs.Average());
                                        NewANNModel.Rpd = (float)(NewANNModel.Sd / NewANNModel.Rmsecv);
                                        // Minx and Maxx keep the input scaling used in training,
                                        // so the stored network can map new inputs onto [0, 1] the
                                        // same way.
                                        NewANNModel.Minx = minx;
                                        NewANNModel.Maxx = maxx;

                                        // Test predictions use the same scaling into and out of
                                        // [0, 1] as training, with the minx, maxx and reference
                                        // range of the calibration set, not the test set's own.
                                        if (para.tserie != null && tcount > 0)
                                        {
                                            support_predictions = new double[tinputs.Length];
                                            for (int i = 0; i < toutputs.Length; i++)
                                            {
                                                double[] inputs_step = new double[eqa_nw];
                                                for (int ii1 = 0; ii1 < eqa_nw; ii1++)
                                                {
                                                    inputs_step[ii1] = Vector.Scale(tinputs[i][ii1], new DoubleRange(minx[ii1], maxx[ii1]), unit);
                                                }

                                                double[] networkOutput = network.Compute(inputs_step);
                                                support_predictions[i] = networkOutput[0];
                                            }

                                            support_predictions = Vector.Scale(support_predictions, unit, new DoubleRange(miny, maxy));

                                            NewANNModel.R2v = (float)Accord.Statistics.Tools.Determination(support_predictions, toutputs);
                                            // Compute the squared loss for the testing set.
                                            var squareLoss = new SquareLoss(toutputs);
                                            double lossValue = squareLoss.Loss(support_predictions);
                                            double biasv = toutputs.Average() - support_predictions.Average();
                                            if (tcount > 1)
                                                NewANNModel.Sep = (float)Math.Sqrt((lossValue - biasv * biasv) * support_predictions.Length / (support_predictions.Length - 1));
                                            NewANNModel.Rmsep = (float)Math.Sqrt(lossValue);
                                        }
                                    }

                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }
                                    Console.WriteLine(DateTime.Now.ToLongTimeString());
                                }
                            }

                            // After each complexity step, progress jumps to one past that step's
                            // last grid point. With Gsteps = 4 the first step reports 5.
                            BackgroundWorker worker4 = sender as BackgroundWorker;
                            worker4.ReportProgress(ii * para.Csteps * para.Gsteps + (c + 1) * para.Gsteps + 1, ii * para.Csteps * para.Gsteps + (c + 1) * para.Gsteps + 1);

                            // A blank row separates complexity steps in the results table.
                            woutput = woutput + "\r\n" + "\t\t\t\t\t\t\t\t\t\t\t";

                            output += "\r\n";

                            output = "";
                        }
                        // Benchmarking complete

                        for (int isup = 0; isup < cvsamples.Count; isup++)
                        {
                            PCASample sample = new PCASample();
                            sample.Position = isup + 1;
                            sample.Name = cvsamples.ElementAt(isup).Name;
                            sample.Lab = (outputs[isup] + mean);
                            if (algorithm == "SVM")
                                NewSVMModel.samples.Add(sample);
                        }
                        if (algorithm == "SVM")
                        {
                            // For lab-column inputs, the variable names are saved so predictions
                            // can look the same columns up by name.
                            if (para.nw == 0)
                                NewSVMModel.Variables = variables;

                            NewSVMModel.Alligator_version = "Created with Alligator version: " + version;

                            // The model is added to the list before selection. The Selected flag
                            // set below is on the same object, so the entry in the list shows it.
                            newSVMModels.Add(NewSVMModel);
                            // Finds the submodel with the lowest error. RMSEP is used only when
                            // selection by test error was asked for and usable test samples exist,
                            // otherwise RMSECV. If no submodel has a machine, minI stays 0.
                            double minRMSE = 1000000;
                            int minI = 0;
                            for (int ii1 = 0; ii1 < NewSVMModel.submodels.Count; ii1++)
                            {
                                if (NewSVMModel.submodels.ElementAt(ii1).svm == null) continue;
                                if (para.selectby == 1 && para.tserie != null && tcount > 0)
                                {
                                    if (NewSVMModel.submodels.ElementAt(ii1).Rmsep < minRMSE)
                                    {
                                        minRMSE = NewSVMModel.submodels.ElementAt(ii1).Rmsep;
                                        minI = ii1;
                                    }
                                }
                                else
                                {
                                    if (NewSVMModel.submodels.ElementAt(ii1).Rmsecv < minRMSE)
                                    {
                                        minRMSE = NewSVMModel.submodels.ElementAt(ii1).Rmsecv;
                                        minI = ii1;
                                    }
                                }
                            }
                            // Exactly one submodel is flagged Selected, and the report details
                            // below describe that one.
                            NewSVMModel.submodels.ElementAt(minI).Selected = true;
                            doc.WriteToDocument(docu, "Optimal submodel: ");
                            doc.WriteToDocument(docu, "\tComplexity:\t" + Math.Round(Math.Pow(power, NewSVMModel.submodels.ElementAt(minI).NumC), 4));
                            // Sigma and gamma are rebuilt from the stored step index: Sigma *
                            // sqrt(power^NumG) and 1 / (2 * Sigma^2 * power^NumG). With Sigma = 1,
                            // power = 4 and NumG = 2 they come to 4 and 0.03125.
                            doc.WriteToDocument(docu, "\tSigma:\t" + Math.Round(Sigma * Math.Sqrt(Math.Pow(power, NewSVMModel.submodels.ElementAt(minI).NumG)), 4));
                            doc.WriteToDocument(docu, "\tGamma:\t" + Math.Round(1 / (2 * Sigma * Sigma * Math.Pow(power, NewSVMModel.submodels.ElementAt(minI).NumG)), 6));
                            doc.WriteToDocument(docu, "\tno. of SV:\t" + (int)NewSVMModel.submodels.ElementAt(minI).SV);
                            // Threshold is the bias term of the selected machine, rounded to four
                            // decimals.
                            doc.WriteToDocument(docu, "\tThreshold:\t" + Math.Round(NewSVMModel.submodels.ElementAt(minI).svm.Threshold, 4));
                            doc.WriteToDocument(docu, "\tRMSEC:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Sec, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults));
                            doc.WriteToDocument(docu, "\tRMSECV:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Rmsecv, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults));
                            doc.WriteToDocument(docu, "\tbias:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Bias, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults));
                            doc.WriteToDocument(docu, "\tRSQ Cal:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).R2c, 4)).ToString("N4"));
                            doc.WriteToDocument(docu, "\tRPD Cal:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Rpd, 1)).ToString("N1"));
                            if (para.tserie != null && tcount > 0)
                                doc.WriteToDocument(docu, "\tRMSEP Test set:\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Rmsep, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults));
                            doc.WriteToDocument(docu, "Submodels:", true);

                            // The header is put in front only now, once all rows exist. The
                            // seventh column is labelled RMSEP when a test set was given, even for
                            // rows that carry RMSECV.
                            if (para.tserie == null)
                                woutput = "Pos.\tCompl.\tGamma\tCV run\tConstit.\tRMSEC\t R2\tRMSECV\t bias\t SECV\tR2\t\r\n" + woutput;
                            else
                                woutput = "Pos.\tCompl.\tGamma\tCV run\tConstit.\tRMSEC\t R2\tRMSEP\t bias\t SEP\tR2\t\r\n" + woutput;
                            
                            string outs = "";
                            // Builds a tab-separated submodel table, starting a new header at the
                            // first entry. Test columns are added only when usable test samples
                            // exist.
                            for (int ii1 = 0; ii1 < NewSVMModel.submodels.Count; ii1++)
                            {
                                if (para.tserie != null && tcount > 0)
                                {
                                    if (ii1 == 0)
                                        outs = "Pos.\tCompl.\tSigma\tGamma\tRMSEC\t R2\tRMSECV\tR2\tRMSEP\tR2\t\r\n";
                                    // The selected submodel is marked with "**" after its 1-based
                                    // position.
                                    if (ii1 == minI)
                                        outs = outs + (ii1 + 1) + "**\t" + Math.Round(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumC), 4);
                                    else
                                        outs = outs + (ii1 + 1) + "\t" + Math.Round(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumC), 4);
                                    outs = outs + "\t" + Math.Round(Sigma * Math.Sqrt(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumG)), 4);
                                    outs = outs + "\t" + Math.Round(1 / (2 * Sigma * Sigma * Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumG)), 6);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).Sec, defaults[0].DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).R2c, 4).ToString("N4");
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).Rmsecv, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults[0].DecimalsResults);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).R2, 4).ToString("N4");
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).Rmsep, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults[0].DecimalsResults);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).R2v, 4).ToString("N4");

                                }
                                else
                                {
                                    if (ii1 == 0)
                                        outs = "Pos.\tCompl.\tSigma\tGamma\tRMSEC\t R2\tRMSECV\tR2\t\r\n";
                                    if (ii1 == minI)
                                        outs = outs + (ii1 + 1) + "**\t" + Math.Round(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumC), 4);
                                    else
                                        outs = outs + (ii1 + 1) + "\t" + Math.Round(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumC), 4);
                                    outs = outs + "\t" + Math.Round(Sigma * Math.Sqrt(Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumG)), 4);
                                    outs = outs + "\t" + Math.Round(1 / (2 * Sigma * Sigma * Math.Pow(power, NewSVMModel.submodels.ElementAt(ii1).NumG)), 6);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).Sec, defaults[0].DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).R2c, 4).ToString("N4");
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).Rmsecv, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults[0].DecimalsResults);
                                    outs = outs + "\t" + Math.Round(NewSVMModel.submodels.ElementAt(ii1).R2, 4).ToString("N4");
                                }

                                outs += "\n";
                            }
                            doc.WriteToDocument(docu, outs);
                            // The results table is ordered by full-fit RMSEC, largest first.
                            results = results.OrderByDescending(x => x[1]).ToList();
                            doc.WriteToDocument(docu, results, true);
                            // One summary row is added per finished constituent, using the
                            // selected submodel's figures.
                            modelsParagraph.AddText((ii + 1) + "\t" + spc.const_name[ii] + "\t" + NewSVMModel.UID + "\n");
                            // R2c is formatted with "#.0000", so 0.85 prints as ".8500" without a
                            // leading zero, while the other R2 columns use N4 and print "0.8500".
                            calibrationParagraph.AddText("\t" + spc.const_name[ii] + "\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Sec, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).R2c, 4)).ToString("#.0000") + "\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Rmsecv, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).R2, 4)).ToString("N4") + "\n");
                            if (para.tserie != null && tcount > 0)
                                validationParagraph.AddText("\t" + spc.const_name[ii] + "\t" + toutputs.Length + "\t" + (Math.Round(NewSVMModel.submodels.ElementAt(minI).Rmsep, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t\t\t\n");
                        }
                        else if (algorithm == "ANN")
                        {
                            if (para.nw == 0)
                                NewANNModel.Variables = variables;

                            NewANNModel.Alligator_version = "Created with Alligator version: " + version;

                            newANNModels.Add(NewANNModel);
                            // The ANN table gets its header, plus one blank row, in front of the
                            // rows, and the whole text goes into the report at once.
                            if (para.tserie == null)
                                woutput = "Pos.\t\t\tCV run\tConstit.\tRMSEC\t R2\tRMSECV\t bias\t SECV\tR2\t\r\n\t\t\t \t \t \t \t\t\t\r\n" + woutput;
                            else
                                woutput = "Pos.\t\t\tCV run\tConstit.\tRMSEC\t R2\tRMSEP\t bias\t SEP\tR2\t\r\n\t\t\t \t \t \t \t\t\t\r\n" + woutput;
                            doc.WriteToDocument(docu, woutput, true);
                            modelsParagraph.AddText((ii + 1) + "\t" + spc.const_name[ii] + "\t" + NewANNModel.UID + "\n");
                            calibrationParagraph.AddText("\t" + spc.const_name[ii] + "\t" + (Math.Round(NewANNModel.Sec, defaults[0].DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "\t" + (Math.Round(NewANNModel.R2c, 4)).ToString("N4") + "\t" + (Math.Round(NewANNModel.Rmsecv, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t" + (Math.Round(NewANNModel.R2, 4)).ToString("N4") + "\n");
                            if (para.tserie != null && tcount > 0)
                                validationParagraph.AddText("\t" + spc.const_name[ii] + "\t" + toutputs.Length + "\t" + (Math.Round(NewANNModel.Rmsep, defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults[0].DecimalsResults) + "\t\t\t\n");
                        }
                    }
                    // Both text buffers are cleared after every constituent, including skipped
                    // ones, so each table starts empty.
                    woutput = "";
                    wwwoutput = "";
                }
                // On a normal finish e.Result is the Parameter object, the same as after a stop,
                // and the report gets its completion time.
                e.Result = para;
                DateTime dt = DateTime.Now;
                doc.WriteToDocument(docu, "\n\nDate: " + String.Format("{0:yyyy-MM-dd HH:mm:ss}", dt));

                if(algorithm == "SVM")
                {
                    // The PDF goes into pathname and is named from the algorithm, the series name
                    // and the completion time. With any other algorithm string PDFfilename keeps
                    // its earlier value.
                    PDFfilename = pathname + "\\SVM_" + aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".pdf";
                }
                else if (algorithm == "ANN")
                {
                    PDFfilename = pathname + "\\ANN_" + aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".pdf";
                }

                // The report is written only here, so a stop, a missing test variable or an
                // exception leaves no PDF.
                doc.CloseDocument(docu, PDFfilename);
            }
            catch(Exception ex)
            {
                // Only the message is kept, prefixed with "Error" and a newline, so whatever reads
                // e.Result can tell a failure from the Parameter object returned on success.
                e.Result = "Error \n" + ex.Message.ToString();
            }
        }
    }
}
