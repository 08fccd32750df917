/*
 * Handles the background-worker callbacks that finish and monitor prediction runs in the main
 * window. worker20's completion handler reads per-series results for several model kinds (PLS,
 * local, MLR, SVM, ANN and calculated models) and turns them into rows of strings with range and
 * outlier flags. It adds a mean row for each series, binds all rows to myPredictionData and
 * switches the view to the prediction output. worker21 and worker22 poll nmdl3 while it runs and
 * report one step each time nmdl3.woutput holds a new line starting with "\n". worker21's progress
 * handler shows that line, clears woutput so the next poll waits for fresh output, and updates
 * timing estimates. The stopped field is reset by both DoWork methods and checked by both
 * completion handlers.
 */
using Accord.Math;
using Accord.Statistics.Distributions.Multivariate;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
namespace GarteTix
{
	public partial class MainWindow : MetroWindow
	{
      /// <summary>
      /// Builds the prediction table once worker20 has finished. Each series j gets spc.ns sample
      /// rows plus one mean row, all appended to rowsl. Values also go to erg, for the means of the
      /// current series, and to ll_erg, which keeps every model, sample and series. Once the table
      /// is bound, the per-series prediction lists are released.
      /// </summary>
      private void worker20_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pb.Value = 0;
            this.TaskbarItemInfo.ProgressValue = 0;

