/*
 * Handlers on the main window that pick spectra to expand a PCA model, colour validation rows,
 * load a transfer model into a prediction object, switch preprocessing options, and export
 * prediction or validation tables. OnNewPCAExpand scores each candidate with nmdl5 against the
 * first model in newPCAModels. It drops near-duplicate candidates, builds the "Selected" Serie
 * from the remaining rows of spc, and repaints the 2D plot. Both export paths build their rows
 * through CreatePredictionOutput with a mode j: 0 for all columns, 1 for predictions only, 2 for
 * expansion samples. OnPredictionSave then adds heading lines and copies the text to the
 * clipboard, while OnPredictionSaveToPDF writes a PDF and opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using PdfSharpCore.Pdf;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using System.Data.SQLite;
using System.Windows.Media;
using System.Security.Cryptography;
using Renci.SshNet;
using System.Net.NetworkInformation;
using System.Speech.Synthesis;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using Microsoft.Win32;
using Renci.SshNet.Sftp;
using System.Collections;
using System.Collections.ObjectModel;
using GarteTix;

namespace GarteTix {
    public partial class MainWindow : MetroWindow {

        /// <summary>
        /// The selected row of myNewPCAModelData is cast directly to PCAFactor, and its Factor is
        /// the number of leading components used in every distance below. specname and groupname
        /// stay empty when no active serie is set, which only affects the description and group of
        /// the new Serie.
        /// </summary>
        private void OnNewPCAExpand(object sender, RoutedEventArgs e) {
            PCAFactor PCAFactorSelected = (PCAFactor)myNewPCAModelData.SelectedItem;
            string specname = "";
            string groupname = "";
            if (aktiveserie != null) {
                specname = aktiveserie.Name;
                groupname = aktiveserie.Group;
            }
            
            //Assign scores for observations
            nmdl5 = this.PCAModel2nmdl(newPCAModels.ElementAt(0));
            // This must run before the loop below. The loop reads nmdl5.l_scores at each
            // candidate's origPosition - 1, which is the index of its source row.
            nmdl5.calculatePCA(spc);
            // Candidates are sorted by ascending Hvalue, so in the duplicate pass below a lower-H
            // sample is always tested before a higher-H one and is the one kept.
            List<PCASample> l_PCASamples = newPCASamples.ToList();
            l_PCASamples = l_PCASamples.OrderBy(p => p.Hvalue).ToList();
            // A fresh collection replaces the old one, so the grid rebinding further down shows
            // only this run's candidates.
            newPCASamples = new ObservableCollection<PCASample>();

            List<List<double>> scores = new List<List<double>>();
            for (int i = 0; i < l_PCASamples.Count(); i++)
            {
                List<double> _scores = new List<double>();
                PCASample s = l_PCASamples.ElementAt(i);
                // Every candidate starts with t = 2; the duplicate pass lowers it to 0 for
                // candidates it drops.
                s.t = 2;
                // origPosition is 1-based, so k is the 0-based row in nmdl5.l_scores and in spc.
                int k = s.origPosition - 1;
                // The plot coordinates are standardized scores: the score on the 1-based component
                // chosen in each selector, divided by the square root of its eigenvalue. For
                // example, a score of 3 on a component with eigenvalue 4 gives 1.5.
                s.X = (float)(nmdl5.l_scores[k][(int)myNMPCA2Dbelown.Value - 1][0] / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dbelown.Value - 1).Eigenvalue));
                s.Y = (float)(nmdl5.l_scores[k][(int)myNMPCA2Dleftn.Value - 1][0] / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Eigenvalue));

                //minimum n dimensional Mahalanobis distance to any sample in the model
                double _hYnn = 100000;
                string nname = "";
                // Compares the candidate with each of the model's Ns samples. For each component,
                // the squared score difference is divided by that component's eigenvalue and
                // summed. With Factor 2, differences 2 and 1 and eigenvalues 4 and 1, the sum is 1
                // + 1 = 2.
                for (int j = 0; j < newPCAModels.ElementAt(0).Ns; j++)
                {
                    double n_dim_MD = 0;
                    for (int p = 0; p < PCAFactorSelected.Factor; p++)
                    {
                        // MD project to n dimensional space
                        n_dim_MD += (nmdl5.l_scores[k][p][0] - newPCAModels.ElementAt(0).factors.ElementAt(p).Scores.ElementAt(j)) * (nmdl5.l_scores[k][p][0] - newPCAModels.ElementAt(0).factors.ElementAt(p).Scores.ElementAt(j)) / newPCAModels.ElementAt(0).factors.ElementAt(p).Eigenvalue;
                    }
                    // The comparison is strict, so on a tie the earlier model sample keeps its
                    // name. If no distance falls below the 100000 start value, nname stays empty.
                    if (n_dim_MD < _hYnn)
                    {
                        _hYnn = n_dim_MD;
                        nname = newPCAModels.ElementAt(0).samples.ElementAt(j).Name;
                    }
                    // Each entry is one model sample's distance divided by Factor; the example
                    // above gives 2 / 2 = 1.
                    _scores.Add(n_dim_MD / PCAFactorSelected.Factor); //Hotelling's T2 in n-dimensional space
                }                
                // nHvalue is the smallest distance averaged per component, on the same
                // per-component scale as the threshold used in the duplicate pass.
                s.nHvalue = _hYnn / PCAFactorSelected.Factor;
                s.nName = nname;
                // All candidates start selected; only the duplicate pass can clear this flag.
                s.Select = true;
                newPCASamples.Add(s);
                scores.Add(_scores);
            }

            // eliminate samples that are too similar to each other
            for (int i = 1; i < newPCASamples.Count; i++)
            {
                // Candidate i is compared with every earlier, lower-H candidate j. Only a j that
                // is still selected can knock i out, so a dropped sample never causes further
                // drops. Once i is dropped, later j in this loop cannot restore it.
                for (int j = 0; j < i; j++)
                {
                    //if Distance between any 2 observed spectra < threshold
                    //deactivate point i, with a maximum of value of t = 0
                    double _temp = 0;
                    int ki = newPCASamples.ElementAt(i).origPosition - 1;
                    int kj = newPCASamples.ElementAt(j).origPosition - 1;
                    for (int p = 0; p < PCAFactorSelected.Factor; p++)
                    {
                        _temp += (nmdl5.l_scores[ki][p][0] - nmdl5.l_scores[kj][p][0]) * (nmdl5.l_scores[ki][p][0] - nmdl5.l_scores[kj][p][0]) / newPCAModels.ElementAt(0).factors.ElementAt(p).Eigenvalue;
                    }
                    // Averaging over Factor puts the pairwise distance on the nHvalue scale. With
                    // a threshold of 0.5 in mynHOutlPCA, a distance of 0.3 to a selected earlier
                    // sample drops i.
                    _temp = _temp / PCAFactorSelected.Factor;
                    if (_temp < mynHOutlPCA.Value && newPCASamples.ElementAt(j).Select)
                    {
                        newPCASamples.ElementAt(i).Select = false;
                        newPCASamples.ElementAt(i).t = 0;
                    }
                }
            }
            myNewPCAModelList.AutoGenerateColumns = false;
            // The grid shows the candidates in H order, with their Select and t values after the
            // duplicate pass.
            myNewPCAModelList.ItemsSource = newPCASamples;

            //ordering of observations for following calculations
            l_PCASamples = l_PCASamples.OrderBy(p => p.origPosition).ToList();
            // The new Serie takes its wavelength layout and constituent count from spc, so its
            // samples line up with the spectra matrix they are copied from.
            selected = new Serie();
            selected.Name = "Selected";
            selected.Description = "selected from " + specname;
            selected.Group = groupname;
            selected.Mn = spc.mn;
            selected.Nw = spc.nw;
            selected.Sw = spc.sw;
            selected.Ew = spc.ew;
            selected.Created = DateTime.Now;
            // wnw and wnc record the spectrum and constituent sizes of this Serie for later use by
            // the window.
            wnw = spc.nw;
            wnc = spc.nc;
            for (int i = 0; i < spc.nc; i++) {
                // One constituent is made per constituent of spc, in the same order, each with
                // unit "%".
                Constituent cons = new Constituent(i, spc.const_name[i], "%", true, false);
                selected.constituents.Add(cons);
            }
            // The outer loop runs over source rows in order, so selected samples keep their
            // original order. Position counts only the samples added: selected candidates at
            // origPosition 3 and 7 get Positions 1 and 2.
            for (int i = 0; i < spc.ns; i++) {
                for (int j = 0; j < l_PCASamples.Count; j++) {
                    if (l_PCASamples.ElementAt(j).origPosition == (i + 1) && l_PCASamples.ElementAt(j).Select) {
                        Sample smpl = new Sample();
                        smpl.Position = selected.Ns + 1;
                        smpl.Name = spc.l_samplename[i];
                        smpl.Id = spc.l_sampleid[i];
                        smpl.Code = spc.l_pcode[i].ToString() ?? "";
                        // The stored dates are Unix times and are converted here with
                        // FromUnixTime.
                        smpl.Datetime = FromUnixTime(spc.ll_dates[i]);
                        for (int ci = 0; ci < spc.nc; ci++) {
                            // Lab values and spectra are copied element by element from row i of
                            // the 2D arrays in spc.
                            smpl.Lab[ci] = spc.l_lab[i, ci];
                        }
                        for (int wi = 0; wi < spc.nw; wi++) {
                            smpl.Spect[wi] = spc.l_spect[i, wi];
                        }
                        selected.samples.Add(smpl);
                    }
                }
            }
            // D2Kind is set before painting so Paint2DOnCanvas draws the expansion-candidate view
            // from newPCASamples.
            D2Kind = 4;
            this.Paint2DOnCanvas(myNMPCA2D, newPCASamples);

        }

        /// <summary>
        /// Each row's DataContext is a string array. The row turns LightSalmon when any model's
        /// flag cell holds more than one character. For a model set, model i's cell is at 6 + 5i
        /// (6, 11, 16, ...).
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e) {
            string[] item = e.Row.DataContext as string[];
            if (item != null) {
                if (Valmodels.SelectedItem is ModelSet) {
                    ModelSet ms = Valmodels.SelectedItem as ModelSet;
                    ObservableCollection<PLSModel> _unq = ms.models;
                    for (int i = 0; i < _unq.Count; i++) {
                        if (item[i * 5 + 6].Length > 1) e.Row.Background = (System.Windows.Media.Brush)System.Windows.Media.Brushes.LightSalmon;
                    }
                } else if (ValPLSmodels.SelectedItem is PLSModel) {
                    // For single PLS models, the models counted are those whose Group equals the
                    // selected model's. Their flag cells sit at 5 + 4i (5, 9, 13, ...).
                    ObservableCollection<PLSModel> _unq = new ObservableCollection<PLSModel>();
                    for (int i = 0; i < plsmodels.Count; i++) {
                        if ((ValPLSmodels.SelectedItem as PLSModel).Group == plsmodels.ElementAt(i).Group) {
                            _unq.Add(plsmodels.ElementAt(i));
                        }
                    }
                    for (int i = 0; i < _unq.Count; i++) {
                        if (item[i * 4 + 5].Length > 1) e.Row.Background = (System.Windows.Media.Brush)System.Windows.Media.Brushes.LightSalmon;
                    }
                }
            }
        }

        /// <summary>
        /// Copies transfer-model settings into slot pos of the per-model arrays of nmdl and returns
        /// the model's name.
        /// </summary>
        private string TModel2Nmdl(TModel tmodel, PredictionNew nmdl, int pos) {
            nmdl.sns[pos] = tmodel.Sn;
            nmdl.mns[pos] = tmodel.Mn;
            nmdl.ews[pos] = tmodel.Ew;
            nmdl.sws[pos] = tmodel.Sw;
            nmdl.nws[pos] = tmodel.Nw;
            // wis is the spacing between wavelength points. For example, start 1100, end 2498 and
            // 700 points give 1398 / 699 = 2.
            nmdl.wis[pos] = (nmdl.ews[pos] - nmdl.sws[pos]) / (nmdl.nws[pos] - 1);

            // These four arrays are not indexed by pos, so each call replaces them with this
            // model's per-wavelength bias, slope and Sq values.
            nmdl.filestd = new float[nmdl.nws[pos]];
            nmdl.filestdb = new float[nmdl.nws[pos]];
            nmdl.filestdc = new float[nmdl.nws[pos]];
            nmdl.stdshift = new float[nmdl.nws[pos]];
            for (int i = 0; i < nmdl.nws[pos]; i++) {
                nmdl.filestd[i] = (float)tmodel.Bias[i];
            }
            for (int i = 0; i < nmdl.nws[pos]; i++) {
                nmdl.filestdb[i] = (float)tmodel.Slope[i];
            }
            for (int i = 0; i < nmdl.nws[pos]; i++) {
                nmdl.filestdc[i] = (float)tmodel.Sq[i];
            }

            int half_window_width = 0;
            // PDS holds Nw rows of 2h + 1 coefficients, and Length counts every element. A Length
            // of 3500 with Nw 700 gives 5 per row, so h = 2.
            if (tmodel.PDS != null && tmodel.Type.Contains("PDS")) half_window_width = ((tmodel.PDS.Length / tmodel.Nw) - 1) / 2;
            nmdl.half_window_width = half_window_width;
            // Coefficients are copied only when PDS has at least Nw elements; otherwise pds is set
            // to null.
            if (tmodel.Type.Contains("PDS") && !(tmodel.PDS.Length < tmodel.Nw)) {
                nmdl.pds = new float[tmodel.Nw, half_window_width * 2 + 1];
                for (int i = 0; i < nmdl.nws[pos]; i++) {
                    for (int j = -half_window_width; j < half_window_width + 1; j++) {
                        // Subtracting into the new zero-filled array stores each coefficient
                        // negated. The offset j + h maps offsets -h..h onto columns 0..2h.
                        nmdl.pds[i, j + half_window_width] -= (float)tmodel.PDS[i, j + half_window_width];
                    }
                }
            } else nmdl.pds = null;

            return tmodel.Name;
        }

        /// <summary>
        /// Swaps which of the input and options panels is visible and relabels the button to match.
        /// </summary>
        private void OnPreOptions(object sender, RoutedEventArgs e) {
            // ClearScreen collapses the view, so the first click opens it too.
            if (myValidationOptions.Visibility != Visibility.Visible) {
                myValidationInput.Visibility = Visibility.Hidden;
                myValidationOptions.Visibility = Visibility.Visible;
                myPreOptionsBtn.Content = "Close Options";
            } else {
                myValidationInput.Visibility = Visibility.Visible;
                myValidationOptions.Visibility = Visibility.Hidden;
                myPreOptionsBtn.Content = "Options";
            }
        }

        /// <summary>
        /// Sets flag_all and disables this choice in the PreOptCM menu while enabling its opposite
        /// (items 0 and 1).
        /// </summary>
        private void OnPreOptAll(object sender, RoutedEventArgs e) {
            flag_all = true;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[0] as MenuItem).IsEnabled = false;
            (cm.Items[1] as MenuItem).IsEnabled = true;
        }

        private void OnPreOptOne(object sender, RoutedEventArgs e) {
            flag_all = false;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[0] as MenuItem).IsEnabled = true;
            (cm.Items[1] as MenuItem).IsEnabled = false;
        }

        /// <summary>
        /// Only the flag changes here; no menu item is enabled or disabled for averaging.
        /// </summary>
        private void OnPreOptAverageSamples(object sender, RoutedEventArgs e) {
            flag_average = true;
        }

        private void OnPreOptNoAverageSamples(object sender, RoutedEventArgs e) {
            flag_average = false;
        }

        /// <summary>
        /// Turning series filtering on enables menu item 3 and disables item 4, and turning it off
        /// does the reverse.
        /// </summary>
        private void OnPreOptFilterSeries(object sender, RoutedEventArgs e) {
            flag_filter_series = true;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[3] as MenuItem).IsEnabled = true;
            (cm.Items[4] as MenuItem).IsEnabled = false;
        }

        private void OnPreOptOffFilterSeries(object sender, RoutedEventArgs e) {
            flag_filter_series = false;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[3] as MenuItem).IsEnabled = false;
            (cm.Items[4] as MenuItem).IsEnabled = true;
        }

        /// <summary>
        /// Items 6 and 7 of PreOptCM are the on/off pair for std_on_the_fly.
        /// </summary>
        private void OnPreOptStd(object sender, RoutedEventArgs e) {
            std_on_the_fly = true;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[6] as MenuItem).IsEnabled = false;
            (cm.Items[7] as MenuItem).IsEnabled = true;
        }

        private void OnPreOptOffStd(object sender, RoutedEventArgs e) {
            std_on_the_fly = false;
            ContextMenu cm = this.FindResource("PreOptCM") as ContextMenu;
            (cm.Items[6] as MenuItem).IsEnabled = true;
            (cm.Items[7] as MenuItem).IsEnabled = false;
        }

        /// <summary>
        /// GLOCAL is only set to true here; this handler never clears it.
        /// </summary>
        private void OnValGemblouxLocal(object sender, RoutedEventArgs e) {
            GLOCAL = true;
        }

        // used to save only predictions
        private void OnPredictionSave(object sender, EventArgs e) {
            this.OnPredictionSave(1);
        }

        /// <summary>
        /// Mode 0 exports every column.
        /// </summary>
        private void OnPredictionAllSave(object sender, EventArgs e) {
            this.OnPredictionSave(0);
        }

        /// <summary>
        /// Mode 2 exports only rows flagged for model expansion or beyond the H limits.
        /// </summary>
        private void OnPredictionExpSave(object sender, EventArgs e) {
            this.OnPredictionSave(2);
        }

        /// <summary>
        /// Heading lines are inserted at index 0 in reverse order. The final text reads: title, the
        /// constituent line when a validation is shown, time, three blank lines, then the table.
        /// </summary>
        private void OnPredictionSave(int j) {
            List<string> output = this.CreatePredictionOutput(j);
            output.Insert(0, "");
            output.Insert(0, "");
            output.Insert(0, "");
            DateTime t = DateTime.Now;
            string row = "";
            // The timestamp is year, month and day, a dash, then hours, minutes and seconds.
            row = "Time: " + this.separator + string.Format("{0:yyyyMMdd-HH:mm:ss}", t);
            output.Insert(0, row);
            if ((myValidationOutput.Visibility == Visibility.Visible)) {
                if (myNewValidationData != null && myNewValidationData.Visibility == Visibility.Visible) {
                    Validation v = myNewValidationData.SelectedItem as Validation;
                    row = "Constituent: " + this.separator + v.Name;
                    output.Insert(0, row);
                } else if (myValidationData != null && myValidationData.Visibility == Visibility.Visible) {
                    Validation v = myValidationData.SelectedItem as Validation;
                    row = "Constituent: " + this.separator + v.Name;
                    output.Insert(0, row);
                }
            }
            row = "Predictions for sample set " + (Valseries.SelectedItem as Serie).Name + " with";
            if (j == 2) row = "Samples from sample set " + (Valseries.SelectedItem as Serie).Name + " for calibration expansion of";
            if (Valmodels.SelectedItem is ModelSet) row = row + " model set " + (Valmodels.SelectedItem as ModelSet).Name;
            else if (ValPLSmodels.SelectedItem is PLSModel) row = row + " models from group " + (ValPLSmodels.SelectedItem as PLSModel).Group;
            else if (ValLOCALmodels.SelectedItem is LOCALModel) row = row + " models from group " + (ValLOCALmodels.SelectedItem as LOCALModel).Group;
            else if (ValSVMmodels.SelectedItem is SVMModel) row = row + " models from group " + (ValSVMmodels.SelectedItem as SVMModel).Group;
            else if (ValMLRmodels.SelectedItem is MLRModel) row = row + " models from group " + (ValMLRmodels.SelectedItem as MLRModel).Group;
            output.Insert(0, row);
            row = "Annotation: E: extrapolation, G: global H outlier, N: neighborhood H outlier, X: samples for model expansion";
            // The annotation legend is appended only for the prediction view, whose cells carry
            // these letters.
            if (myPredictionOutput.Visibility == Visibility.Visible) output.Add(row);
            try {
                // Rows are joined with CRLF for the clipboard. A clipboard failure is written to
                // the error log and not shown to the user.
                Clipboard.SetDataObject(string.Join("\r\n", output.ToArray()));
                this.OnInformation("Data saved to clipboard.");
            }
            catch (Exception ex) {
                string messagetext = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(messagetext);
            }
        }

        /// <summary>
        /// Builds the export rows from whichever output grid is visible and returns them; the list
        /// stays empty when neither grid is visible.
        /// </summary>
        private List<string> CreatePredictionOutput(int j) {
            List<string> output = new List<string>();
            string row = "";
            if (myPredictionOutput.Visibility == Visibility.Visible) {
                List<int> _temp = new List<int>();
                _temp.Add(0);
                _temp.Add(1);
                for (int i = 0; i < myPredictionData.Columns.Count; i++) {
                    if (j == 1) {
                        // Multi-line headers are flattened: "\r\ngH" becomes "-gH", "\r\nnH"
                        // becomes "-nH", and any other break becomes " / ". So "Protein\r\ngH"
                        // exports as "Protein-gH".
                        if (i < 2) row = row + myPredictionData.Columns.ElementAt(i).Header.ToString().Replace("\r\ngH", "-gH").Replace("\r\nnH", "-nH").Replace("\r\n", " / ") + separator;
                        else if (myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\n") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\ngH") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nnH")
                            && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nT2") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nL")
                            && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nX") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("Neighbo") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("Annotations")) {
                            // In mode 1, a column beyond the first two is kept only when its
                            // header has a line break and none of the diagnostic markers or
                            // neighbour/annotation labels.
                            row = row + myPredictionData.Columns.ElementAt(i).Header.ToString().Replace("\r\ngH", "-gH").Replace("\r\nnH", "-nH").Replace("\r\n", " / ") + separator;
                            _temp.Add(i);
                        }
                    } else {
                        row = row + myPredictionData.Columns.ElementAt(i).Header.ToString().Replace("\r\ngH", "-gH").Replace("\r\nnH", "-nH").Replace("\r\n", " / ") + separator;
                        if (i > 1) _temp.Add(i);
                    }
                }
                output.Add(row);
                IEnumerable src = myPredictionData.ItemsSource;
                // Returns only the header row when no data is bound.
                if (src == null) return output;
                foreach (object item in src) {
                    bool flagwrite = false;
                    // In mode 2, a row is written only when its " " or "Annotations" column
                    // contains an X, the expansion mark.
                    if (j == 2) {
                        for (int i = 0; i < (item as string[]).Length; i++) {
                            if (((myPredictionData.Columns.ElementAt(i).Header.ToString() == " " || myPredictionData.Columns.ElementAt(i).Header.ToString() == "Annotations") && (item as string[])[i].Length > 0 && (item as string[])[i].Contains("X"))) flagwrite = true;
                        }
                    } else flagwrite = true;
                    if (flagwrite) {
                        row = "";
                        for (int i = 0; i < (item as string[]).Length; i++) {
                            if (j == 1) {
                                // In mode 1, the cell filter repeats the header test so each value
                                // lines up with the header columns kept above.
                                if (i < 2) row = row + (item as string[])[i] + separator;
                                else if (myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\n")
                                && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\ngH") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nnH")
                                && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nT2") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nL")
                                && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nX") && !myPredictionData.Columns.ElementAt(i).Header.ToString().Contains("\r\nNeigh")) row = row + (item as string[])[i] + separator;
                            } else row = row + (item as string[])[i] + separator;
                        }
                        output.Add(row);
                    }
                }
                row = "";
                // A blank row ends the table.
                output.Add(row);
            } else if (myValidationOutput.Visibility == Visibility.Visible) {
                // Validation view: modes 0 and 2 take every header, and mode 1 takes only the
                // first five.
                for (int i = 0; i < myValListData.Columns.Count; i++) {
                    if (j == 0) row = row + myValListData.Columns.ElementAt(i).Header.ToString() + separator;
                    else if (j == 1 && (i < 5)) row = row + myValListData.Columns.ElementAt(i).Header.ToString() + separator;
                    else if ((j == 2)) row = row + myValListData.Columns.ElementAt(i).Header.ToString() + separator;
                }
                output.Add(row);
                IEnumerable src = myValListData.ItemsSource;
                if (src == null) return null;
                // pos counts every item, including rows skipped in mode 2, so exported row numbers
                // keep the sample's place in the list.
                int pos = 0;
                foreach (Object item in src) {
                    pos++;
                    ValSample s = item as ValSample;
                    row = "";
                    // The "#.000" format drops the leading zero, so 0.5 prints as ".500" and 0
                    // prints as ".000".
                    if (j == 0) row = row + pos.ToString() + this.separator + s.Name + this.separator + s.Lab.ToString("#.000") + this.separator + s.NIRS.ToString("#.000") + this.separator + s.Diff.ToString("#.000") + this.separator + s.t.ToString("#.000") + this.separator + s.H.ToString("#.00") + this.separator + s.nH.ToString("#.00") + this.separator + s.Neighbor;
                    else if (j == 1) row = row + pos.ToString() + this.separator + s.Name + this.separator + s.Lab.ToString("#.000") + this.separator + s.NIRS.ToString("#.000") + this.separator + s.Diff.ToString("#.000");
                    else if ((j == 2) && (s.H > GHlimit || s.nH > NHlimit)) row = row + pos.ToString() + this.separator + s.Name + this.separator + s.Lab.ToString("#.000") + this.separator + s.NIRS.ToString("#.000") + this.separator + s.Diff.ToString("#.000") + this.separator + s.t.ToString("#.000") + this.separator + s.H.ToString("#.00") + this.separator + s.nH.ToString("#.00") + this.separator + s.Neighbor;
                    // Mode 2 keeps only samples whose H exceeds GHlimit or whose nH exceeds
                    // NHlimit.
                    if (j == 2 && (s.H > GHlimit || s.nH > NHlimit)) output.Add(row);
                    else if (j == 0 || j == 1) output.Add(row);
                }
                row = "";
                output.Add(row);
            }
            return output;
        }

        private void OnPredictionSaveToPDF(object sender, EventArgs e) {
            this.OnPredictionSaveToPDF(1);
        }

        private void OnPredictionAllSaveToPDF(object sender, EventArgs e) {
            this.OnPredictionSaveToPDF(0);
        }

        private void OnPredictionExpSaveToPDF(object sender, EventArgs e) {
            this.OnPredictionSaveToPDF(2);
        }

        /// <summary>
        /// The PDF holds a title, time and blank lines, then the whole table as one text block with
        /// the separator replaced by tabs so columns align at tab stops.
        /// </summary>
        private void OnPredictionSaveToPDF(int j) {       //0 = all / 1 = significant
            List<string> output = this.CreatePredictionOutput(j);
            Documentation d = new Documentation();
            MigraDocCore.DocumentObjectModel.Document doc = d.CreateDocument();
            string row = "Prediction of sample set " + (Valseries.SelectedItem as Serie).Name + " with ";
            if (j == 2) row = "Samples from sample set " + (Valseries.SelectedItem as Serie).Name + " for calibration expansion of ";
            if (Valmodels.SelectedItem is ModelSet) row = row + "model set " + (Valmodels.SelectedItem as ModelSet).Name;
            else if (ValPLSmodels.SelectedItem is PLSModel) row = row + " PLS models in group " + (ValPLSmodels.SelectedItem as PLSModel).Group;
            else if (ValLOCALmodels.SelectedItem is LOCALModel) row = row + " LOCAL models in group " + (ValLOCALmodels.SelectedItem as LOCALModel).Group;
            else if (ValSVMmodels.SelectedItem is SVMModel) row = row + " SVM models in group " + (ValSVMmodels.SelectedItem as SVMModel).Group;
            else if (ValMLRmodels.SelectedItem is MLRModel) row = row + " MLR models in group " + (ValMLRmodels.SelectedItem as MLRModel).Group;
            d.WriteToDocument(doc, row, false);
            d.WriteToDocument(doc, "", false);
            DateTime t = DateTime.Now;
            row = "Time: " + string.Format("{0:yyyyMMdd-HH:mm:ss}", t);
            d.WriteToDocument(doc, row, false);
            d.WriteToDocument(doc, "", false);
            d.WriteToDocument(doc, "", false);
            d.WriteToDocument(doc, string.Join("\r\n", output.ToArray()).Replace(this.separator, "\t"), false);
            row = "E: extrapolation, G: global Houtlier, N: neighborhood H outlier";
            d.WriteToDocument(doc, row, false);
            Microsoft.Win32.SaveFileDialog s = new Microsoft.Win32.SaveFileDialog();
            s.Filter = "PDF File|*.pdf";
            s.InitialDirectory = this.pathname;
            s.CheckFileExists = false;
            // The suggested file name combines the time, without colons, and the sample set name
            // inside pathname.
            s.FileName = this.pathname + "\\Prediction_" + string.Format("{0:yyyyMMdd-HHmmss}", t) + "-" + (Valseries.SelectedItem as Serie).Name + ".pdf";
            if (s.ShowDialog() == true) {
                string outputpdf = s.FileName;
                d.CloseDocument(doc, outputpdf);
                // The UI thread is blocked for five seconds after the document is closed, before
                // opening the file is queued.
                System.Threading.Thread.Sleep(5000);
                // The saved PDF is opened with the shell's default handler once the application is
                // idle. A failure to start it is written to the error log.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (Action)(() => {
                    System.Diagnostics.Process call = new System.Diagnostics.Process();
                    call.StartInfo = new System.Diagnostics.ProcessStartInfo(outputpdf);
                    call.StartInfo.CreateNoWindow = true;
                    call.StartInfo.UseShellExecute = true;
                    try {
                        call.Start();
                    }
                    catch (Exception e1) {
                        string messagetext = e1.Message + "\n\n" + e1.StackTrace.ToString();
                        WriteErrorLog(messagetext);
                    }
                }));
            } else this.OnInformation("User aborted the write to PDF file operation.\r\n\r\nPDF file not saved.");
        }
    }
}
