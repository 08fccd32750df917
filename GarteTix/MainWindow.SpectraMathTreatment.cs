/*
 * Applies one pretreatment, rescaling or summary statistic to the working matrix tspect, whose
 * rows are samples and whose columns are data points. The integer kind picks the operation and the
 * four-slot param array supplies its settings. tspect persists across calls, so calling once per
 * entry of a step list chains the steps; it is refilled from spc.l_spect only on request or when a
 * 2D view starts with an empty list. Most branches rewrite or replace tspect and fill a
 * SpectralMath record, which is appended to mySMList before repainting when plot is set. Summary
 * branches and previews paint and return before that point, and the projection branches also leave
 * a model in sc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Linear;
using MahApps.Metro.Controls;
using RDotNet;

namespace GarteTix {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : MetroWindow {
    /// <summary>
    /// param needs at least four elements for every kind, because the record string built after the
    /// branches reads param[0] to param[3]. neuMT marks a newly added step: only then is
    /// sm.Sequence numbered and the unit checks of the absorbance/reflectance conversions applied.
    /// script is read only by kinds 101 to 110.
    /// </summary>
    private void MathTreatment(int kind, int[] param, bool ausspc, bool plot, bool neuMT, Spectra spc, string script) {
      // The three buffers are sized to the full data-point count of spc. zum is also the reference
      // vector handed to pretreat by the scatter branch, which sets it to null for modes that need
      // none. The binning branch later swaps outputRow for a shorter array.
      float[] inputRow = new float[spc.nw];
      float[] zum = new float[spc.nw];
      float[] outputRow = new float[spc.nw];
      // These are local copies of the x range, so binning can shift the painted range without
      // touching spc; only the plain repaint at the end uses them.
      float sw = spc.sw;
      float ew = spc.ew;
      //<de> wenn person zum xter Mal Spektren ändert, die vorher Fehler enthalten hat, muss das system darauf eingehen und loadSpectra machen und nicht mehr tspect 
      // nur wenn d2correlation ein paar daten enthalten sind, 
      // sowie die Funktion nicht aus einem Doppelklick kommt, 
      // dann aktualisiert die Darstellung die nachträglich behobene Spektren 
      if ((d2correlation || d2quotient) && mySMList.Items.Count == 0) {
        // The copy goes element by element into a newly allocated array, so later in-place edits
        // of tspect do not write into spc.l_spect.
        tspect = new float[spc.ns, spc.nw];
        for (int j = 0; j < spc.ns; j++) {
          for (int i = 0; i < spc.nw; i++) {
            tspect[j, i] = spc.l_spect[j, i];
          }
        }

      } else if (ausspc) {
        tspect = new float[spc.ns, spc.nw];
        for (int j = 0; j < spc.ns; j++) {
          for (int i = 0; i < spc.nw; i++) {
            tspect[j, i] = spc.l_spect[j, i];
          }
        }
      }
      // </de>
      // präpariere für neue Vorhersagen mit old vorhersage models
      if (mdl == null) mdl = new PredictionOld();
      // Both prediction objects are created once and reused, but their zeroing flag is copied from
      // the checkbox on every call, so it follows the current UI state.
      mdl.zeroing = myZeroing.IsChecked.GetValueOrDefault();

      //<de> neues predictionModel erstellen
      if (nmdl == null) nmdl = new PredictionNew();
      nmdl.zeroing = myZeroing.IsChecked.GetValueOrDefault();
      //</de>
      SpectralMath sm = new SpectralMath();
      // Only a new step gets a sequence number, one past the current list length: 4 when three
      // steps are listed. Replayed steps leave Sequence unset here.
      if (neuMT) sm.Sequence = mySMList.Items.Count + 1;
      // All three strings start empty, so branches that set only some of them, or none, still
      // yield a usable record. Data is overwritten for every kind just before recording.
      sm.Name = "";
      sm.Param = "";
      sm.Data = "";
      // Moving average smoothening
      if (kind == 1) {
        sm.Name = "Moving Ave smooth";
        sm.Param = param[1].ToString();
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];

        // The row count comes from tspect, which can differ from spc.ns after a summary step,
        // while the columns run to spc.nw.
        for (int j = 0; j < tspect.GetLength(0); j++) {
          for (int i = 0; i < spc.nw; i++) {
            inputRow[i] = tspect[j, i];
          }
          // The window is 2*cut+1 points wide and centred on i; points closer than cut to either
          // end are copied unchanged. For param[1] = 5, cut = 2, giving a five-point window with
          // the first and last two points left raw. An even param[1] = 4 also gives cut = 2 and
          // the same five-point window.
          int cut = param[1] / 2;
          for (int i = 0; i < spc.nw; i++) {
            if (i >= param[1] / 2 && i < spc.nw - param[1] / 2) {
              float sum = 0;
              for (int k = -cut; k < cut + 1; k++) {
                sum = sum + inputRow[i + k];
              }
              outputRow[i] = sum / (2 * cut + 1);
            } else {
              outputRow[i] = inputRow[i];
            }
          }
          // Smoothing reads only from inputRow, a copy of the raw row, so already smoothed values
          // never feed later windows. The row is written back only once it is complete.
          for (int i = 0; i < spc.nw; i++) {
            tspect[j, i] = outputRow[i];
          }
        }
      }
      // <de> Multiple Scatter Correction SNV detrend </de>
      else if (kind == 2) {
        // This snapshot of the uncorrected data is used below when param[2] asks for the removed
        // part instead of the corrected spectra.
        float[,] untreated = new float[tspect.GetLength(0), tspect.GetLength(1)];
        for (int i = 0; i < spc.nw; i++) {
          for (int j = 0; j < tspect.GetLength(0); j++) {
            untreated[j, i] = tspect[j, i];
          }
        }

        // param[0] picks the correction mode and is passed on to pretreat. Modes that need a
        // reference fill zum or emsc_vector first; the others set zum to null.
        if (param[0] == 1) {
          // <de> detrend anschließend SNV </de>
          sm.Name = "SNV detrend";
          sm.Param = "";
          zum = null;
        } else if (param[0] == 2) {
          // <de> nur SNV <de>
          sm.Name = "SNV";
          sm.Param = "";
          zum = null;
          // param is the caller's array, so rewriting param[0] to 102 also changes it for the
          // caller. As a result, the record string built at the end stores 102 rather than 2, and
          // pretreat receives 102 as the mode.
          param[0] = 102;
        } else if (param[0] == 3) {
          sm.Name = "detrend";
          sm.Param = "";
          zum = null;
        } else if (param[0] == 4) {
          // MSC - mit selbstkonstruiertem Mittelpektrum
          sm.Name = "MSC";
          sm.Param = "";
          for (int i = 0; i < spc.nw; i++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              zum[i] = zum[i] + tspect[j, i];
            }
            // Dividing by spc.ns gives the column mean only while tspect still has spc.ns rows.
            // That holds after a reload but not after a summary step that changed the row count.
            zum[i] = zum[i] / spc.ns;
          }
          // zum is reallocated to zeros here, so the vector handed to pretreat is exactly the
          // column mean: two samples with 1 and 3 at a point give 2 there.
          zum = new float[spc.nw];
          for (int i = 0; i < spc.nw; i++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              zum[i] = zum[i] + tspect[j, i];
            }
            zum[i] = zum[i] / spc.ns;
          }
        } else if (param[0] == 5) {
          // EMSC - mit selbstkonstruiertem Mittelpektrum
          sm.Name = "EMSC";
          // EMSC passes the column mean in zum and, as emsc_vector, the first spectrum of the
          // series chosen by param[1], copied point by point over that spectrum's own length.
          sm.Param = series.ElementAt(param[1]).Name;
          for (int i = 0; i < spc.nw; i++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              zum[i] = zum[i] + tspect[j, i];
            }
            zum[i] = zum[i] / spc.ns;
          }
          // Mittelspektrum auslesen
          Spectra meanSpectra = Serie2spc(series.ElementAt(param[1]));
          emsc_vector = new float[meanSpectra.nw];
          for (int l = 0; l < meanSpectra.nw; l++) {

            emsc_vector[l] = meanSpectra.l_spect[0, l];
          }
        } else if (param[0] == 6) {
          sm.Name = "Continuum Removal";
          sm.Param = "";
          zum = null;
        } else if (param[0] == 7) {
          sm.Name = "Normalize";
          sm.Param = "";
          zum = null;
        } else if (param[0] == 8) {
          sm.Name = "Auto-scale";
          sm.Param = "";
          // Auto-scale passes the column mean in zum and the sample standard deviation, with
          // divisor rows − 1, in emsc_vector. Two samples with 1 and 3 give mean 2 and deviation
          // sqrt(2/1) ≈ 1.414; a single row makes the divisor 0.
          for (int l = 0; l < spc.nw; l++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              zum[l] = zum[l] + tspect[j, l];
            }
            zum[l] = zum[l] / spc.ns;
          }
          emsc_vector = new float[spc.nw];
          for (int l = 0; l < spc.nw; l++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              emsc_vector[l] = emsc_vector[l] + ((tspect[j, l] - zum[l]) * (tspect[j, l] - zum[l]));
            }
          }
          for (int l = 0; l < spc.nw; l++) {
            emsc_vector[l] = (float)Math.Sqrt((double)(emsc_vector[l] / (tspect.GetLength(0) - 1)));
          }
        } else if (param[0] == 9) {
          sm.Name = "VSN";
          float[] bestCounts = new float[spc.nw];
          int sampleCount = tspect.GetLength(0);
          int nw = spc.nw;
          var pairs = new List<int[]>();
          // The tolerance is in spectral units, with param[2] counted in millionths: 5000 gives
          // 0.005. A fitted point counts as reproduced when it lies closer than this.
          float changeVSN = (float)(param[2] / 1E6);
          sm.Param = "Tol. " + changeVSN.ToString();
          int samplingDivisor = param[3];
          // 200 / samplingDivisor is integer division and runs first, so samplingDivisor must not be 0. For example,
          // samplingDivisor = 4 and sampleCount = 100 give 50 * 2 = 100 draws of sample pairs.
          for (int i = 0; i < 200 / samplingDivisor * Math.Log10((double)sampleCount); i++) {
            // Each draw uses a fresh generator seeded by the loop index, so the same sample pairs
            // are chosen on every run and the weights are repeatable. Draws that pick the same
            // sample twice are skipped rather than redrawn, so fewer fits than draws can occur.
            Random pairRandom = new Random(i);
            int targetSample = pairRandom.Next(0, sampleCount);
            int inputSample = pairRandom.Next(0, sampleCount);
            if (targetSample != inputSample) {
              OrdinaryLeastSquares ols = new OrdinaryLeastSquares();
              ols.UseIntercept = true;
              // Wavelength pairs per sample pair are 100 / samplingDivisor * log10(nw). For example, samplingDivisor = 4
              // and nw = 1000 give 25 * 3 = 75.
              for (int j = 0; j < 100 / samplingDivisor * Math.Log10((double)nw); j++) {
                // The wavelength seed is (j + 1) * (i + 1), so these choices repeat across runs
                // too. Index pairs with the same product, such as i = 1, j = 2 and i = 2, j = 1,
                // draw the same two wavelengths.
                Random wavelengthRandom = new Random((j + 1) * (i + 1));
                int wavelength1 = wavelengthRandom.Next(0, nw);
                int wavelength2 = wavelengthRandom.Next(0, nw);
                if (wavelength1 != wavelength2) {
                  // With only two points, the regression passes exactly through both, so slope and
                  // intercept map sample inputSample onto targetSample at wavelength1 and wavelength2.
                  double[] target = new double[] { tspect[targetSample, wavelength1], tspect[targetSample, wavelength2] };  //Y
                  double[] input = new double[] { tspect[inputSample, wavelength1], tspect[inputSample, wavelength2] };   //X

                  SimpleLinearRegression pairFit = ols.Learn(input, target);
                  double intercept = pairFit.Intercept;
                  double slope = pairFit.Slope;
                  // withinDelta counts how many data points of targetSample the two-point fit of
                  // inputSample reproduces within changeVSN.
                  int withinDelta = 0;
                  for (int k = 0; k < nw; k++) {
                    if (Math.Abs(k - targetSample) < 5) continue; // only use parts of spectrum which is further apart from targetSample than 5 steps
                    if (Math.Abs(k - inputSample) < 5) continue; // or inputSample
                    double diff = (tspect[targetSample, k] - slope * tspect[inputSample, k] - intercept);
                    if (Math.Abs(diff) < changeVSN) {
                      withinDelta++;
                    }
                  }
                  // Each entry stores the two wavelengths and how many points of targetSample the fitted
                  // line reproduces within the tolerance.
                  pairs.Add(new int[] { wavelength1, wavelength2, withinDelta });
                }
              }
            }
          }
          // bestCounts[j] becomes the largest count of any pair that used j as either wavelength;
          // points never drawn stay 0. For pairs (3, 7, 40) and (3, 9, 55), points 3, 7 and 9 get
          // 55, 40 and 55.
          for (int i = 0; i < pairs.Count; i++) {
            for (int j = 0; j < nw; j++) {
              if (pairs[i][0] == j && pairs[i][2] > bestCounts[j]) bestCounts[j] = pairs[i][2];
              if (pairs[i][1] == j && pairs[i][2] > bestCounts[j]) bestCounts[j] = pairs[i][2];
            }
          }

          float max = 0;
          // Gaps are filled left to right from the already filled left neighbour and the raw right
          // one, so 10, 0, 0, 20 becomes 10, 5, 12.5, 20. The first and last points are neither
          // filled nor included in max.
          for (int i = 1; i < nw - 1; i++) {
            if (bestCounts[i] == 0) bestCounts[i] = (bestCounts[i - 1] + bestCounts[i + 1]) / 2;
            if (bestCounts[i] > max) max = bestCounts[i];
          }
          for (int j = 0; j < nw; j++) {
            // Weights are scaled so the largest interior count becomes 1. If every interior count
            // is 0, max stays 0 and float division yields NaN or infinity. Endpoint counts above
            // max give weights above 1.
            zum[j] = bestCounts[j] / max;
          }
          // In preview mode the weights are painted, the y axis is relabelled, and the method
          // returns before pretreat, so tspect stays unchanged and no step is recorded.
          if (param[1] == 1) {
            float[,] weightsToPlot = new float[1, spc.nw];
            for (int i = 0; i < spc.nw; i++) {
              weightsToPlot[0, i] = zum[i];
            }
            PaintOnCanvas(mySpectraData, weightsToPlot, 1, spc.nw, sw, ew);
            mySpectraData.Model.Axes.ElementAt(1).Title = "weights";
            return;
          }

        }
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        // emsc_vector is not a local, so modes that do not set it pass on whatever an earlier call
        // stored there. zum is null for modes 1, 102, 3, 6 and 7.
        tspect = pretreat(tspect, tspect.GetLength(0), spc.nw, param[0], 0, 0, 0, 0, 0, 0, zum, emsc_vector, spc.nw1);
        // With param[2] = 1, MSC and EMSC return what the correction removed: each value becomes
        // untreated minus corrected, so 0.52 raw and 0.50 corrected leave 0.02.
        if ((param[0] == 4 || param[0] == 5) && param[2] == 1) {
          for (int i = 0; i < spc.nw; i++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              tspect[j, i] = untreated[j, i] - tspect[j, i];
            }
          }
        }
      } else if (kind == 3) {
        // The derivative kinds differ in the fifth argument to pretreat: 1 here, 2 for Norris and
        // 3 for both Savitzky-Golay kinds. The two Savitzky-Golay kinds make identical calls and
        // differ only in their labels.
        sm.Name = "ISI der";
        sm.Param = param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        tspect = pretreat(tspect, tspect.GetLength(0), spc.nw, 0, 1, param[0], param[1], param[2], param[3], 0, null, null, spc.nw1); // due to extending detrending (on the fly) we need to adjust the model accordingly

        // After each derivative call, the current preoffset and postoffset of nmdl are added to
        // the running totals ppreoffset and ppostoffset. The totals therefore grow with every
        // derivative step applied, including each replay.
        nmdl.ppreoffset += nmdl.preoffset; nmdl.ppostoffset += nmdl.postoffset;
      }  // <de> il Norris-Williams Derivative od.2  </de>
      else if (kind == 31) {
        sm.Name = "Norris der";
        sm.Param = param[0] + "," + param[1] + "," + param[2];
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0] + "," + param[1] + "," + param[2];
        tspect = pretreat(tspect, tspect.GetLength(0), spc.nw, 0, 2, param[0], param[1], param[2], 0, 0, null, null, spc.nw1);
        nmdl.ppreoffset += nmdl.preoffset; nmdl.ppostoffset += nmdl.postoffset;
      } // il Savitzky-Golay derivative
      else if (kind == 4) {
        sm.Name = "S-G der";
        sm.Param = param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        tspect = pretreat(tspect, tspect.GetLength(0), spc.nw, 0, 3, param[0], param[1], param[2], param[3], 0, null, null, spc.nw1); // due to extending detrending (on the fly) we need to adjust the model accordingly
        nmdl.ppreoffset += nmdl.preoffset; nmdl.ppostoffset += nmdl.postoffset;
      } // il Savitzky-Golay smoothing coef
      else if (kind == 5) {
        sm.Name = "S-G smooth";
        sm.Param = param[1] + "," + param[2] + "," + param[3];
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        tspect = pretreat(tspect, tspect.GetLength(0), spc.nw, 0, 3, param[0], param[1], param[2], param[3], 0, null, null, spc.nw1); // due to extending detrending (on the fly) we need to adjust the model accordingly
        nmdl.ppreoffset += nmdl.preoffset; nmdl.ppostoffset += nmdl.postoffset;
      } else if (kind == 11) {
        sm.Name = "Add constant";
        // param[0] is in ten-thousandths: 2500 adds 0.25 to every value of every row.
        sm.Param = (param[0] / 10000f).ToString();
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0].ToString();
        for (int j = 0; j < tspect.GetLength(0); j++) {
          for (int i = 0; i < spc.nw; i++) {
            tspect[j, i] = tspect[j, i] + (param[0] / 10000f);
          }
        }
      } else if (kind == 12) {
        sm.Name = "Multiply constant";
        sm.Param = (param[0] / 10000f).ToString();
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = param[0].ToString();
        for (int j = 0; j < tspect.GetLength(0); j++) {
          for (int i = 0; i < spc.nw; i++) {
            // This is evaluated as (value * param[0]) / 10000f, so param[0] = 20000 doubles the
            // data and 5000 halves it.
            tspect[j, i] = tspect[j, i] * param[0] / 10000f;
          }
        }
      } else if (kind == 13) {
        sm.Name = "Add spectrum";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        // A non-negative param[0] takes the reference from the first spectrum of that series.
        // Otherwise a positive param[1] takes it from row param[1] − 1 of tspect itself. With
        // neither, tspect stays unchanged but the step still reaches the recording code.
        if (param[0] > -1) {
          sm.Param = series.ElementAt(param[0]).Name;
          Spectra refSpectra = Serie2spc(series.ElementAt(param[0]));
          // factor stays 1, so the reference is added unscaled.
          float factor = 1f;
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] + (factor * refSpectra.l_spect[0, i]);
            }
          }
        } else if (param[1] > 0) {
          sm.Param = aktiveserie.samples[param[1] - 1].Name;
          // refrow is a separate one-dimensional array filled before the loop, so changing tspect
          // does not alter it. The reference sample itself ends up doubled here, zero after
          // subtraction, squared after multiplication and 1 where nonzero after division.
          float[] refrow = tspect.GetRow(param[1] - 1);
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] + (refrow[i]);
            }
          }
        }

      } else if (kind == 14) {
        sm.Name = "Subtract spectrum";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        if (param[0] > -1) {
          sm.Param = series.ElementAt(param[0]).Name;
          Spectra refSpectra = Serie2spc(series.ElementAt(param[0]));
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] - refSpectra.l_spect[0, i];
            }
          }
        } else if (param[1] > 0) {
          sm.Param = aktiveserie.samples[param[1] - 1].Name;
          float[] refrow = tspect.GetRow(param[1] - 1);
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] - (refrow[i]);
            }
          }
        }

      } else if (kind == 113) {
        sm.Name = "Multiply spectrum";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        if (param[0] > -1) {
          sm.Param = series.ElementAt(param[0]).Name;
          Spectra refSpectra = Serie2spc(series.ElementAt(param[0]));
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] * refSpectra.l_spect[0, i];
            }
          }
          // Only reflectance data multiplied by a counts spectrum relabel the display unit as
          // counts; other unit combinations leave displayyUnit as it was.
          if (aktiveserie.Type == "spectra" && aktiveserie.yUnit == "reflectance" && series.ElementAt(param[0]).Type == "spectra" && series.ElementAt(param[0]).yUnit == "counts") displayyUnit = "counts";

        } else if (param[1] > 0) {
          sm.Param = aktiveserie.samples[param[1] - 1].Name;
          float[] refrow = tspect.GetRow(param[1] - 1);
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] * refrow[i];
            }
          }
          // With a row of the same matrix as reference, the unit follows only the active series:
          // reflectance becomes counts.
          if (aktiveserie.Type == "spectra" && aktiveserie.yUnit == "reflectance") displayyUnit = "counts";
        }

      } else if (kind == 114) {
        sm.Name = "Divide spectrum";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        if (param[0] > -1) {
          sm.Param = series.ElementAt(param[0]).Name;
          Spectra refSpectra = Serie2spc(series.ElementAt(param[0]));
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              // A zero in the reference gives an infinite or NaN value under float division rather
              // than an exception.
              tspect[j, i] = tspect[j, i] / refSpectra.l_spect[0, i];
            }
          }
          // Counts divided by a counts spectrum are relabelled as reflectance; other combinations
          // keep the current display unit.
          if (aktiveserie.Type == "spectra" && aktiveserie.yUnit == "counts" && series.ElementAt(param[0]).Type == "spectra" && series.ElementAt(param[0]).yUnit == "counts") displayyUnit = "reflectance";
        } else if (param[1] > 0) {
          sm.Param = aktiveserie.samples[param[1] - 1].Name;
          float[] refrow = tspect.GetRow(param[1] - 1);
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              tspect[j, i] = tspect[j, i] / refrow[i];
            }
          }
          if (aktiveserie.Type == "spectra" && aktiveserie.yUnit == "counts") displayyUnit = "reflectance";
        }

      } else if (kind == 16) {
        // The unit check runs only for a new step. A replayed step (neuMT false) converts
        // regardless and leaves displayyUnit unchanged.
        if (neuMT && displayyUnit != "absorbance") {
          OnWarning("y units are not in absorbance - Abs");
          return;
        }
        sm.Name = "Abs => R";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        for (int j = 0; j < tspect.GetLength(0); j++) {
          for (int i = 0; i < spc.nw; i++) {
            // R = 10^−A, so A = 2 gives 0.01. Values of 8 or more are set to 1e−8, whose
            // absorbance is 8 again under the reverse conversion.
            if (tspect[j, i] < 8) tspect[j, i] = (float)(1 / Math.Pow(10, tspect[j, i])); else tspect[j, i] = 0.00000001f;
          }
        }
        if (neuMT) displayyUnit = "reflectance";
      } else if (kind == 17) {
        if (neuMT && displayyUnit != "reflectance") {
          OnWarning("y units are not in reflectance - R");
          return;
        }
        sm.Name = "R => Abs";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        for (int j = 0; j < tspect.GetLength(0); j++) {
          for (int i = 0; i < spc.nw; i++) {
            // A = log10(1/R), so R = 0.01 gives 2. Zero or negative reflectance is set to
            // absorbance 8.
            if (tspect[j, i] > 0) tspect[j, i] = (float)Math.Log10(1 / tspect[j, i]); else tspect[j, i] = 8;
          }
        }
        if (neuMT) displayyUnit = "absorbance";
      } else if (kind == 18) {
        sm.Name = "Binning";
        sm.Param = param[1].ToString();
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        // Bins of param[1] points are averaged. The bin count is nw / param[1] rounded down, and
        // leftover points at the end are dropped. For nw = 10 and param[1] = 3, three bins cover
        // points 0–2, 3–5 and 6–8, and point 9 is discarded. param[1] = 0 throws on the integer
        // division.
        float[,] binned = new float[tspect.GetLength(0), tspect.GetLength(1) / param[1]];
        for (int j = 0; j < tspect.GetLength(0); j++) {
          outputRow = new float[tspect.GetLength(1) / param[1]];
          int cut = param[1] / 2;
          for (int l = 0; l < spc.nw - param[1] + 1; l = l + param[1]) {
            float sum = 0;
            for (int k = 0; k < param[1]; k++) {
              sum = sum + tspect[j, k + l];
            }
            outputRow[l / param[1]] = sum / param[1];
          }
          for (int i = 0; i < tspect.GetLength(1) / param[1]; i++) {
            binned[j, i] = outputRow[i];
          }
        }
        // ppw is the x spacing between neighbouring points. With sw = 1000, ew = 1009, nw = 10 and
        // param[1] = 3, ppw = 1, so the painted range becomes 1001.5 to 1008.5 while spc keeps its
        // own range.
        float ppw = (ew - sw) / (spc.nw - 1); // points per wavelength
        sw = sw + param[1] * ppw / 2; ew = ew + ppw - param[1] * ppw / 2;  // binning will shorten the spectra. shorten sw and ew accordingly
        tspect = binned;
      } else if (kind == 19) {
        sm.Name = "Mean center";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] centered = new float[tspect.GetLength(0), tspect.GetLength(1)];
        // Each column has its mean over the rows subtracted, so a column 1, 3 becomes −1, 1.
        for (int l = 0; l < tspect.GetLength(1); l++) {
          Accord.Math.Matrix.SetColumn(centered, l, Accord.Math.Elementwise.Subtract(tspect.GetColumn(l), tspect.GetColumn(l).Sum() / tspect.GetLength(0)));
        }
        tspect = centered;
      } else if (kind == 20) {
        sm.Name = "Auto scale";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] centered = new float[tspect.GetLength(0), tspect.GetLength(1)];
        for (int l = 0; l < tspect.GetLength(1); l++) {
          Accord.Math.Matrix.SetColumn(centered, l, Accord.Math.Elementwise.Subtract(tspect.GetColumn(l), tspect.GetColumn(l).Sum() / tspect.GetLength(0)));
        }
        // sigma is the sample standard deviation of each original column, with divisor rows − 1.
        // It is taken from tspect before any column is overwritten below, so the order of the two
        // loops matters.
        float[,] sigma = new float[1, spc.nw];
        for (int l = 0; l < spc.nw; l++) {
          for (int i = 0; i < tspect.GetLength(0); i++) {
            sigma[0, l] += ((tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))) * (tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))));
          }
          sigma[0, l] = (float)Math.Sqrt((sigma[0, l] / (tspect.GetLength(0) - 1)));
        }
        for (int l = 0; l < centered.GetLength(1); l++) {
          // tspect is rewritten column by column from centered. A constant column (sigma 0)
          // becomes all zeros instead of being divided by zero. A column 1, 3 gives centered
          // values −1, 1, sigma 1.414 and results −0.707, 0.707.
          if (Math.Abs(sigma[0, l]) != 0) Accord.Math.Matrix.SetColumn(tspect, l, Accord.Math.Elementwise.Divide(centered.GetColumn(l), sigma[0, l]));
          else Accord.Math.Matrix.SetColumn(tspect, l, new float[tspect.GetLength(0)]);
        }
      } else if (kind == 21) {
        sm.Name = "Pareto scaling";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] scaled = new float[tspect.GetLength(0), tspect.GetLength(1)];
        float[,] sigma = new float[1, spc.nw];
        for (int l = 0; l < spc.nw; l++) {
          for (int i = 0; i < tspect.GetLength(0); i++) {
            sigma[0, l] += ((tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))) * (tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))));
          }
          // Pareto divides each uncentred column by the square root of its standard deviation: a
          // variance of 16 gives a deviation of 4 and a divisor of 2.
          sigma[0, l] = (float)Math.Sqrt(Math.Sqrt(sigma[0, l] / (tspect.GetLength(0) - 1)));
        }
        for (int l = 0; l < tspect.GetLength(1); l++) {
          if (sigma[0, l] > 0) Accord.Math.Matrix.SetColumn(scaled, l, Accord.Math.Elementwise.Divide(tspect.GetColumn(l), sigma[0, l]));
          else Accord.Math.Matrix.SetColumn(scaled, l, new float[tspect.GetLength(0)]);
        }
        tspect = scaled;
      } else if (kind == 22) {
        sm.Name = "Poisson scaling";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] scaled = new float[tspect.GetLength(0), tspect.GetLength(1)];
        for (int l = 0; l < tspect.GetLength(1); l++) {
          // The divisor is the square root of the column mean. A zero or negative mean makes it 0
          // or NaN, which fails the test and yields a zero column.
          float sigma = (float)Math.Sqrt(tspect.GetColumn(l).Sum() / tspect.GetLength(0));
          if (sigma > 0) Accord.Math.Matrix.SetColumn(scaled, l, Accord.Math.Elementwise.Divide(tspect.GetColumn(l), sigma));
          else Accord.Math.Matrix.SetColumn(scaled, l, new float[tspect.GetLength(0)]);
        }
        tspect = scaled;
      } else if (kind == 23) {
        sm.Name = "Variance scaling";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] scaled = new float[tspect.GetLength(0), tspect.GetLength(1)];
        float[,] sigma = new float[1, spc.nw];
        for (int l = 0; l < spc.nw; l++) {
          for (int i = 0; i < tspect.GetLength(0); i++) {
            sigma[0, l] += ((tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))) * (tspect[i, l] - (tspect.GetColumn(l).Sum() / tspect.GetLength(0))));
          }
          sigma[0, l] = (float)Math.Sqrt((sigma[0, l] / (tspect.GetLength(0) - 1)));
        }
        for (int l = 0; l < tspect.GetLength(1); l++) {
          // This works like the Pareto branch but divides by the plain standard deviation, again
          // without centring.
          if (sigma[0, l] > 0) Accord.Math.Matrix.SetColumn(scaled, l, Accord.Math.Elementwise.Divide(tspect.GetColumn(l), sigma[0, l]));
          else Accord.Math.Matrix.SetColumn(scaled, l, new float[tspect.GetLength(0)]);
        }
        tspect = scaled;
      } else if (kind == 24) {
        sm.Name = "Normalization";
        sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
        sm.Data = "";
        float[,] normalized = new float[tspect.GetLength(0), tspect.GetLength(1)];
        for (int l = 0; l < tspect.GetLength(0); l++) {
          float sumXsq = 0;
          for (int i = 0; i < spc.nw; i++) {
            sumXsq = sumXsq + (tspect[l, i] * tspect[l, i]);
          }
          for (int i = 0; i < spc.nw; i++) {
            // Each row is centred on its own mean but divided by the root of the sum of squares of
            // the uncentred row. Row 3, 4 gives sum 25, mean 3.5 and results −0.1, 0.1; an
            // all-zero row gives 0/0, which is NaN.
            normalized[l, i] = normalized[l, i] + (tspect[l, i] - tspect.GetRow(l).Sum() / tspect.GetLength(1)) / (float)Math.Sqrt(sumXsq);
          }
        }
        tspect = normalized;
      } else {
        if (kind == 41) {
          // Kinds 41 to 44 paint a summary and return before recording, leaving tspect holding the
          // summary rows. A following step in the same list then acts on those rows unless tspect
          // is reloaded.
          if (param[0] == 1) {
            // <de> Mittelpektrum über alle Spektren berechnen => Label setzen </de>
            float[,] means = new float[1, spc.nw];
            for (int j = 0; j < spc.nw; j++) {
              for (int i = 0; i < tspect.GetLength(0); i++) {
                means[0, j] = means[0, j] + tspect[i, j];
              }
              means[0, j] = means[0, j] / tspect.GetLength(0);
            }
            PaintOnCanvas(mySpectraData, means, 1, spc.nw, spc.sw, spc.ew, "Mean spectrum");
            tspect = new float[1, spc.nw];
            for (int j = 0; j < spc.nw; j++) {
              tspect[0, j] = means[0, j];
            }
            return;
          } else {
                   // wenn substance, temperature, date, etc. als mittel angefordert werden kann dann ist es nur ein Spektrum => Label setzen
            int constitnr = 0;
            // For grouping by constituent, constitnr becomes param[1] only if that index names a
            // categorical constituent. Otherwise it stays 0 and the first constituent's lab values
            // are used.
            if (param[0] == 6) {
              List<int> categoricalIndices = new List<int>();
              for (int j = 0; j < aktiveserie.Nc; j++) {
                if (aktiveserie.constituents[j].Categorical) categoricalIndices.Add(j);
              }

              for (int j = 0; j < categoricalIndices.Count; j++) {
                if (categoricalIndices[j] == param[1]) constitnr = categoricalIndices[j];
              }


            }
            // names collects the distinct keys of the chosen property: 2 name, 3 short date (so
            // samples of one day share a group), 4 Code, 5 Sn, 6 lab value. Rows of tspect are
            // matched to samples of the active series by position, so both must be in the same
            // order. Any other param[0] gives no keys and a matrix with no rows.
            HashSet<string> names = new HashSet<string>();
            for (int l = 0; l < tspect.GetLength(0); l++) {
              if (param[0] == 2) names.Add(aktiveserie.samples.ElementAt(l).Name);
              else if (param[0] == 3) names.Add(aktiveserie.samples.ElementAt(l).Datetime.ToShortDateString());
              else if (param[0] == 4) names.Add(aktiveserie.samples.ElementAt(l).Code);
              else if (param[0] == 5) names.Add(aktiveserie.samples.ElementAt(l).Sn);
              else if (param[0] == 6) names.Add(aktiveserie.samples.ElementAt(l).Lab[constitnr].ToString());
            }
            float[,] means = new float[names.Count, spc.nw];
            int[] groupCounts = new int[names.Count];
            for (int k = 0; k < names.Count; k++) {
              for (int l = 0; l < tspect.GetLength(0); l++) {
                if ((param[0] == 2 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Name) ||
                    (param[0] == 3 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Datetime.ToShortDateString()) ||
                    (param[0] == 4 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Code) ||
                    (param[0] == 5 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Sn) ||
                    (param[0] == 6 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Lab[constitnr].ToString())
                    ) {
                  for (int i = 0; i < spc.nw; i++) {
                    means[k, i] = means[k, i] + tspect[l, i];
                  }
                  groupCounts[k]++;
                }
              }
              for (int i = 0; i < spc.nw; i++) {
                // Every key came from at least one sample, so groupCounts[k] is never 0 at this
                // point.
                means[k, i] = means[k, i] / groupCounts[k];
              }
            }
            tspect = means;
            PaintOnCanvas(mySpectraData, tspect, names.Count, spc.nw, spc.sw, spc.ew, "Mean spectra");
            return;

          }
        }
        else if (kind == 42) {
          // At least two spectra are needed because the deviation divides by count − 1.
          if (spc.ns == 1) { OnWarning("No standard deviation for 1 spectrum"); return; }
          if (param[0] == 1) {
            // <de> Standardabweichung über alle Spektren berechnen => Label setzen </de>
            float[,] means = new float[1, spc.nw];
            float[,] stdDevs = new float[1, spc.nw];
            for (int j = 0; j < spc.nw; j++) {
              for (int i = 0; i < tspect.GetLength(0); i++) {
                means[0, j] = means[0, j] + tspect[i, j];
              }
              means[0, j] = means[0, j] / tspect.GetLength(0);
            }
            for (int j = 0; j < spc.nw; j++) {
              for (int i = 0; i < tspect.GetLength(0); i++) {
                stdDevs[0, j] = stdDevs[0, j] + ((tspect[i, j] - means[0, j]) * (tspect[i, j] - means[0, j]));
              }
              stdDevs[0, j] = (float)Math.Sqrt(stdDevs[0, j] / (tspect.GetLength(0) - 1));
            }
            PaintOnCanvas(mySpectraData, stdDevs, 1, spc.nw, spc.sw, spc.ew, "SD of absorbance values");

            tspect = new float[1, spc.nw];
            for (int j = 0; j < spc.nw; j++) {
              tspect[0, j] = stdDevs[0, j];
            }
            return;
          } else { // wenn substance, temperature, date, etc. als mittel angefordert werden kann dann ist es nur ein Spektrum => Label setzen
            int constitnr = 0;
            if (param[0] == 6) {
              List<int> categoricalIndices = new List<int>();
              for (int j = 0; j < aktiveserie.Nc; j++) {
                if (aktiveserie.constituents[j].Categorical) categoricalIndices.Add(j);
              }

              for (int j = 0; j < categoricalIndices.Count; j++) {
                if (categoricalIndices[j] == param[1]) constitnr = categoricalIndices[j];
              }
            }
            HashSet<string> names = new HashSet<string>();
            for (int k = 0; k < tspect.GetLength(0); k++) {
              if (param[0] == 2) names.Add(aktiveserie.samples.ElementAt(k).Name);
              else if (param[0] == 3) names.Add(aktiveserie.samples.ElementAt(k).Datetime.ToShortDateString());
              else if (param[0] == 4) names.Add(aktiveserie.samples.ElementAt(k).Code);
              else if (param[0] == 5) names.Add(aktiveserie.samples.ElementAt(k).Sn);
              else if (param[0] == 6) names.Add(aktiveserie.samples.ElementAt(k).Lab[constitnr].ToString());
            }
            float[,] means = new float[names.Count, spc.nw];
            int[] groupCounts = new int[names.Count];
            float[,] stdDevs = new float[names.Count, spc.nw];
            for (int k = 0; k < names.Count; k++) {
              for (int l = 0; l < tspect.GetLength(0); l++) {
                if ((param[0] == 2 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Name) ||
                    (param[0] == 3 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Datetime.ToShortDateString()) ||
                    (param[0] == 4 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Code) ||
                    (param[0] == 5 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Sn) ||
                    (param[0] == 6 && names.ElementAt(k) == aktiveserie.samples.ElementAt(l).Lab[constitnr].ToString())
                    ) {
                  for (int i = 0; i < spc.nw; i++) {
                    means[k, i] = means[k, i] + tspect[l, i];
                  }
                  groupCounts[k]++;
                }
              }
              for (int i = 0; i < spc.nw; i++) {
                means[k, i] = means[k, i] / groupCounts[k];
              }
              // SD berechnen
              for (int i = 0; i < tspect.GetLength(0); i++) {
                if ((param[0] == 2 && names.ElementAt(k) == aktiveserie.samples.ElementAt(i).Name) ||
                    (param[0] == 3 && names.ElementAt(k) == aktiveserie.samples.ElementAt(i).Datetime.ToShortDateString()) ||
                    (param[0] == 4 && names.ElementAt(k) == aktiveserie.samples.ElementAt(i).Code) ||
                    (param[0] == 5 && names.ElementAt(k) == aktiveserie.samples.ElementAt(i).Sn) ||
                    (param[0] == 6 && names.ElementAt(k) == aktiveserie.samples.ElementAt(i).Lab[constitnr].ToString())
                    ) {
                  for (int j = 0; j < spc.nw; j++) {
                    stdDevs[k, j] = stdDevs[k, j] + ((tspect[i, j] - means[k, j]) * (tspect[i, j] - means[k, j]));
                  }
                }
              }
              // A group with a single sample keeps its sum of squared deviations, which is 0,
              // instead of dividing by zero. Groups of sizes 3 and 1 thus give one real deviation
              // row and one zero row.
              if (groupCounts[k] > 1) for (int j = 0; j < spc.nw; j++) {
                  stdDevs[k, j] = (float)Math.Sqrt(stdDevs[k, j] / (groupCounts[k] - 1));
                }
            }
            tspect = stdDevs;
            PaintOnCanvas(mySpectraData, tspect, names.Count, spc.nw, spc.sw, spc.ew, "SD spectra");
            return;
          }
        }
        else if (kind == 43) {
          // Row 0 holds the per-point minimum and row 1 the maximum. The ±1,000,000 starting
          // values are replaced by the first data value whenever the data lie within that span.
          if (spc.ns < 3) { OnWarning("No min, max for less than 3 spectra"); return; }
          float[,] minMax = new float[2, spc.nw];
          for (int j = 0; j < spc.nw; j++) {
            minMax[0, j] = 1000000;
            minMax[1, j] = -1000000;
            for (int i = 0; i < tspect.GetLength(0); i++) {
              if (tspect[i, j] < minMax[0, j]) minMax[0, j] = tspect[i, j];
              if (tspect[i, j] > minMax[1, j]) minMax[1, j] = tspect[i, j];
            }
          }
          PaintOnCanvas(mySpectraData, minMax, 2, spc.nw, spc.sw, spc.ew, "min and max of abosption values");
          tspect = new float[2, spc.nw];
          for (int j = 0; j < spc.nw; j++) {
            tspect[0, j] = minMax[0, j];
            tspect[1, j] = minMax[1, j];
          }
          return;
        }
        else if (kind == 44) { // Calculate coefficient of determination (r²) of a wavelength with reference values (y_act of Serie from dropdown list)
          // This computes r² per data point between column param[0] of spc.l_lab and the spectral
          // values at that point. The resulting single row replaces tspect.
          if (spc.ns < 4) { OnWarning("No correlation for less than 4 spectra"); return; }
          float[,] rSquared = new float[1, spc.nw];
          double[] labValues = new double[tspect.GetLength(0)];
          for (int i = 0; i < tspect.GetLength(0); i++) {
            labValues[i] = spc.l_lab[i, param[0]];
          }
          for (int i = 0; i < spc.nw; i++) {
            float[] wavelengthValues = new float[tspect.GetLength(0)];
            for (int j = 0; j < tspect.GetLength(0); j++) {
              wavelengthValues[j] = tspect[j, i];
            }
            rSquared[0, i] = (float)Math.Pow(Correlation(labValues, wavelengthValues), 2);
          }
          PaintOnCanvas(mySpectraData, rSquared, 1, spc.nw, spc.sw, spc.ew, "coefficient of determination");
          tspect = new float[1, spc.nw];
          for (int j = 0; j < spc.nw; j++) {
            tspect[0, j] = rSquared[0, j];
          }
          return;
        }
        else if (kind == 45) {
          sm.Name = "add Noise";
          sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
          sm.Data = "";
          float[,] noisy = new float[tspect.GetLength(0), tspect.GetLength(1)];
          var random = new Random();
          for (int j = 0; j < tspect.GetLength(0); j++) {
            for (int i = 0; i < spc.nw; i++) {
              // random.Next(−1000, 1000) returns −1000 to 999, multiplied by param[0] / 1e9, so
              // param[0] = 1000 adds at most ±0.001. The generator is unseeded, so each call gives
              // different noise. param[0] must stay under about 2.1 million for the int product to
              // fit.
              noisy[j, i] = noisy[j, i] + (tspect[j, i] + (float)(random.Next(-1000, 1000) * param[0] / 1E9));
            }
          }
          tspect = noisy;
        }
        else if (kind == 46) {
          sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
          sm.Data = "";
          if (param[0] == 0) {
            sm.Name = "remove detector change";
            // param[0] = 0 clears the second detector segment so the spectrum is handled as one
            // segment. Only the fields of spc change; tspect is untouched.
            spc.nw1 = 0;
            spc.ew1 = 0;
            spc.ew2 = 0;
            spc.sw2 = 0;
            spc.numseg = 1;
          } else if (param[0] > 0) {
            sm.Name = "set detector change";
            sm.Param = "at dp: " + param[0];
            spc.nw1 = param[0];
            // A positive param[0] splits after that many points. With sw = 1000, wi = 2 and
            // param[0] = 50, the first segment ends at 1098 and the second starts at 1100 and runs
            // to ew.
            spc.ew1 = spc.sw + spc.wi * (param[0] - 1);
            spc.ew2 = spc.ew;
            spc.sw2 = spc.sw + spc.wi * param[0];
            spc.numseg = 2;
          } else if (param[0] < 0) { //remove a datapoint for detector change
            sm.Name = "remove detector change";
            // A negative param[0] names the data point jumpPoint where the jump sits. The formulas read
            // from jumpPoint - 3 to jumpPoint + 2, so jumpPoint must lie within those bounds.
            int jumpPoint = -1 * param[0];
            sm.Param = "at dp: " + jumpPoint;
            spc.nw1 = param[0];
            spc.nw1 = 0;
            spc.ew1 = 0;
            spc.ew2 = 0;
            spc.sw2 = 0;
            spc.numseg = 1;
            for (int j = 0; j < aktiveserie.Ns; j++) {
              // calculate the 2nd derivative
              float halfStep = (aktiveserie.samples[j].Spect[jumpPoint] - aktiveserie.samples[j].Spect[jumpPoint - 1]) / 2;
              // mittel is the step at jumpPoint minus the mean of the two neighbouring steps, i.e.
              // the jump beyond the local slope. With neighbouring steps of 1 and a step of 5,
              // mittel = 5 − 0.5 − 0.5 = 4, and lifting the points below by 4 leaves a step of 1.
              float mittel = (aktiveserie.samples[j].Spect[jumpPoint] - aktiveserie.samples[j].Spect[jumpPoint - 1]) - (aktiveserie.samples[j].Spect[jumpPoint + 1] - aktiveserie.samples[j].Spect[jumpPoint]) / 2 - (aktiveserie.samples[j].Spect[jumpPoint - 1] - aktiveserie.samples[j].Spect[jumpPoint - 2]) / 2;
              float curvatureCorrectedStep = (aktiveserie.samples[j].Spect[jumpPoint] - aktiveserie.samples[j].Spect[jumpPoint - 1]) - (aktiveserie.samples[j].Spect[jumpPoint + 1] - aktiveserie.samples[j].Spect[jumpPoint]) / 2 - (aktiveserie.samples[j].Spect[jumpPoint - 1] - aktiveserie.samples[j].Spect[jumpPoint - 2]) / 2 - (aktiveserie.samples[j].Spect[jumpPoint + 2] - 2 * aktiveserie.samples[j].Spect[jumpPoint + 1] + aktiveserie.samples[j].Spect[jumpPoint + 1]) / 6 + (aktiveserie.samples[j].Spect[jumpPoint - 1] - 2 * aktiveserie.samples[j].Spect[jumpPoint - 2] + aktiveserie.samples[j].Spect[jumpPoint - 3]) / 6;

              // halfStep and curvatureCorrectedStep are only written to the console; mittel alone
              // is applied to tspect.
              Console.WriteLine(j + " " + halfStep + " \t" + mittel + " \t" + curvatureCorrectedStep);
              // Every point below jumpPoint is shifted by the jump estimate. That estimate is taken from
              // the stored sample spectra, not from tspect, and one row is shifted per sample of
              // the active series.
              for (int i = 0; i < jumpPoint; i++) {
                tspect[j, i] = tspect[j, i] + mittel;
              }
            }
          }
        }
        else if (kind == 32) {
          // <de> EPO http://www.eigenvector.com/Docs/Wise_files/Analytica_Chimica_Acta.pdf </de>
          float[,] untreated = new float[tspect.GetLength(0), tspect.GetLength(1)];
          // This snapshot is used when param[3] = 1 to return the removed part instead of the
          // corrected spectra.
          for (int i = 0; i < spc.nw; i++) {
            for (int j = 0; j < tspect.GetLength(0); j++) {
              untreated[j, i] = tspect[j, i];
            }
          }
          // Any exception inside the try is logged and shown. Execution then continues to the
          // recording code after the branches, with tspect as far as it got.
          try {
            sm.Name = "EPO";
            sm.Data = 2 + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
            int numfactors = param[1];
            int classnr = param[2];
            // alpha is param[0] in thousandths and scales how much of the modelled variation is
            // subtracted: 1000 gives 1 and 500 gives 0.5.
            float alpha = (float)param[0] / 1000;
            // The model is built from series param[2], not from tspect. Because Pd is Nw by Nw of
            // that series, its Nw must equal the column count of tspect.
            Serie serie = series.ElementAt(param[2]);

            sm.Data = numfactors.ToString();
            double[,] Xc = new double[serie.Ns, serie.Nw];
            double[][] input = new double[serie.Ns][];
            double[][] output = new double[serie.Ns][];
            float[,] V = new float[serie.Nw, serie.Nw];
            double[] vec = new double[serie.Nw];
            // V ends as the identity of size Nw; the outer loop only repeats the same diagonal
            // writes.
            for (int i = 0; i < serie.Ns; i++) {
              for (int j = 0; j < serie.Nw; j++) {
                V[j, j] = 1;
              }   //precrussor of V
            }
            HashSet<string> names = new HashSet<string>();// saves all labeles of a class
            for (int i = 0; i < series[param[2]].samples.Count; i++) {
              names.Add(series.ElementAt(param[2]).samples.ElementAt(i).Name);
            }
            // Samples sharing a Name form a class, and each sample's row in Xc and input is its
            // spectrum minus its class mean, so only within-class variation remains. Every sample
            // belongs to some class, so every row of input is filled. Two replicates at 0.4 and
            // 0.6 give residuals −0.1 and 0.1.
            for (int i = 0; i < names.Count; i++) {
              double[] Mean0 = new double[serie.Nw];
              int replicates = 0;
              for (int j = 0; j < serie.Ns; j++) {
                if (names.ElementAt(i) == series.ElementAt(param[2]).samples.ElementAt(j).Name) {
                  for (int k = 0; k < serie.Nw; k++) {
                    Mean0[k] += series[param[2]].samples[j].Spect[k];
                  }
                  replicates++;
                }
              }
              for (int k = 0; k < serie.Nw; k++) {
                Mean0[k] = Mean0[k] / replicates;
              }
              for (int j = 0; j < serie.Ns; j++) {
                if (names.ElementAt(i) == series.ElementAt(param[2]).samples.ElementAt(j).Name) {
                  input[j] = new double[serie.Nw];
                  output[j] = new double[1];
                  output[j][0] = 0;
                  for (int k = 0; k < serie.Nw; k++) {
                    Xc[j, k] = series.ElementAt(param[2]).samples.ElementAt(j).Spect[k] - Mean0[k];
                    input[j][k] = series.ElementAt(param[2]).samples.ElementAt(j).Spect[k] - Mean0[k];
                  }
                }
              }
            }
            double[,] K = Matrix.TransposeAndDot(Xc, Xc);
            float[,] Pm = new float[numfactors, serie.Nw];
            bool SVDok = false;
            // The PLS model is given all-zero responses and numfactors components. Its first
            // numfactors loading columns become the rows of Pm.
            PLShome pls = new PLShome(input, output, numfactors, 1);
            for (int i = 0; i < numfactors; i++) {
              for (int j = 0; j < serie.Nw; j++) {
                Pm[i, j] = (float)pls.Loadings[j, i];
              }
            }

            // After the transpose Pm is Nw by numfactors, Pt = Pm·Pmᵀ is Nw by Nw, and Pd = V −
            // alpha·Pt. Multiplying tspect by Pd therefore subtracts alpha·tspect·Pt from the
            // spectra.
            Pm = Matrix.Transpose(Pm);
            float[,] Pt = Matrix.DotWithTransposed(Pm, Pm);
            float[,] Pd = Accord.Math.Elementwise.Subtract(V, Accord.Math.Elementwise.Multiply(Pt, alpha));
            tspect = Matrix.Dot(tspect, Pd);

            // The loadings, alpha and the current step list are stored in sc. Its pretreatments
            // list holds the steps already in mySMList, numbered from 1; the EPO step itself is
            // not yet in the list at this point.
            sc = new SCModel();
            sc.V = Pm;
            sc.Factor = alpha;
            sc.Type = "EPO";
            sc.Description = "created from sample set '" + serie.Name + "' with " + numfactors + " factors";
            sc.Ns = series[param[2]].Ns;
            sc.Nw = spc.nw;
            sc.Sw = spc.sw;
            sc.Ew = spc.ew;
            sc.Factors = numfactors;
            sc.Source = series[param[2]].Name;
            sc.xUnit = series[param[2]].xUnit;
            sc.yUnit = series[param[2]].yUnit;
            sc.Alligator_version = version;
            sc.Mn = series[param[2]].Mn;
            sc.Created = DateTime.Now;
            for (int i = 0; i < mySMList.Items.Count; i++) sc.pretreatments.Add(new SCPretreatment(i + 1, (mySMList.Items[i] as SpectralMath).Name, (mySMList.Items[i] as SpectralMath).Data));
            // param[3] = 1 returns the removed part, untreated minus corrected. param[3] = 2
            // paints Pd as a 2D map and returns before recording, although tspect already holds
            // the corrected data.
            if (param[3] == 1) {
              for (int i = 0; i < spc.nw; i++) {
                for (int j = 0; j < tspect.GetLength(0); j++) {
                  tspect[j, i] = untreated[j, i] - tspect[j, i];
                }
              }
            } else if (param[3] == 2) {
              Paint2DCorrelation(mySpectraData, Pd, spc.nw, spc.sw, spc.ew);
              return;
            }
          } catch (Exception ex) { string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage); MessageBox.Show(ex.Message + ex.StackTrace); }
        } else if (kind == 33) {
          // <de> NAS </de>
          float[,] untreated = new float[tspect.GetLength(0), tspect.GetLength(1)];
          for (int i = 0; i < spc.nw; i++) { for (int j = 0; j < tspect.GetLength(0); j++) { untreated[j, i] = tspect[j, i]; } }
          try {
            sm.Name = "Net analyte signal";
            sm.Data = 2 + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
            int nofactors = param[1];
            int classnr = param[2];

            sm.Data = nofactors.ToString();
            double[,] Mj = new double[spc.ns, 1];
            double[,] I = new double[spc.ns, spc.ns]; //ns*1  ns*1=ns*ns  ns*ns*ns*1=ns*1
            for (int i = 0; i < spc.ns; i++) {
              Mj[i, 0] = spc.l_lab[i, classnr];
              I[i, i] = 1;
            }
            double[,] mtm = Matrix.DotWithTransposed(Mj, Mj);
            double[,] mmt = Matrix.TransposeAndDot(Mj, Mj);
            // Mj is lab column classnr, and div = Mj·Mjᵀ / (Mjᵀ·Mj) projects onto it. For Mj = (1,
            // 2), Mjᵀ·Mj = 5 and div = [[0.2, 0.4], [0.4, 0.8]]. I − div leaves in projected only
            // the variation orthogonal to the lab values.
            double[,] div = Accord.Math.Elementwise.Divide(Matrix.DotWithTransposed(Mj, Mj), Matrix.TransposeAndDot(Mj, Mj)[0, 0]);
            double[,] projected = Matrix.Dot(Accord.Math.Elementwise.Subtract(I, div), tspect);

            // A centred PCA of projected gives nofactors component vectors Vf. Pd = I − Vfᵀ·Vf,
            // and tspect·Pd removes the part of each spectrum lying in their span.
            PrincipalComponentAnalysis pc = new PrincipalComponentAnalysis(PrincipalComponentMethod.Center);
            pc.NumberOfOutputs = nofactors;
            pc.Method = PrincipalComponentMethod.Center;
            double[][] input = new double[projected.GetLength(0)][];
            for (int i = 0; i < projected.GetLength(0); i++) {
              input[i] = new double[projected.GetLength(1)];
              for (int j = 0; j < spc.nw; j++) {
                input[i][j] = projected[i, j];
              }
            }
            pc.Learn(input);
            float[,] I1 = new float[spc.nw, spc.nw];
            for (int i = 0; i < spc.nw; i++) { I1[i, i] = 1; }
            float[,] Vf = new float[nofactors, spc.nw];
            for (int i = 0; i < nofactors; i++) { for (int j = 0; j < spc.nw; j++) { Vf[i, j] = (float)pc.ComponentVectors[i][j]; } }
            float[,] Pd = Accord.Math.Elementwise.Subtract(I1, Matrix.TransposeAndDot(Vf, Vf));
            tspect = Matrix.Dot(tspect, Pd);

            // As in the EPO branch, sc stores the components, here with factor 1, and param[3]
            // selects the removed part or a 2D view of Pd.
            sc = new SCModel();
            sc.V = Vf;
            sc.Factor = 1;
            sc.Type = "NAS";
            sc.Description = "created from sample set '" + aktiveserie.Name + "' for constituent " + aktiveserie.constituents[classnr].Name + " with " + nofactors + " factors";
            sc.Ns = aktiveserie.Ns;
            sc.Nw = spc.nw;
            sc.Sw = spc.sw;
            sc.Ew = spc.ew;
            sc.Factors = nofactors;
            sc.Source = aktiveserie.Name;
            sc.xUnit = aktiveserie.xUnit;
            sc.yUnit = aktiveserie.yUnit;
            sc.Alligator_version = version;
            sc.Mn = aktiveserie.Mn;
            sc.Created = DateTime.Now;
            for (int i = 0; i < mySMList.Items.Count; i++) sc.pretreatments.Add(new SCPretreatment(i + 1, (mySMList.Items[i] as SpectralMath).Name, (mySMList.Items[i] as SpectralMath).Data));
            if (param[3] == 1) {
              for (int i = 0; i < spc.nw; i++) {
                for (int j = 0; j < tspect.GetLength(0); j++) {
                  tspect[j, i] = untreated[j, i] - tspect[j, i];
                }
              }
            } else if (param[3] == 2) {
              Paint2DCorrelation(mySpectraData, Pd, spc.nw, spc.sw, spc.ew);
              return;
            }
          } catch (Exception ex) { string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage); MessageBox.Show(ex.Message + ex.StackTrace); }
        } else if (kind == 34) {
          // <de> Orthogonal SC </de>
          float[,] untreated = new float[tspect.GetLength(0), tspect.GetLength(1)];
          for (int i = 0; i < spc.nw; i++) { for (int j = 0; j < tspect.GetLength(0); j++) { untreated[j, i] = tspect[j, i]; } }
          try {
            sm.Name = "Orthogonal SC";
            sm.Data = 2 + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];
            int nofactors = param[1];
            int classnr = param[2];

            sm.Data = nofactors.ToString();
            double[,] Mj = new double[spc.ns, 1];
            double[,] I = new double[spc.nw, spc.nw];
            for (int i = 0; i < spc.ns; i++) {
              Mj[i, 0] = spc.l_lab[i, classnr];
            }
            for (int i = 0; i < spc.nw; i++) {
              I[i, i] = 1;
            }
            // With w = tspectᵀ·Mj (Nw by 1), the inverted product is 1 by 1, so mtm = w·wᵀ /
            // (wᵀ·w) projects onto w. mtma = I − mtm, and SCB = tspect·mtma keeps only the
            // spectral variation orthogonal to w.
            double[,] mtm = Matrix.Dot(Matrix.Dot(Matrix.TransposeAndDot(tspect, Mj), Matrix.Inverse(Matrix.Dot(Matrix.TransposeAndDot(Mj, tspect), Matrix.TransposeAndDot(tspect, Mj)))), Matrix.TransposeAndDot(Mj, tspect));
            double[,] mtma = Accord.Math.Elementwise.Subtract(I, Matrix.Dot(Matrix.Dot(Matrix.TransposeAndDot(tspect, Mj), Matrix.Inverse(Matrix.Dot(Matrix.TransposeAndDot(Mj, tspect), Matrix.TransposeAndDot(tspect, Mj)))), Matrix.TransposeAndDot(Mj, tspect)));
            double[,] SCB = Matrix.Dot(tspect, mtma);
            double[,] NN = Matrix.DotWithTransposed(SCB, SCB);
            // NN = SCB·SCBᵀ is ns by ns. Its decomposition yields nofactors left vectors, each
            // scaled by the square root of the matching Eigenvalues entry to form the score
            // columns of U.
            SVDhome svdhome = new SVDhome(NN, nofactors, true);
            double[,] V_1 = new double[nofactors, spc.nw];
            double[,] U = new double[spc.ns, nofactors];
            double[,] p = new double[nofactors, spc.nw];
            for (int numsv = 0; numsv < nofactors; numsv++) {
              double[] dummyU1 = Accord.Math.Elementwise.Multiply(svdhome.LeftSingularVectors[numsv], Math.Sqrt(svdhome.Eigenvalues[numsv]));
              for (int i = 0; i < spc.ns; i++) {
                U[i, numsv] = dummyU1[i];
              }
            }
            // p = tspectᵀ·U, divided per factor by the eigenvalue, gives loadings. matt = tspect −
            // U·pᵀ removes the score-loading part from the original data, not from SCB. This
            // branch stores no model in sc.
            p = Matrix.TransposeAndDot(tspect, U);
            for (int numsv = 0; numsv < nofactors; numsv++) {
              for (int i = 0; i < spc.nw; i++) { p[i, numsv] = p[i, numsv] / svdhome.Eigenvalues[numsv]; }
            }
            double[,] matt = Accord.Math.Elementwise.Subtract(tspect, Matrix.Dot(U, Matrix.Transpose(p)));
            if (param[3] == 1) {
              for (int i = 0; i < spc.nw; i++) { for (int j = 0; j < tspect.GetLength(0); j++) { tspect[j, i] = untreated[j, i] - (float)matt[j, i]; } }
            } else {
              for (int i = 0; i < spc.nw; i++) { for (int j = 0; j < tspect.GetLength(0); j++) { tspect[j, i] = (float)matt[j, i]; } }

            }
          } catch (Exception ex) { string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage); MessageBox.Show(ex.Message + ex.StackTrace); }
        }
        else if (kind > 100 && kind < 111) {
          // run a user defined script for pretreatments. Which will have additional parameters
          try {
            // This branch needs a path ending in ".r" in any case and an R engine. The data reach
            // R as nsamples, range (Sw, Ew, Nw) and a data frame samples with names s1, s2, … and
            // one NIR matrix row per spectrum.
            if (script.ToLower().EndsWith(".r") && Rengine != null) {
              string res = ""; float d = (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1);
              Rengine.Evaluate("nsamples <- " + tspect.GetLength(0));
              Rengine.Evaluate("range <- c(" + aktiveserie.Sw + "," + aktiveserie.Ew + "," + aktiveserie.Nw + ")");
              Rengine.Evaluate("samples <- data.frame()");
              for (int y = 0; y < tspect.GetLength(0); y++) {
                res = "";
                for (int x = 0; x < tspect.GetLength(1); x++) {
                  // float ToString uses the current culture, so decimal commas are turned into
                  // dots for R. The trailing ", " is cut off before use.
                  res = res + (tspect[y, x].ToString() + "").Replace(",", ".") + ", ";
                }
                // Row names rely on R's precedence, where ":" binds before "*". With Sw = 1000, Ew
                // = 1010 and Nw = 6, d = 2 and 500:505*2 gives 1000, 1002, …, 1010.
                Rengine.Evaluate("samp <- data.frame(name = 's" + (y + 1) + "', NIR = I(t(data.frame(a = c(" + res.Substring(0, res.Length - 2) + "), row.names = c(" + (aktiveserie.Sw / d) + ":" + (aktiveserie.Ew / d) + "*" + d + ")))), row.names = NULL )");
                Rengine.Evaluate("samples <- rbind(samples,samp)");
              }
              Rengine.SetSymbol("xunit", Rengine.CreateCharacter(aktiveserie.xUnit ?? ""));
              Rengine.SetSymbol("yunit", Rengine.CreateCharacter(aktiveserie.yUnit ?? ""));
              Console.WriteLine("R answers:");
              NumericVector parameters = null;
              string[] ask = null;
              Console.WriteLine("Run script:");
              // A missing file shows a message and returns before anything is recorded.
              if (!File.Exists(script.Replace("\\", "/"))) { MessageBox.Show("File: " + script + " missing!"); return; }
              ask = Rengine.Evaluate("source('" + script.Replace("\\", "/").Replace("'", "\\'") + "')").AsCharacter().ToArray();
              for (int i = 0; i < ask.Length; i++) { Console.Write("{0} \n", ask[i]); }
              Console.WriteLine("");
              try {
                // After sourcing, the script may define ask (a title, then one label per
                // parameter) and parameter, with one entry fewer; a title plus "window" and
                // "order" pairs with two parameters. Up to three are shown, prefilled with the
                // script's values. Missing symbols are only logged, and run() is still called.
                ask = Rengine.GetSymbol("ask").AsCharacter().ToArray();
                parameters = Rengine.GetSymbol("parameter").AsNumeric();
                if (ask.Length > 1 && parameters.Length == ask.Length - 1) {

                  Console.WriteLine("R asks:");
                  Question Dlg = new Question();
                  Dlg.Title = ask[0];
                  Dlg.SkipLbL.Content = ask[1];
                  Dlg.mySkip.Visibility = System.Windows.Visibility.Hidden; Dlg.myName.Visibility = System.Windows.Visibility.Visible; Dlg.myName.Text = parameters[0] + ""; Dlg.myName.Width = 60; Dlg.myName.Focus();
                  if (ask.Length > 2) {
                    Dlg.StartLbL.Content = ask[2];
                    Dlg.myStart.Visibility = System.Windows.Visibility.Hidden; Dlg.myID.Visibility = System.Windows.Visibility.Visible; Dlg.myID.Text = parameters[1] + ""; Dlg.myID.Width = 60;
                  }
                  if (ask.Length > 3) {
                    Dlg.GroupLbL.Content = ask[3]; Dlg.GroupLbL.Visibility = Visibility.Visible;
                    Dlg.myGroup.Visibility = System.Windows.Visibility.Visible; Dlg.myGroup.Text = parameters[2] + ""; Dlg.myGroup.Width = 60;
                  }
                  Dlg.r03.Height = new GridLength(0); Dlg.r04.Height = new GridLength(0); Dlg.r05.Height = new GridLength(0); Dlg.c0.Width = new GridLength(350); Dlg.Width = 530; Dlg.Height = 190;
                  if (Dlg.ShowDialog() == true) {
                    float par = 0;
                    // Text that does not parse leaves 0. The value is sent with invariant culture,
                    // so R sees a dot decimal: "1,5" becomes 1.5.
                    float.TryParse(Dlg.myName.Text.Replace(",", "."), out par);
                    Rengine.Evaluate("parameter[1] <- " + par.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (ask.Length > 2) {
                      par = 0; float.TryParse(Dlg.myID.Text.Replace(",", "."), out par);
                      Rengine.Evaluate("parameter[2] <- " + par.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    if (ask.Length > 3) {
                      par = 0; float.TryParse(Dlg.myGroup.Text.Replace(",", "."), out par);
                      Rengine.Evaluate("parameter[3] <- " + par.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                  } else { MessageBox.Show("Script aborted"); return; }
                } else { MessageBox.Show("Length of vector 'ask' needs to at least two entries long.\nLength of vector 'ask' needs to one entry longer than vector 'parameter'."); }

              } catch (Exception ex) {
                string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage);
              }
              Console.WriteLine("R answers:");
              try {
                Rengine.Evaluate("run()");


                // The script reports failure through its character variable error. A first entry
                // longer than one character is shown as a warning and tspect keeps its values;
                // otherwise samples$NIR is read back.
                ask = Rengine.GetSymbol("error").AsCharacter().ToArray();

                if (ask[0].Length > 1) {
                  OnWarning(ask[0]);
                } else {
                  // The numeric vector is read column-major, matching R's storage of a matrix:
                  // element x * rows + y goes to row y, column x. With three rows, element 4 lands
                  // at row 1, column 1. The result must keep the shape of tspect.
                  parameters = Rengine.GetSymbol("samples$NIR").AsNumeric();
                  for (int x = 0; x < tspect.GetLength(1); x++) {
                    for (int y = 0; y < tspect.GetLength(0); y++)
                      tspect[y, x] = (float)parameters[x * tspect.GetLength(0) + y];
                  }
                  // Only kinds 101 to 105 get a name; 106 to 110 keep the empty name set earlier.
                  if (kind == 101) {
                    sm.Name = "Script 1";
                    // The index is found in the slash-normalised copy, which has the same length,
                    // and is applied to the original path, so Param keeps the leading separator:
                    // "scripts/smooth.r" gives "/smooth.r".
                    sm.Param = script.Substring(script.Replace("\\", "/").LastIndexOf("/"));
                  } else if (kind == 102) {
                    sm.Name = "Script 2";
                    sm.Param = script.Substring(script.Replace("\\", "/").LastIndexOf("/"));
                  } else if (kind == 103) {
                    sm.Name = "Script 3";
                    sm.Param = script.Substring(script.Replace("\\", "/").LastIndexOf("/"));
                  } else if (kind == 104) {
                    sm.Name = "Script 4";
                    sm.Param = script.Substring(script.Replace("\\", "/").LastIndexOf("/"));
                  } else if (kind == 105) {
                    sm.Name = "Script 5";
                    sm.Param = script.Substring(script.Replace("\\", "/").LastIndexOf("/"));
                  }
                }
              } catch (Exception ex) {
                string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage);
                System.Windows.MessageBox.Show("The run() function in the script is missing.\n\nOr " + ex.Message.ToString());
              }
            } else {
              // This message is also shown when the path lacks the ".r" ending.
              MessageBox.Show("R needs to be installed");
            }
          } catch (Exception ex) {
            string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString(); WriteErrorLog(errorMessage);
            System.Windows.MessageBox.Show(ex.Message + "\n\n" + ex.GetBaseException().ToString());
          }
        }
      }
      // Whatever a branch wrote into Data, the record ends as kind followed by all four param
      // values, for example "19,0,0,0,0" for mean centring with unused settings.
      sm.Data = kind + "," + param[0] + "," + param[1] + "," + param[2] + "," + param[3];

      if (plot) {
        // The deep clone gives the t-SNE list its own copy, so the same object is not added to two
        // lists.
        SpectralMath tsneCopy = Accord.IO.Serializer.DeepClone<SpectralMath>(sm);
        // The step joins mySMList only when plot is set. With plot false, tspect is still changed
        // but nothing is recorded or repainted.
        mySMList.AutoGenerateColumns = true; mySMList.Items.Add(sm);
        displayxUnit = aktiveserie.xUnit;
        if (d2correlation) Paint2DCorrelation(mySpectraData, spc.nw, spc.sw, spc.ew);
        else if (d2quotient) PaintQuotientCorrelation(mySpectraData, spc.nw, spc.sw, spc.ew, myD3dListe.SelectedIndex);
        else if (tsne) { OnSamplesTsne1(null, null); OnColorGraph(); mySMList1.AutoGenerateColumns = true; mySMList1.Items.Add(tsneCopy); } else {
          // The plain repaint uses the local sw and ew, which is the only place the binning shift
          // takes effect.
          PaintOnCanvas(mySpectraData, tspect.GetLength(0), tspect.GetLength(1), sw, ew);
        }
      }
    }
  }
}