            // The error goes to OnError first and is then rethrown wrapped, so nothing below runs
            // for a failed run.
            if (e.Error != null)
            {
                OnError(e.Error.Message);
                throw new Exception("Operation failed", e.Error);
            }
		#region local variables
            // Each count sets how many columns a model kind takes in the table. Their sum fixes
            // the widths of erg, ll_erg, calcerg and each row.
            int localmodelsscount = ((LOCA)e.Result).localmodelsscount;
            int plsmodelsscount = ((LOCA)e.Result).plsmodelsscount;
            int mlrmodelsscount = ((LOCA)e.Result).mlrmodelsscount;
            int svmmodelsscount = ((LOCA)e.Result).svmmodelsscount;
            int annmodelsscount = ((LOCA)e.Result).annmodelsscount;
            int pcamodelsscount = ((LOCA)e.Result).pcamodelsscount;
            int calcmodelsscount = ((LOCA)e.Result).calcmodelsscount;
        #endregion
            // Any one of the three stop signals (result text, nmdl3.stopped or the local stopped
            // field) skips building the table and reopens the prediction view.
            if (e.Result.ToString() == "stopped" || nmdl3.stopped == true || stopped == true)
            {
                OnInformation("Calculation stopped by user");
                myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
                OnPredictionOpen();
            }
            else
            {
                // The checkbox only brings up a message; no mail is sent.
                if (EmailNotification.IsChecked == true)
                {
                    Task<MessageDialogResult> result21 = DialogManager.ShowMessageAsync(this, "Information", "Email notification not implemented yet");
                }
                string[] outersl;
                ObservableCollection<CalcModel> cmodels = null;
                // Calculated models come from the active model set. A null collection is replaced
                // by an empty one, so later reads of cmodels do not hit null.
                if (calcmodelsscount > 0)
                {
                    cmodels = aktivemodelset.calcmodels;
                    if (cmodels == null) cmodels = new ObservableCollection<CalcModel>();
                }

                // One row per sample. It is reallocated for each series inside the calc
                // preparation, so it only holds the current series.
                calcerg = new float[spc.ns][];
                #region iterate over threads
                // Index j addresses the same series in predlist, plspredlist, mlrpredlist,
                // svmpredlist, annpredlist and namelist, so all these lists must line up by
                // position.
                for (int j = 0; j < threadlist.Count; j++)
                {
                    PredictionNew npre = predlist[j]; // LOCAL
                    PredictionNew nplspre = null;
                    PredictionNew nmlrpre = null;
                    PredictionNew nsvmpre = null;
                    PredictionNew nannpre = null;

                    // A list is read only when its model kind has models, so an empty kind may
                    // leave its list unset.
                    if (plsmodelsscount > 0) nplspre = plspredlist[j]; // PLS
                    if (mlrmodelsscount > 0) nmlrpre = mlrpredlist[j]; // MLR
                    if (svmmodelsscount > 0) nsvmpre = svmpredlist[j]; // SVR-LIB
                    if (annmodelsscount > 0) nannpre = annpredlist[j]; // ANN

                    // One array per model column, each spc.ns long, holding this series' values
                    // for the mean row. PCA slots are counted in the size but not filled by the
                    // loops below.
                    float[][] erg = new float[plsmodelsscount + localmodelsscount+mlrmodelsscount+svmmodelsscount+annmodelsscount+calcmodelsscount + pcamodelsscount][];
                     for (int i2 = 0; i2 < erg.GetLength(0); i2++) erg[i2] = new float[spc.ns];

                    #region prepare array for finalerg
                    // ll_erg is built once, on the first series, as [model][sample][series]. Its
                    // last dimension is Valseries.SelectedItems.Count, so the thread count must
                    // not exceed the number of selected series.
                    if (j == 0)
                    {
                        ll_erg = new float[plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount + annmodelsscount + calcmodelsscount][][];
                        for (int x = 0; x < plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount + annmodelsscount + calcmodelsscount; x++)
                        {
                            ll_erg[x] = new float[spc.ns][];
                            for (int y = 0; y < spc.ns; y++)
                            {
                                ll_erg[x][y] = new float[Valseries.SelectedItems.Count];
                            }
                        }
                    }
                    #endregion
                    #region prepare parameter for calcmodels
                    if (calcmodelsscount > 0)
                    {
                        // Total number of model columns, with calculated models last. It is passed
                        // to calculateCalc as fsim.
                        int fsim = calcmodelsscount + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount + annmodelsscount;
                        List<string> cmeth = new List<string>();
                        List<string> cname = new List<string>();

                        // Names are added in the fixed order PLS, local, MLR, SVM, ANN, calc. This
                        // is the same order as the slots of each calcerg row, so name i belongs to
                        // slot i.
                        for (int i = 0; i < plsmodelsscount; i++)
                        {
                            cname.Add(plspredlist[j].nameeqa[i]);
                        }
                        for (int i = 0; i < localmodelsscount; i++)
                        {
                            cname.Add(npre.nameeqa[i]);
                        }
                        for (int i = 0; i < mlrmodelsscount; i++)
                        {
                            cname.Add(nmlrpre.nameeqa[i]);
                        }
                        for (int i = 0; i < svmmodelsscount; i++)
                        {
                            cname.Add(nsvmpre.nameeqa[i]);
                        }
                        for (int i = 0; i < annmodelsscount; i++)
                        {
                            cname.Add(nannpre.nameeqa[i]);
                        }
                        // Each calculated model adds its Name and passes its Description as the
                        // method text in cmeth.
                        for (int i = 0; i < calcmodelsscount; i++)
                        {
                            cname.Add(cmodels.ElementAt(i).Name);
                            cmeth.Add(cmodels.ElementAt(i).Description);
                        }
                        // Fills each sample's calcerg row with the values of all non-calculated
                        // models. The trailing calcmodelsscount slots are not written here; the
                        // row loop below reads them after calculateCalc has had the array.
                        for (int im = 0; im < spc.ns; im++)
                        {
                            calcerg[im] = new float[plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount + annmodelsscount + calcmodelsscount];

                            for (int i = 0; i < plsmodelsscount; i++)
                            {
                                // PLS and MLR values are taken at factor - 1, the chosen factor
                                // count turned into a zero-based index. A factor of 3 reads
                                // l_erg[im][i][2].
                                calcerg[im][i] = plspredlist[j].l_erg[im][i][plspredlist[j].factor[i] - 1];
                            }
                            for (int i = 0; i < localmodelsscount; i++)
                            {
                                // Local, SVM and ANN results hold a single value per model at
                                // index 0.
                                calcerg[im][i + plsmodelsscount] = npre.l_erg[im][i][0];
                            }
                            for (int i = 0; i < mlrmodelsscount; i++)
                            {
                                calcerg[im][i + plsmodelsscount + localmodelsscount] = nmlrpre.l_erg[im][i][nmlrpre.factor[i] - 1];
                            }
                            for (int i = 0; i < svmmodelsscount; i++)
                            {
                                calcerg[im][i + plsmodelsscount + localmodelsscount + mlrmodelsscount] = nsvmpre.l_erg[im][i][0];
                            }
                            for (int i = 0; i < annmodelsscount; i++)
                            {
                                calcerg[im][i + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount] = nannpre.l_erg[im][i][0];
                            }

                        }

                        // Receives the names, method texts, preserie.Ns, the column total and the
                        // filled calcerg. The calc columns of the table are then read from calcerg
                        // at the offsets after the ANN slots.
                        nmdl.calculateCalc(cname, cmeth, preserie.Ns, fsim, calcerg);
                    }


                    #endregion
                    for (int i = 0; i < spc.ns; i++)
                    {
                        #region first row specific - constituents
                        outersl = new string[4 * localmodelsscount + 3];


                        // Row width is 3 leading columns, 4 per PLS and local model, 2 per MLR,
                        // SVM and ANN model, 1 per calc model and 3 per PCA model. For 1 PLS, 1
                        // local, 1 MLR and 1 calc model that gives 4+4+2+1+3 = 14. PLS uses 3..6,
                        // local 7..10, MLR 11..12 and calc 13.
                        outersl = new string[4 * plsmodelsscount + 4 * localmodelsscount + 2 * mlrmodelsscount + svmmodelsscount * 2 +2* annmodelsscount + calcmodelsscount + 3 * pcamodelsscount + 3];
                        outersl[0] = namelist[j];
                        outersl[1] = (i + 1).ToString();
                        outersl[2] = spc.l_samplename[i];

                        // Each PLS model fills 4 columns: value, H, nH and a flag column. The
                        // value is also stored in erg and ll_erg at the same model index.
                        for (int io = 0; io < plsmodelsscount; io++)
                        {
                            erg[io][i] = plspredlist[j].l_erg[i][io][plspredlist[j].factor[io] - 1];
                            ll_erg[io][i][j] = plspredlist[j].l_erg[i][io][plspredlist[j].factor[io] - 1];
                            outersl[io * 4 + 3] = Math.Round(plspredlist[j].l_erg[i][io][plspredlist[j].factor[io] - 1], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                            outersl[io * 4 + 4] = Math.Round(plspredlist[j].l_H[i][io][plspredlist[j].factor[io] - 1], Convert.ToInt32(defaults.ElementAt(0).DecimalsOutlier)).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString());
                            outersl[io * 4 + 5] = Math.Round(plspredlist[j].l_nH[i][io][plspredlist[j].factor[io] - 1], Convert.ToInt32(defaults.ElementAt(0).DecimalsOutlier)).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString());
                            // The flag column starts as a space, and letters are appended. E means
                            // outside YMin..YMax, G means H above GHlimit, N means nH above
                            // NHlimit. A value below range with high H becomes " EG".
                            outersl[io * 4 + 6] = " ";
                            if (plspredlist[j].l_erg[i][io][plspredlist[j].factor[io] - 1] > plspredlist[j].YMax[io]) outersl[io * 4 + 6] += "E";
                            else if (plspredlist[j].l_erg[i][io][plspredlist[j].factor[io] - 1] < plspredlist[j].YMin[io]) outersl[io * 4 + 6] += "E";
                            if (plspredlist[j].l_H[i][io][plspredlist[j].factor[io] - 1] > GHlimit) outersl[io * 4 + 6] += "G";
                            if (plspredlist[j].l_nH[i][io][plspredlist[j].factor[io] - 1] > NHlimit) outersl[io * 4 + 6] += "N";
                        }
                        for (int io = 0; io < localmodelsscount; io++)
                        {
                            // A sample whose local result is missing is skipped. Its four columns
                            // stay null, and erg and ll_erg keep 0 for it.
                            if (npre.l_erg[i] != null && npre.l_erg[i][io] != null && npre.l_erg[i][io][0] != null)
                            {
                                outersl[io * 4 + 4 * plsmodelsscount + 3] = Math.Round(npre.l_erg[i][io][0], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                                erg[io + plsmodelsscount][i] = npre.l_erg[i][io][0];
                                ll_erg[io + plsmodelsscount][i][j] = npre.l_erg[i][io][0];
                                outersl[io * 4 + 4 * plsmodelsscount + 4] = Math.Round(npre.l_H[i][io][0], Convert.ToInt32(defaults.ElementAt(0).DecimalsOutlier)).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()); // LOCAL
                                outersl[io * 4 + 4 * plsmodelsscount + 5] = Math.Round(npre.l_nH[i][io][0], Convert.ToInt32(defaults.ElementAt(0).DecimalsOutlier)).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString());  // Local
                                // The local flag column is not preset, so it starts as null. In
                                // C#, null + "G" yields "G". The check below only turns an empty
                                // string into a space.
                                if (npre.l_H[i][io][0] > GHlimit) outersl[io * 4 + 4 * plsmodelsscount + 6] += "G"; // LOCAL
                                if (npre.l_nH[i][io][0] > NHlimit) outersl[io * 4 + 4 * plsmodelsscount + 6] += "N";// LOCAL
                                if (outersl[io * 4 + 4 * plsmodelsscount + 6] == "") outersl[io * 4 + 4 * plsmodelsscount + 6] = " ";
                            }
                        }
                        // Each MLR model fills 2 columns, the value at factor - 1 and a flag
                        // column. Only the E range flag applies, since no H or nH is shown.
                        for (int io = 0; io < mlrmodelsscount; io++)
                        {

                            outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4] = Math.Round(nmlrpre.l_erg[i][io][nmlrpre.factor[io] - 1], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                            outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4] = " ";
                            erg[io + plsmodelsscount + localmodelsscount][i] = nmlrpre.l_erg[i][io][nmlrpre.factor[io] - 1];
                            ll_erg[io +plsmodelsscount+ localmodelsscount][i][j] = nmlrpre.l_erg[i][io][nmlrpre.factor[io] - 1];
                            if (nmlrpre.l_erg[i][io][nmlrpre.factor[io] - 1] > nmlrpre.YMax[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4] += "E"; else if (nmlrpre.l_erg[i][io][nmlrpre.factor[io] - 1] < nmlrpre.YMin[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4] += "E";
                        }
                        // SVM columns follow the MLR ones, with the same value and E-flag layout,
                        // using the single stored value.
                        for (int io = 0; io < svmmodelsscount; io++)
                        {
                            outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4+mlrmodelsscount*2] = Math.Round(nsvmpre.l_erg[i][io][0], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                            outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4+ mlrmodelsscount * 2] = " ";
                            erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount][i] = nsvmpre.l_erg[i][io][0];
                            ll_erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount][i][j] = nsvmpre.l_erg[i][io][0];
                            if (nsvmpre.l_erg[i][io][0] > nsvmpre.YMax[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2] += "E"; else if (nsvmpre.l_erg[i][io][0] < nsvmpre.YMin[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2] += "E";
                        }
                        // ANN columns come after the SVM ones, with the same 2-column layout.
                        for (int io = 0; io < annmodelsscount; io++)
                        {
                            outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2+svmmodelsscount*2] = Math.Round(nannpre.l_erg[i][io][0], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                            outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2] = " ";
                            erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount +svmmodelsscount][i] = nannpre.l_erg[i][io][0];
                            ll_erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount][i][j] = nannpre.l_erg[i][io][0];
                            if (nannpre.l_erg[i][io][0] > nannpre.YMax[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2] += "E"; else if (nannpre.l_erg[i][io][0] < nannpre.YMin[io]) outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2] += "E";
                        }
                        // Calculated models get one value column with no flag. The value is read
                        // from the calc slots of calcerg filled during the preparation above.
                        for (int io = 0; io < calcmodelsscount; io++)
                        {
                            outersl[io+3 +plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2 +annmodelsscount*2] = Math.Round(calcerg[i][io+plsmodelsscount+ localmodelsscount+mlrmodelsscount+ svmmodelsscount+annmodelsscount], Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                            erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount+annmodelsscount][i] = calcerg[i][io + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount+annmodelsscount];
                            ll_erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount+annmodelsscount][i][j] = calcerg[i][io + plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount+annmodelsscount];

                        }
                        // rowsl accumulates across all series, so the grid shows the sample rows
                        // of each series followed by its mean row.
                        rowsl.Add(outersl);
                        #endregion Row specific
                    }
                    #region mean values
                    outersl = new string[4 * localmodelsscount + 3];

                    // The mean row uses the same width and column offsets as the sample rows.
                    // Columns 1 and 2 hold "" and "mean".
                    outersl = new string[4 * plsmodelsscount + 4 * localmodelsscount + 2 * mlrmodelsscount + svmmodelsscount * 2 + annmodelsscount * 2 + calcmodelsscount + 3 * pcamodelsscount + 3];
                    outersl[0] = namelist[j];
                    outersl[1] = "";
                    outersl[2] = "mean";
                    // Each mean is the Average of the model's erg array over all spc.ns samples,
                    // rounded to DecimalsResults. The H, nH and flag columns are blank.
                    for (int io = 0; io < plsmodelsscount; io++)
                    {
                        outersl[io * 4 + 3] = Math.Round(erg[io].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                        outersl[io * 4 + 4] = "";
                        outersl[io * 4 + 5] = "";
                        outersl[io * 4 + 6] = "";
                    }

                    for (int io = 0; io < localmodelsscount; io++)
                    {
                        outersl[io * 4 + 3 + plsmodelsscount * 4] = Math.Round(erg[io + plsmodelsscount].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                        outersl[io * 4 + 4 + plsmodelsscount * 4] = "";
                        outersl[io * 4 + 5 + plsmodelsscount * 4] = "";
                        outersl[io * 4 + 6 + plsmodelsscount * 4] = "";
                    }
                    for (int io = 0; io < mlrmodelsscount; io++)
                    {
                        outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4] = Math.Round(erg[io + plsmodelsscount + localmodelsscount].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                        outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4] = "";
                    }
                    for (int io = 0; io < svmmodelsscount; io++)
                    {
                        outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2] = Math.Round(erg[io + plsmodelsscount + localmodelsscount + mlrmodelsscount].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                        outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2] = "";
                    }
                    for (int io = 0; io < annmodelsscount; io++)
                    {
                        outersl[io * 2 + 3 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2] = Math.Round(erg[io + plsmodelsscount + localmodelsscount +mlrmodelsscount +svmmodelsscount].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                        outersl[io * 2 + 4 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2] = "";
                    }
                    // Calc means use erg slots after the ANN ones, matching where the row loop
                    // stored calc values.
                    for (int io = 0; io < calcmodelsscount; io++)
                    {
                        outersl[io + 3 + plsmodelsscount * 4 + localmodelsscount * 4 + mlrmodelsscount * 2 + svmmodelsscount * 2 + annmodelsscount*2] = Math.Round(erg[io + +plsmodelsscount + localmodelsscount + mlrmodelsscount + svmmodelsscount + annmodelsscount].Average(), Convert.ToInt32(defaults.ElementAt(0).DecimalsResults)).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString());
                    }
                    #endregion
                    rowsl.Add(outersl);
                }
                #endregion iterate over threads
                // Swaps the running display for the prediction output once all rows are built.
                myTextBlock.Visibility = Visibility.Hidden;
                ClearScreen();

                myPredictionOutput.Visibility = Visibility.Visible;
                myPredictionData.AutoGenerateColumns = false;
                // Freezes the first three columns (series name, sample number and sample name)
                // while scrolling horizontally.
                myPredictionData.FrozenColumnCount = 3;
                myPrediction2D.Visibility = Visibility.Hidden;
                myPrediction3D.Visibility = Visibility.Hidden;
                myPredictionPlot.Visibility = Visibility.Visible;
                // Sizes follow the window's current size. Any exception while setting them is
                // ignored, so sizing cannot stop the results from showing.
                try
                {
                    myPredictionDataSP.MaxHeight = this.ActualHeight - 50;
                    myPredictionDataSP.MaxWidth = this.ActualWidth - 130;
                    myPredictionData.MaxWidth = this.ActualWidth - 170;
                    myPredictionData.MaxHeight = this.ActualHeight - 150;

                    myPredictionRemark.MaxHeight = 100;
                }
                catch
                {
                }
                // Binds the full table. The plot combo boxes start at their first entries.
                myPredictionData.ItemsSource = rowsl;
                CB_PrePlotX.SelectedIndex = 0;
                CB_PrePlotConstitutent.SelectedIndex = 0;
                myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
                myValOptions.IsEnabled = true;
                #region context menu
                // Attaches the PredictionCM resource and enables its fifth and sixth items, which
                // depend on results existing.
                ContextMenu cm = FindResource("PredictionCM") as ContextMenu;
                myPredictionData.ContextMenu = cm;

                (cm.Items[4] as MenuItem).IsEnabled = true;
                (cm.Items[5] as MenuItem).IsEnabled = true;

                myValFinish.IsEnabled = true;
                myValOptions.IsEnabled = true;
                myValDocument.IsEnabled = true;
                #endregion contextmenu
                // A fresh MainViewModel replaces the window's DataContext after the results are
                // bound.
                this.DataContext = new MainViewModel();
                // An ActualWidth of 0 on c0 means no layout width is known yet, so a fixed 950 is
                // used instead of c2's width.
                if (c0.ActualWidth == 0) myPredictionData.Width = 950;
                else myPredictionData.Width = c2.ActualWidth - 10;
                TC_Prediction.SelectedIndex = 0;

                // Drops the per-series lists so the next run starts from new ones.
                threadlist = null;
                predlist = null;
                plspredlist = null;
                mlrpredlist = null;
                svmpredlist = null;
            }
        }

        /// <summary>
        /// Runs until nmdl3.running goes false and reports one progress step per new output line.
        /// Each step number is passed both as the percentage and as user state.
        /// </summary>
        private void worker21_DoWork(object sender, DoWorkEventArgs e)
        {
            stopped = false;
            int pro = 0;
            while (nmdl3.running )
            {
                System.Threading.Thread.Sleep(300);
                // A line counts only when woutput is longer than 2 characters and starts with
                // "\n". The progress handler empties woutput, so the same line is not counted
                // again after it has been handled.
                if (nmdl3.woutput.Length > 2)
                {
                    if (nmdl3.woutput.StartsWith("\n"))
                    {
                        pro++;
                         (sender as BackgroundWorker).ReportProgress(pro, pro);
                    }
                }
                // Each loop pass waits about 500 ms in total, which sets how often output is
                // checked.
                Thread.Sleep(200);
            }
            // After the run ends, the argument is passed through unchanged as the result for
            // worker21_RunWorkerCompleted.
            Thread.Sleep(500);
            e.Result = e.Argument;
        }

        /// <summary>
        /// Runs on the UI thread for each reported step. It shows nmdl3's latest output line in
        /// myDGBlock, moves pb and the taskbar progress, and shows timing figures in myTextGrid2.
        /// </summary>
        private void worker21_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;
            // The step count is measured against all, so the taskbar value is the fraction done.
            // For example, 25 of 100 gives 0.25.
            pb.Maximum = all;
            pb.Value = progress;
            int rcat;
            rcat = progress;
            this.TaskbarItemInfo.ProgressValue = (double)e.ProgressPercentage / (double)all;
            myTextGrid2.Visibility = Visibility.Visible;
            string[] llist2 = nmdl3.woutput.Split('\t');
            // llist is cleared on steps 1, 21, 41 and so on, so the grid shows at most 20 lines at
            // a time.
            if ((progress - 1) % 20 == 0)
            {

                llist.Clear();

            }
            // Newlines are removed and the line is split on tabs. A line without tabs yields a
            // single field and is not added.
            string[] llist3 = nmdl3.woutput.Replace("\n", "").Split('\t');
            if (llist3.Length != 1) llist.Add(llist3);
          
             // Setting ItemsSource to null and back makes the grid refresh for the changed llist.
             myDGBlock.ItemsSource = null;
            myDGBlock.AutoGenerateColumns = false;
            myDGBlock.ItemsSource = llist;
            // While the step is below 10, startdt is reset to now and the header boxes are added
            // again on each call.
            if (progress < 10)
            {
                #region start
                startdt = System.DateTime.Now;
                TextBox tb1 = new TextBox();
                Grid.SetColumn(tb1, 0);
                Grid.SetRow(tb1, 0);
                tb1.Text = "Start:";
                tb1.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb1);
                TextBox tb2 = new TextBox();
                Grid.SetColumn(tb2, 1);
                Grid.SetRow(tb2, 0);
                tb2.Text = "Time per sample:";
                tb2.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb2);
                TextBox tb3 = new TextBox();
                Grid.SetColumn(tb3, 2);
                Grid.SetRow(tb3, 0);
                tb3.Text = "Estimated end time:";
                tb3.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb3);

                TextBox tb4 = new TextBox();
                Grid.SetColumn(tb4, 0);
                Grid.SetRow(tb4, 1);
                tb4.Text = startdt.ToShortTimeString();
                tb4.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb4);
                #endregion
            }
            // Timing figures are refreshed on the first steps and then on every tenth step.
            if (progress < 10 || progress % 10 == 0)
            {
                // Once more than 6 children exist, the two at positions 6 and 7 are removed before
                // new time boxes are added.
                if(myTextGrid2.Children.Count>6) myTextGrid2.Children.RemoveRange(6, 2);
                #region time
                TextBox tb5 = new TextBox();
                Grid.SetColumn(tb5, 1);
                Grid.SetRow(tb5, 1);
                // Time per sample is elapsed seconds divided by (step + 1). For example, 60 s at
                // step 19 gives 3.0 s.
                double timesec = ((DateTime.Now - startdt).TotalSeconds) / (progress + 1);
                tb5.Text = timesec.ToString("N1") + " s";
                tb5.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb5);

                TextBox tb6 = new TextBox();
                Grid.SetColumn(tb6, 2);
                Grid.SetRow(tb6, 1);
                // Estimated end is startdt plus the time per sample times all. For example, 3.0 s
                // with all = 100 lands 300 s after start.
                tb6.Text = startdt.AddSeconds(timesec*all).ToShortTimeString();
                tb6.FontWeight = System.Windows.FontWeights.Bold;
                myTextGrid2.Children.Add(tb6);
                #endregion
            }
            // Clearing woutput makes the DoWork loop wait for the next line that starts with "\n".
            nmdl3.woutput = "";
        }

        /// <summary>
        /// Completion for worker21. Errors are reported and rethrown. A stop signal reopens the
        /// prediction view; otherwise the running panels are hidden and model-set results are
        /// shown.
        /// </summary>
        private void worker21_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pb.Value = 0;
            this.TaskbarItemInfo.ProgressValue = 0;

            if (e.Error != null)
            {
                OnError(e.Error.Message);
                throw new Exception("Operation failed", e.Error);
            }
            ObservableCollection<LOCALModel> aktmodlist = (ObservableCollection<LOCALModel>)e.Result;
            // The same three stop signals as in worker20's handler decide between the stopped path
            // and showing results.
            if (e.Result.ToString() == "stopped" || nmdl3.stopped == true||stopped==true)
            {
                OnInformation("Calculation stopped by user");
                myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
                OnPredictionOpen();
            }
            else
            {
                if (EmailNotification.IsChecked == true)
                {
                    Task<MessageDialogResult> result21 = DialogManager.ShowMessageAsync(this, "Information", "Email notification not implemented yet");
                }
                myRunningOutputLeft.Visibility = Visibility.Hidden;
                RunningOutputGrid.Visibility = Visibility.Hidden;
                myTextBlock.Visibility = Visibility.Hidden;
                // Results come from OnPredictionModelsetsShowResults rather than being built here
                // as in worker20's handler.
                OnPredictionModelsetsShowResults();
            }
        }

        /// <summary>
        /// Polls nmdl3 like worker21_DoWork, but every 300 ms and without waiting after the run
        /// ends. It also checks nmdl3.stopped on each pass.
        /// </summary>
        private void worker22_DoWork(object sender, DoWorkEventArgs e)
        {
            stopped = false;
            int pro = 0;
            while (nmdl3.running)
            {
                System.Threading.Thread.Sleep(300);
                if (nmdl3.woutput.Length > 2)
                {
                    if (nmdl3.woutput.StartsWith("\n"))
                    {
                        pro++;           
                        (sender as BackgroundWorker).ReportProgress(pro, pro);
                    }
                }
                // A stop seen during the run ends polling at once with "stopped" as the result,
                // even if nmdl3 is still running.
                if (nmdl3.stopped == true)
                {
                    e.Result = "stopped";
                    return;
                }
            }
            // A stop set just as the run ended is still reported as "stopped". Otherwise the
            // argument is passed on as the result.
            if (nmdl3.stopped == true)
            {
                e.Result = "stopped";
                return;
            }
            else e.Result = e.Argument;
        }
	}
}
