/*
 * Starts an MLR calibration search. OnNewMLRModelStart reads the pretreatment, wavelength-window
 * and regression controls into a fresh MLRCalibrationRun and rejects invalid settings with a
 * warning. It prepares the calibration spectra with a power transform, up to two pretreat stages
 * and zeroing of excluded wavelengths. A chosen test or repeatability set of matching length goes
 * through the same steps using the calibration's stage means and EMSC vectors, except the test set
 * under Norris regression. Each pretreat call leaves leading and trailing point counts in
 * nmdl.preoffset and nmdl.postoffset, which are summed and used to count usable data points. The
 * method then switches the screen to the running-output layout, writes the report's settings
 * header and hands mlrRun to a BackgroundWorker.
 */
using Accord.MachineLearning;
using Accord.Math;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Testing;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.Statistics.Mcmc;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Newtonsoft.Json;
using OxyPlot.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

namespace GarteTix
{
  public partial class MainWindow : MetroWindow, IComponentConnector
  {
    /// <summary>
    /// Gathers the pretreatment, wavelength-range and regression settings into one
    /// MLRCalibrationRun state object, pretreats the calibration, test and repeatability spectra,
    /// writes the report header, and starts the model search on a BackgroundWorker. Any failed
    /// check returns before the worker starts, so no search runs on partial settings.
    /// </summary>
    private void OnNewMLRModelStart(bool fast, bool scripted)
    {
      // All state for this run lives on mlrRun, so the background handlers read only the values
      // captured here and not the controls, which the user may change while the search runs.
      MainWindow.MLRCalibrationRun mlrRun = new MainWindow.MLRCalibrationRun();
      mlrRun.window = this;
      mlrRun.scripted = scripted;
      mlrRun.fast = fast;
      // The first-stage derivative settings are the kind index plus four numbers, der0 to der3,
      // whose meaning depends on the kind; the report prints all four after the kind's name.
      mlrRun.der = this.myMLRDerivativeKind.SelectedIndex;
      mlrRun.der0 = (int) this.myMLRDerivative.Value.Value;
      mlrRun.der1 = (int) this.myMLRGap.Value.Value;
      mlrRun.der2 = (int) this.myMLRSmooth.Value.Value;
      mlrRun.der3 = (int) this.myMLRSmooth2.Value.Value;
      mlrRun.maxNRCycles0 = (int) this.myMLRNorrisCycles.Value.Value;
      mlrRun.NRcycle = 0;
      mlrRun.norrisSM = this.myMLRNorrisSM.IsChecked.Value;
      // Only kind 3, reported as Savitzky-Golay, is checked. For example der0 = 2 with der3 = 1
      // fails the first test, and der1 = 2, der2 = 2, der3 = 5 fails the second because 2 + 2 < 5.
      if (mlrRun.der == 3)
      {
        if (mlrRun.der0 > mlrRun.der3)
        {
          this.OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
          return;
        }
        if (mlrRun.der1 + mlrRun.der2 < mlrRun.der3)
        {
          this.OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
          return;
        }
      }
      // With no derivative, all four numbers are zeroed, so pretreat and the report see zeros
      // whatever the hidden controls hold.
      if (mlrRun.der == 0)
      {
        mlrRun.der0 = 0;
        mlrRun.der1 = 0;
        mlrRun.der2 = 0;
        mlrRun.der3 = 0;
      }
      mlrRun.d2er = this.myMLR2DerivativeKind.SelectedIndex;
      mlrRun.d2er0 = (int) this.myMLR2Derivative.Value.Value;
      mlrRun.d2er1 = (int) this.myMLR2Gap.Value.Value;
      mlrRun.d2er2 = (int) this.myMLR2Smooth.Value.Value;
      mlrRun.d2er3 = (int) this.myMLR2Smooth2.Value.Value;
      // The second-stage derivative gets the same two checks as the first, run before the second
      // stage is known to be enabled, so a bad hidden setting still blocks the start.
      if (mlrRun.d2er == 3)
      {
        if (mlrRun.d2er0 > mlrRun.d2er3)
        {
          this.OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
          return;
        }
        if (mlrRun.d2er1 + mlrRun.d2er2 < mlrRun.d2er3)
        {
          this.OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
          return;
        }
      }
      mlrRun.scatt2 = this.myMLR2ScatterCorrection.SelectedIndex;
      // With the second pretreatment unchecked, scatt2 and d2er are both 0, which makes every
      // later "scatt2 > 0 || d2er > 0" test false and skips the second stage and its report lines;
      // d2er2 and d2er3 are left at 1 rather than 0.
      if (this.MLRSpectra2PretLbL.IsChecked == false)
      {
        mlrRun.scatt2 = 0;
        mlrRun.d2er = 0;
        mlrRun.d2er0 = 0;
        mlrRun.d2er1 = 0;
        mlrRun.d2er2 = 1;
        mlrRun.d2er3 = 1;
      }
      mlrRun.dpn = 1;
      mlrRun.bsn = 0.0;
      mlrRun.b0 = 0.0;
      mlrRun.smn = 0;
      mlrRun.nw = this.spc.nw;
      // Counts the ticked constituents; with none ticked the method only warns and nothing else in
      // it runs.
      int checkedConstituents = 0;
      foreach (SelectableObject<string> selectableObject in this.cbMLRObjects.Items)
      {
        if (selectableObject.IsChecked)
          ++checkedConstituents;
      }
      if (checkedConstituents == 0)
      {
        this.OnWarning("No constituent as regressant selected.\n\nSelect at least one constituent.");
      }
      else
      {
        this.stopped = false;
        this.newMLRModels = new ObservableCollection<MLRModel>();
        // rf is the step between data points that are used: a skip of 0 gives rf = 1, every point,
        // and a skip of 2 gives rf = 3, every third point. It is a window field and Norris
        // regression overrides it to 1 below.
        this.rf = (int) (this.myMLRSkip.Value.Value + 1.0);
        mlrRun.scatt = this.myMLRScatterCorrection.SelectedIndex;
        // Empty text or text that is not a number in the current culture stops the start with a
        // warning.
        if (!double.TryParse(this.myMLRMissingValue.Text, out mlrRun.missingValue))
        {
          this.OnWarning("Missing value is not a valid number.");
          return;
        }
        mlrRun.logValue = this.myMLRLog.IsChecked.Value;
        mlrRun.spect = new float[this.spc.ns, this.spc.nw];
        mlrRun.l_tspec = null;
        mlrRun.l_rspec = null;
        mlrRun.tserie = null;
        mlrRun.rserie = null;
        // A pass count above zero with the t statistic unticked only raises an information
        // message; the run still starts.
        mlrRun.outlierpasses = (int) this.myMLROutl.Value.Value;
        mlrRun.MLRTOutl = this.myMLRTOutl.Value.Value;
        if (mlrRun.outlierpasses > 0 && this.MLRTOutlCh.IsChecked == false)
          this.OnInformation("Outlier elimination passes selected (n = " + mlrRun.outlierpasses.ToString() + "), but no statistic to select outliers is marked:\nt value.");
        mlrRun.MLRMethod = this.myMLRMethod.SelectedIndex;
        mlrRun.MLRFactors = (int) this.myMLRFactors.Value.Value;
        // MLRSquare is the exponent of the power transform applied to every non-negative spectrum
        // value below.
        mlrRun.MLRSquare = (float) this.myMLRSquare.Value.Value;
        float rFactor = 0.0f;
        // If the R factor text does not parse, TryParse leaves rFactor at 0.
        float.TryParse(this.myMLRRFactor.SelectedValue.ToString().Trim(), out rFactor);
        mlrRun.MLRRfactor = rFactor;
        mlrRun.MLRFvalue = this.myMLRFvalue.Value.Value;
        // Turns the distance setting into a count of used data points: point i lies at sw + i *
        // wi, so one used step spans wi * rf. For example 20 with wi = 2 and rf = 1 gives 10, and
        // with rf = 2 gives 5.
        mlrRun.MLRDist = (float) this.myMLRDistValue.Value.Value / (this.spc.wi * (float) this.rf);
        // An empty bound control falls back to a fixed limit of that control instead of leaving
        // the window undefined.
        mlrRun.swll = this.myMLRswll.Value.HasValue ? this.myMLRswll.Value.Value : this.myMLRswll.Minimum;
        mlrRun.swlu = this.myMLRswlu.Value.HasValue ? this.myMLRswlu.Value.Value : this.myMLRswlu.Maximum;
        mlrRun.swell = this.myMLRswell.Value.HasValue ? this.myMLRswell.Value.Value : this.myMLRswell.Minimum;
        mlrRun.swelu = this.myMLRswelu.Value.HasValue ? this.myMLRswelu.Value.Value : this.myMLRswelu.Minimum;
        mlrRun.swe2ll = this.myMLRswe2ll.Value.HasValue ? this.myMLRswe2ll.Value.Value : this.myMLRswe2ll.Minimum;
        mlrRun.swe2lu = this.myMLRswe2lu.Value.HasValue ? this.myMLRswe2lu.Value.Value : this.myMLRswe2lu.Minimum;
        // Defaults for the Norris smoothing and gap limits and for automatic Norris mode; the
        // Norris branch below replaces them.
        mlrRun.sm_limit0 = 0;
        mlrRun.gap_limit0 = 15;
        mlrRun.NRautomatic = false;
        // Scatter index 5, reported as EMSC, needs a reference set named in MLREMSCFileList. The
        // loop keeps the last set with that name, and the first spectrum row of that set becomes
        // emsc_vector.
        if (mlrRun.scatt == 5)
        {
          int emscSetIndex = -1;
          string emscSetName = "";
          if (this.MLREMSCFileList.SelectedIndex >= 0)
          {
            emscSetName = this.MLREMSCFileList.SelectedItem.ToString();
            for (int index = 0; index < this.series.Count; ++index)
            {
              if (this.series.ElementAt<Serie>(index).Name == this.MLREMSCFileList.SelectedItem.ToString())
                emscSetIndex = index;
            }
          }
          if (emscSetIndex > -1)
          {
            Spectra spectra = this.Serie2spc(this.series.ElementAt<Serie>(emscSetIndex));
            this.emsc_vector = new float[spectra.nw];
            for (int index = 0; index < spectra.nw; ++index)
              this.emsc_vector[index] = spectra.l_spect[0, index];
          }
          else
          {
            // Without a reference set the run continues with scatter index 4, which the report
            // names MSC.
            this.OnWarning("Sample set : " + emscSetName + " not found: MSC instead of EMSC");
            mlrRun.scatt = 4;
          }
        }
        // The second stage looks up its own EMSC reference in MLR2EMSCFileList the same way and
        // falls back to index 4 likewise.
        if (mlrRun.scatt2 == 5)
        {
          int emsc2SetIndex = -1;
          string emsc2SetName = "";
          if (this.MLR2EMSCFileList.SelectedIndex >= 0)
          {
            emsc2SetName = this.MLR2EMSCFileList.SelectedItem.ToString();
            for (int index = 0; index < this.series.Count; ++index)
            {
              if (this.series.ElementAt<Serie>(index).Name == this.MLR2EMSCFileList.SelectedItem.ToString())
                emsc2SetIndex = index;
            }
          }
          if (emsc2SetIndex > -1)
          {
            Spectra spectra = this.Serie2spc(this.series.ElementAt<Serie>(emsc2SetIndex));
            this.emsc_vector2 = new float[spectra.nw];
            for (int index = 0; index < spectra.nw; ++index)
              this.emsc_vector2[index] = spectra.l_spect[0, index];
          }
          else
          {
            this.OnWarning("Sample set " + emsc2SetName + " not found: MSC instead of EMSC");
            mlrRun.scatt2 = 4;
          }
        }
        // Index 2 is passed on as 102 for both stages; the report treats 2 and 102 alike as SNV.
        if (mlrRun.scatt == 2)
          mlrRun.scatt = 102;
        if (mlrRun.scatt2 == 2)
          mlrRun.scatt2 = 102;
        bool negativeValueFound = false;
        // Method 6 runs as method 5 with NRautomatic set, so the report always prints "Norris
        // regression" for both.
        if (mlrRun.MLRMethod == 6)
        {
          mlrRun.MLRMethod = 5;
          mlrRun.NRautomatic = true;
        }
        // Norris regression uses the raw spectra: no power transform and no pretreatment. rf is
        // forced to 1 and the repeatability choice is cleared to -1, so the "SelectedIndex > 0"
        // test further down skips the repeatability set. Offsets are zeroed, so every point counts
        // as usable.
        if (mlrRun.MLRMethod == 5)
        {
          // mlrRun.spect is a copy of spc.l_spect, so the zeroing of excluded wavelengths below
          // leaves the calibration spectra untouched.
          mlrRun.spect = (float[,]) this.spc.l_spect.Clone();
          this.rf = 1;
          this.MLRRFileList.SelectedIndex = -1;
          this.nmdl.preoffset = 0;
          this.nmdl.postoffset = 0;
          // The Norris limits come from the first-stage smooth and gap controls.
          mlrRun.sm_limit0 = (int) this.myMLRSmooth.Value.Value;
          mlrRun.gap_limit0 = (int) this.myMLRGap.Value.Value;
        }
        else
        {
          // Auto-scale (index 8) works from per-point statistics over all calibration samples of
          // the raw spectra: mscmean1 gets the mean and emsc_vector the standard deviation with
          // divisor ns - 1. For example values 1 and 3 at a point give mean 2 and sqrt(2 / 1),
          // about 1.414.
          if (mlrRun.scatt == 8)
          {
            this.mscmean1 = new float[this.spc.nw];
            for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
            {
              for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                this.mscmean1[pointIndex] += this.spc.l_spect[sampleIndex, pointIndex];
              this.mscmean1[pointIndex] = this.mscmean1[pointIndex] / (float) this.spc.ns;
            }
            this.emsc_vector = new float[this.spc.nw];
            for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
            {
              for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                this.emsc_vector[pointIndex] += (this.spc.l_spect[sampleIndex, pointIndex] - this.mscmean1[pointIndex]) * (this.spc.l_spect[sampleIndex, pointIndex] - this.mscmean1[pointIndex]);
              this.emsc_vector[pointIndex] = (float) Math.Sqrt((double) (this.emsc_vector[pointIndex] / ((float) this.spc.ns - 1f)));
            }
          }
          // Each value is raised to MLRSquare; for example 0.25 with exponent 0.5 becomes 0.5. A
          // negative value only sets the flag, leaving that cell at the 0 it was allocated with,
          // and the whole block is redone below.
          for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
          {
            for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
            {
              if ((double) this.spc.l_spect[sampleIndex, pointIndex] < 0.0)
                negativeValueFound = true;
              else
                mlrRun.spect[sampleIndex, pointIndex] = (float) Math.Pow((double) this.spc.l_spect[sampleIndex, pointIndex], (double) mlrRun.MLRSquare);
            }
          }
          // pretreat leaves its leading and trailing point counts in nmdl.preoffset and
          // nmdl.postoffset. The "pp" fields keep the running total over both stages: stage one 2
          // and stage two 3 give ppreoffset 5.
          this.nmdl.ppreoffset = 0;
          this.nmdl.ppostoffset = 0;
          mlrRun.spect = this.pretreat(mlrRun.spect, this.spc.ns, this.spc.nw, mlrRun.scatt, mlrRun.der, mlrRun.der0, mlrRun.der1, mlrRun.der2, mlrRun.der3, 0, null, this.emsc_vector, this.spc.nw1);
          this.nmdl.ppreoffset = this.nmdl.preoffset;
          this.nmdl.ppostoffset = this.nmdl.postoffset;
          // For MSC and EMSC the mean that pretreat left in mscmean is kept as mscmean1, so the
          // test and repeatability sets are corrected against the calibration mean rather than
          // their own.
          if (mlrRun.scatt == 4 || mlrRun.scatt == 5)
            this.mscmean1 = this.mscmean;
          if (mlrRun.scatt2 > 0 || mlrRun.d2er > 0)
          {
            // Second-stage auto-scale takes its mean and standard deviation from the first-stage
            // output, not from the raw spectra.
            if (mlrRun.scatt2 == 8)
            {
              this.mscmean2 = new float[this.spc.nw];
              for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
              {
                for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                  this.mscmean2[pointIndex] += mlrRun.spect[sampleIndex, pointIndex];
                this.mscmean2[pointIndex] = this.mscmean2[pointIndex] / (float) this.spc.ns;
              }
              this.emsc_vector2 = new float[this.spc.nw];
              for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
              {
                for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                  this.emsc_vector2[pointIndex] += (mlrRun.spect[sampleIndex, pointIndex] - this.mscmean2[pointIndex]) * (mlrRun.spect[sampleIndex, pointIndex] - this.mscmean2[pointIndex]);
                this.emsc_vector2[pointIndex] = (float) Math.Sqrt((double) (this.emsc_vector2[pointIndex] / ((float) this.spc.ns - 1f)));
              }
            }
            mlrRun.spect = this.pretreat(mlrRun.spect, this.spc.ns, this.spc.nw, mlrRun.scatt2, mlrRun.d2er, mlrRun.d2er0, mlrRun.d2er1, mlrRun.d2er2, mlrRun.d2er3, 0, null, this.emsc_vector2, this.spc.nw1);
            this.nmdl.ppreoffset = this.nmdl.ppreoffset + this.nmdl.preoffset;
            this.nmdl.ppostoffset = this.nmdl.ppostoffset + this.nmdl.postoffset;
            if (mlrRun.scatt2 == 4 || mlrRun.scatt2 == 5)
              this.mscmean2 = this.mscmean;
          }
          // After any negative value, the dialog is shown only if the exponent control is enabled
          // and is not awaited, so the method goes on. Both stages are rebuilt from the raw
          // l_spect without the power transform. The stage-one auto-scale vectors need no
          // recomputing because they were already taken from l_spect.
          if (negativeValueFound)
          {
            if (this.myMLRSquare.IsEnabled)
              DialogManager.ShowMessageAsync((MetroWindow) this, "Information", "Negative spectrum value\r\nNo transformation of x data possible.", MessageDialogStyle.Affirmative, (MetroDialogSettings) null);
            mlrRun.spect = new float[this.spc.ns, this.spc.nw];
            this.nmdl.ppreoffset = 0;
            this.nmdl.ppostoffset = 0;
            mlrRun.spect = this.pretreat(this.spc.l_spect, this.spc.ns, this.spc.nw, mlrRun.scatt, mlrRun.der, mlrRun.der0, mlrRun.der1, mlrRun.der2, mlrRun.der3, 0, null, this.emsc_vector, this.spc.nw1);
            this.nmdl.ppreoffset = this.nmdl.preoffset;
            this.nmdl.ppostoffset = this.nmdl.postoffset;
            if (mlrRun.scatt == 4 || mlrRun.scatt == 5)
              this.mscmean1 = this.mscmean;
            if (mlrRun.scatt2 > 0 || mlrRun.d2er > 0)
            {
              if (mlrRun.scatt2 == 8)
              {
                this.mscmean2 = new float[this.spc.nw];
                for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
                {
                  for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                    this.mscmean2[pointIndex] += mlrRun.spect[sampleIndex, pointIndex];
                  this.mscmean2[pointIndex] = this.mscmean2[pointIndex] / (float) this.spc.ns;
                }
                this.emsc_vector2 = new float[this.spc.nw];
                for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
                {
                  for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
                    this.emsc_vector2[pointIndex] += (mlrRun.spect[sampleIndex, pointIndex] - this.mscmean2[pointIndex]) * (mlrRun.spect[sampleIndex, pointIndex] - this.mscmean2[pointIndex]);
                  this.emsc_vector2[pointIndex] = (float) Math.Sqrt((double) (this.emsc_vector2[pointIndex] / ((float) this.spc.ns - 1f)));
                }
              }
              mlrRun.spect = this.pretreat(mlrRun.spect, this.spc.ns, mlrRun.nw, mlrRun.scatt2, mlrRun.d2er, mlrRun.d2er0, mlrRun.d2er1, mlrRun.d2er2, mlrRun.d2er3, 0, null, this.emsc_vector2, this.spc.nw1);
              this.nmdl.ppreoffset = this.nmdl.ppreoffset + this.nmdl.preoffset;
              this.nmdl.ppostoffset = this.nmdl.ppostoffset + this.nmdl.postoffset;
              if (mlrRun.scatt2 == 4 || mlrRun.scatt2 == 5)
                this.mscmean2 = this.mscmean;
            }
            mlrRun.nw = this.spc.nw;
            negativeValueFound = false;
          }
        }
        // Point i lies at sw + i * wi. Points below swll or above swlu are zeroed for every
        // sample, as are points strictly inside either exclusion window; all bounds themselves are
        // kept. For example with sw = 1100 and wi = 2, point 50 is at 1200 and is zeroed when swlu
        // is 1150.
        for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
        {
          if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swll || (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swlu)
          {
            for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
              mlrRun.spect[sampleIndex, pointIndex] = 0.0f;
          }
          else if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swell && (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swelu || (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swe2ll && (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swe2lu)
          {
            for (int sampleIndex = 0; sampleIndex < this.spc.ns; ++sampleIndex)
              mlrRun.spect[sampleIndex, pointIndex] = 0.0f;
          }
        }
        // eqa_nw counts the points from preoffset up to but not including nw - postoffset,
        // stepping by rf. For example nw = 100, preoffset = 2, postoffset = 2 and rf = 3 count
        // indices 2, 5, ..., 95, which is 32 points. Zeroed points are still counted.
        mlrRun.eqa_nw = 0;
        for (int pointIndex = this.nmdl.preoffset; pointIndex < this.spc.nw; ++pointIndex)
        {
          if ((pointIndex - this.nmdl.preoffset) % this.rf == 0 && pointIndex < this.spc.nw - this.nmdl.postoffset)
            ++mlrRun.eqa_nw;
        }
        // With no usable point the method reports an error and stops. When nw is 0 it lets the run
        // go on, and the repeatability set is then refused further down.
        if (mlrRun.eqa_nw < 1 && this.spc.nw > 0)
        {
          this.OnError("After math pre-treatment and skipping datapoints there are too few wavelengths to perform a MLR calculation.");
        }
        else
        {
          // Index 0 of the test list is treated like no selection; the name lookup keeps the last
          // set with the chosen name.
          if (this.MLRTFileList.SelectedIndex > 0)
          {
            int testSetIndex = -1;
            for (int index = 0; index < this.series.Count; ++index)
            {
              if (this.series.ElementAt<Serie>(index).Name == this.MLRTFileList.SelectedItem.ToString())
                testSetIndex = index;
            }
            if (testSetIndex > -1)
            {
              mlrRun.tserie = this.series.ElementAt<Serie>(testSetIndex);
              // A test set whose point count differs from the calibration is dropped with a
              // warning, and the run continues without one.
              if (this.spc.nw == mlrRun.tserie.Nw)
              {
                negativeValueFound = false;
                mlrRun.l_tspec = new float[mlrRun.tserie.samples.Count, mlrRun.tserie.Nw];
                for (int sampleIndex = 0; sampleIndex < mlrRun.tserie.samples.Count; ++sampleIndex)
                {
                  for (int pointIndex = 0; pointIndex < mlrRun.tserie.Nw; ++pointIndex)
                  {
                    if (mlrRun.tserie.samples.ElementAt<Sample>(sampleIndex).Spect[pointIndex] < 0.0)
                      negativeValueFound = true;
                    else
                      mlrRun.l_tspec[sampleIndex, pointIndex] = (float) Math.Pow((double) mlrRun.tserie.samples.ElementAt<Sample>(sampleIndex).Spect[pointIndex], (double) mlrRun.MLRSquare);
                  }
                }
                // For every method except Norris, the test set goes through both stages using the
                // calibration mean and EMSC vectors. A negative test value stops the run under every
                // method.
                if (mlrRun.MLRMethod != 5)
                {
                  this.nmdl.ppreoffset = 0;
                  this.nmdl.ppostoffset = 0;
                  // The test set passes the calibration's mscmean1 and emsc_vector and its own Dc
                  // to pretreat. Because this call overwrites nmdl.preoffset and postoffset, the
                  // ppreoffset and ppostoffset totals are rebuilt here.
                  mlrRun.l_tspec = this.pretreat(mlrRun.l_tspec, mlrRun.tserie.samples.Count, this.spc.nw, mlrRun.scatt, mlrRun.der, mlrRun.der0, mlrRun.der1, mlrRun.der2, mlrRun.der3, 0, this.mscmean1, this.emsc_vector, mlrRun.tserie.Dc);
                  this.nmdl.ppreoffset = this.nmdl.preoffset;
                  this.nmdl.ppostoffset = this.nmdl.postoffset;
                  if (mlrRun.scatt2 > 0 || mlrRun.d2er > 0)
                  {
                    mlrRun.l_tspec = this.pretreat(mlrRun.l_tspec, mlrRun.tserie.samples.Count, this.spc.nw, mlrRun.scatt2, mlrRun.d2er, mlrRun.d2er0, mlrRun.d2er1, mlrRun.d2er2, mlrRun.d2er3, 0, this.mscmean2, this.emsc_vector2, mlrRun.tserie.Dc);
                    this.nmdl.ppreoffset = this.nmdl.ppreoffset + this.nmdl.preoffset;
                    this.nmdl.ppostoffset = this.nmdl.ppostoffset + this.nmdl.postoffset;
                  }
                  // Only the first exclusion window is applied to the test spectra here.
                  for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
                  {
                    if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swll || (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swlu)
                    {
                      for (int sampleIndex = 0; sampleIndex < mlrRun.tserie.Ns; ++sampleIndex)
                        mlrRun.l_tspec[sampleIndex, pointIndex] = 0.0f;
                    }
                    else if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swell && (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swelu)
                    {
                      for (int sampleIndex = 0; sampleIndex < mlrRun.tserie.Ns; ++sampleIndex)
                        mlrRun.l_tspec[sampleIndex, pointIndex] = 0.0f;
                    }
                  }
                }
                // This return comes before any screen change, so the user keeps the current view
                // and no worker starts. The stopped flag, newMLRModels and rf have already been
                // reset.
                if (negativeValueFound)
                {
                  this.OnError("Negative spectrum value in test set.\r\nNo transformation of x data possible for the test set.");
                  return;
                }
              }
              else
              {
                this.OnWarning(this.MLRTFileList.SelectedItem.ToString() + " and " + this.aktiveserie.Name + " don't match for number of data points.");
                mlrRun.tserie = null;
              }
            }
            else
            {
              this.OnWarning(this.MLRTFileList.SelectedItem.ToString() + " not found");
              mlrRun.tserie = null;
            }
          }
          else
            mlrRun.tserie = null;
          // The next-term spinner counts data points from 1: it starts at preoffset + 1 and steps
          // by rf, so preoffset = 2 and rf = 3 give 3, 6, 9 and so on up to nw.
          this.myNextWL1.Maximum = (double) this.spc.nw;
          this.myNextWL1.Minimum = (double) (this.nmdl.preoffset + 1);
          this.myNextWL1.Interval = (double) this.rf;
          this.myNextWL1.Value = new double?((double) (this.nmdl.preoffset + 1));
          this.ClearScreen();
          this.myRunningOutputLeft.Visibility = Visibility.Visible;
          this.RunningOutputGrid.Visibility = Visibility.Visible;
          this.myTextStack.Visibility = Visibility.Hidden;
          this.myArrowStack.Visibility = Visibility.Hidden;
          this.myDGBlock.Visibility = Visibility.Visible;
          // Columns are removed from the last index down so each RemoveAt index stays valid.
          for (int count = this.myDGBlock.Columns.Count; count > 0; --count)
            this.myDGBlock.Columns.RemoveAt(count - 1);
          // Each column is bound to one position, [0] to [5], of a row array, matching the
          // string[] rows collected in termRows.
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("Constituent", 120, true, "[0]", -1));
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("Term", 50, true, "[1]", -1));
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("Wavelength", 80, true, "[2]", 0));
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("datapoint", 70, true, "[3]", 0));
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("b", 60, true, "[4]", 0));
          this.myDGBlock.Columns.Add((DataGridColumn) this.AddDataGridTextColumn("F value", 60, true, "[5]", 0));
          this.myDGBlock.ItemsSource = (IEnumerable) null;
          this.ROGc1.Width = new GridLength(550.0);
          this.myTextBox2L.Content = (object) "RSQ";
          this.myNextWL1.IsReadOnly = false;
          this.myTextBox2L.Visibility = Visibility.Hidden;
          this.myTextBox2.Visibility = Visibility.Hidden;
          this.myTextBox1L.Content = (object) "Next term (dp):";
          this.BtnNextWl.Visibility = Visibility.Visible;
          this.BtnNextWlFinish.Visibility = Visibility.Visible;
          this.BtnWlFinish.Visibility = Visibility.Visible;
          this.BtnWlDelete.Visibility = Visibility.Visible;
          this.BtnWlDiscard.Visibility = Visibility.Visible;
          // Method 7, reported as Best triplet, picks its wavelengths without user input, so the
          // spinner becomes a read-only display of the wavelength being tested and the manual step
          // and finish buttons are hidden.
          if (mlrRun.MLRMethod == 7)
          {
            this.myTextBox1L.Content = (object) "Testing next\nwavelength:";
            this.myNextWL1.IsReadOnly = true;
            this.myTextBox2L.Visibility = Visibility.Hidden;
            this.myTextBox2.Visibility = Visibility.Hidden;
            this.BtnNextWl.Visibility = Visibility.Hidden;
            this.BtnNextWlFinish.Visibility = Visibility.Hidden;
            this.BtnWlFinish.Visibility = Visibility.Hidden;
            this.BtnWlDelete.Visibility = Visibility.Hidden;
            this.BtnWlDiscard.Visibility = Visibility.Hidden;
          }
          else if (mlrRun.MLRMethod == 5)
            this.myTextBox2L.Content = (object) "SEC";
          // Discard, delete and finish start disabled for every method.
          this.BtnWlDiscard.IsEnabled = false;
          this.BtnWlDelete.IsEnabled = false;
          this.BtnWlFinish.IsEnabled = false;
          // Index 0 of the repeatability list is treated like no selection; under Norris
          // regression the list was cleared to -1 above, so this block never runs.
          if (this.MLRRFileList.SelectedIndex > 0)
          {
            if (mlrRun.nw == 0)
            {
              this.OnWarning("Repeatability sample set not supported for non-spectral data sets.");
              mlrRun.rserie = null;
            }
            else
            {
              int repeatabilitySetIndex = -1;
              for (int index = 0; index < this.series.Count; ++index)
              {
                if (this.series.ElementAt<Serie>(index).Name == this.MLRRFileList.SelectedItem.ToString())
                  repeatabilitySetIndex = index;
              }
              if (repeatabilitySetIndex > -1)
              {
                mlrRun.rserie = this.series.ElementAt<Serie>(repeatabilitySetIndex);
                // The repeatability set always goes through both stages, using the calibration
                // means and EMSC vectors, and both exclusion windows are applied.
                if (this.spc.nw == mlrRun.rserie.Nw)
                {
                  negativeValueFound = false;
                  mlrRun.l_rspec = new float[mlrRun.rserie.samples.Count, mlrRun.rserie.Nw];
                  for (int sampleIndex = 0; sampleIndex < mlrRun.rserie.samples.Count; ++sampleIndex)
                  {
                    for (int pointIndex = 0; pointIndex < mlrRun.rserie.Nw; ++pointIndex)
                    {
                      if (mlrRun.rserie.samples.ElementAt<Sample>(sampleIndex).Spect[pointIndex] < 0.0)
                        negativeValueFound = true;
                      else
                        mlrRun.l_rspec[sampleIndex, pointIndex] = (float) Math.Pow((double) mlrRun.rserie.samples.ElementAt<Sample>(sampleIndex).Spect[pointIndex], (double) mlrRun.MLRSquare);
                    }
                  }
                  this.nmdl.ppreoffset = 0;
                  this.nmdl.ppostoffset = 0;
                  mlrRun.l_rspec = this.pretreat(mlrRun.l_rspec, mlrRun.rserie.samples.Count, this.spc.nw, mlrRun.scatt, mlrRun.der, mlrRun.der0, mlrRun.der1, mlrRun.der2, mlrRun.der3, 0, this.mscmean1, this.emsc_vector, mlrRun.rserie.Dc);
                  this.nmdl.ppreoffset = this.nmdl.preoffset;
                  this.nmdl.ppostoffset = this.nmdl.postoffset;
                  if (mlrRun.scatt2 > 0 || mlrRun.d2er > 0)
                  {
                    mlrRun.l_rspec = this.pretreat(mlrRun.l_rspec, mlrRun.rserie.samples.Count, this.spc.nw, mlrRun.scatt2, mlrRun.d2er, mlrRun.d2er0, mlrRun.d2er1, mlrRun.d2er2, mlrRun.d2er3, 0, this.mscmean2, this.emsc_vector2, mlrRun.rserie.Dc);
                    this.nmdl.ppreoffset = this.nmdl.ppreoffset + this.nmdl.preoffset;
                    this.nmdl.ppostoffset = this.nmdl.ppostoffset + this.nmdl.postoffset;
                  }
                  for (int pointIndex = 0; pointIndex < this.spc.nw; ++pointIndex)
                  {
                    if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swll || (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swlu)
                    {
                      for (int sampleIndex = 0; sampleIndex < mlrRun.rserie.Ns; ++sampleIndex)
                        mlrRun.l_rspec[sampleIndex, pointIndex] = 0.0f;
                    }
                    else if ((double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swell && (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swelu || (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi > mlrRun.swe2ll && (double) this.spc.sw + (double) pointIndex * (double) this.spc.wi < mlrRun.swe2lu)
                    {
                      for (int sampleIndex = 0; sampleIndex < mlrRun.rserie.Ns; ++sampleIndex)
                        mlrRun.l_rspec[sampleIndex, pointIndex] = 0.0f;
                    }
                  }
                  // Unlike the test-set check, this return comes after the screen has been
                  // switched to the running-output layout, so no worker starts while that layout
                  // stays visible.
                  if (negativeValueFound)
                  {
                    this.OnError("Negative spectrum value in repeatability set.\r\nNo transformation of x data possible for the repeatability set.");
                    return;
                  }
                }
                else
                {
                  this.OnWarning(this.MLRRFileList.SelectedItem.ToString() + " and " + this.aktiveserie.Name + " don't match for number of data points.");
                  mlrRun.rserie = null;
                }
              }
              else
              {
                this.OnWarning(this.MLRRFileList.SelectedItem.ToString() + " not found");
                mlrRun.rserie = null;
              }
            }
          }
          else
            mlrRun.rserie = null;
          // Norris regression runs on raw points, so both offsets are zeroed. Other methods count
          // eqa_nw again because the test and repeatability pretreat calls may have rewritten
          // preoffset and postoffset since the first count.
          if (mlrRun.MLRMethod == 5)
          {
            this.nmdl.postoffset = 0;
            this.nmdl.preoffset = this.nmdl.postoffset;
          }
          else
          {
            mlrRun.eqa_nw = 0;
            for (int index = this.nmdl.preoffset; index < this.spc.nw; ++index)
            {
              if ((index - this.nmdl.preoffset) % this.rf == 0 && index < this.spc.nw - this.nmdl.postoffset)
                ++mlrRun.eqa_nw;
            }
          }
          // The project panel is disabled here; nothing in this method enables it again.
          this.myProject.IsEnabled = false;
          mlrRun.nextWL = 0.0;
          mlrRun.nextRSQ = 0.0;
          mlrRun.reportText = "";
          // A new report document is made for each run, so an earlier run's report is not appended
          // to.
          this.doc = new Documentation();
          this.docu = this.doc.CreateDocument();
          this.doc.WriteToDocument(this.docu, "Calibration Development Report - MLR", 0);
          this.doc.WriteToDocument(this.docu, "\n\n", false);
          this.doc.WriteToDocument(this.docu, "Calibration set: \t" + this.aktiveserie.Name, false);
          this.doc.WriteToDocument(this.docu, "\tNo. of samples: \t" + this.aktiveserie.Ns.ToString(), false);
          // The assembled line reads, for example, "\tWavelength range: \t1100-2498 nm, 700 dp",
          // built from the active series' start, end, unit and point count.
          string[] calibrationRangeParts = new string[9]
          {
            "\tWavelength range: \t",
            this.aktiveserie.Sw.ToString(),
            "-",
            this.aktiveserie.Ew.ToString(),
            " ",
            this.aktiveserie.xUnit,
            ", ",
            null,
            null
          };
          calibrationRangeParts[7] = this.aktiveserie.Nw.ToString();
          calibrationRangeParts[8] = " dp";
          this.doc.WriteToDocument(this.docu, string.Concat(calibrationRangeParts), false);
          // The test and repeatability lines appear only when the set was found and matched the
          // calibration point count.
          if (mlrRun.tserie != null)
          {
            this.doc.WriteToDocument(this.docu, "\tTest set: \t" + mlrRun.tserie.Name + "\t n = " + mlrRun.tserie.Ns.ToString(), false);
          }
          if (mlrRun.rserie != null)
          {
            this.doc.WriteToDocument(this.docu, "\tRepeatability set: \t" + mlrRun.rserie.Name + "\t n = " + mlrRun.rserie.Ns.ToString(), false);
          }
          this.doc.WriteToDocument(this.docu, "\n\n", false);
          this.doc.WriteToDocument(this.docu, "Options' setting: ", false);
          string settingLabel = "";
          // Indexes 2 and 102 both print SNV. An index outside this list leaves the label empty.
          if (mlrRun.scatt == 0)
            settingLabel = "(none)";
          else if (mlrRun.scatt == 1)
            settingLabel = "SNV detrend";
          else if (mlrRun.scatt == 2 || mlrRun.scatt == 102)
            settingLabel = "SNV";
          else if (mlrRun.scatt == 3)
            settingLabel = "detrend";
          else if (mlrRun.scatt == 4)
            settingLabel = "MSC";
          else if (mlrRun.scatt == 5)
            settingLabel = "EMSC";
          else if (mlrRun.scatt == 6)
            settingLabel = "Continuum removal";
          else if (mlrRun.scatt == 7)
            settingLabel = "Normalize";
          else if (mlrRun.scatt == 8)
            settingLabel = "Auto-scale";
          this.doc.WriteToDocument(this.docu, "\tScatter: \t" + settingLabel, false);
          string derivativeLabel = "";
          // A derivative prints as its kind name followed by der0 to der3, for example
          // "Savitzky-Golay,2,5,5,3".
          if (mlrRun.der == 0)
          {
            this.doc.WriteToDocument(this.docu, "\tDerivative: \t(none)", false);
          }
          else
          {
            if (mlrRun.der == 1)
              derivativeLabel = "ISI";
            else if (mlrRun.der == 2)
              derivativeLabel = "Norris";
            else if (mlrRun.der == 3)
              derivativeLabel = "Savitzky-Golay";
            this.doc.WriteToDocument(this.docu, "\tDerivative: \t" + derivativeLabel + "," + mlrRun.der0.ToString() + "," + mlrRun.der1.ToString() + "," + mlrRun.der2.ToString() + "," + mlrRun.der3.ToString(), false);
          }
          // The second-stage lines are written only when that stage ran, under the same test used
          // for the pretreatment above.
          if (mlrRun.scatt2 > 0 || mlrRun.d2er > 0)
          {
            if (mlrRun.scatt2 == 0)
              settingLabel = "(none)";
            else if (mlrRun.scatt2 == 1)
              settingLabel = "SNV detrend";
            else if (mlrRun.scatt2 == 2 || mlrRun.scatt2 == 102)
              settingLabel = "SNV";
            else if (mlrRun.scatt2 == 3)
              settingLabel = "detrend";
            else if (mlrRun.scatt2 == 4)
              settingLabel = "MSC";
            else if (mlrRun.scatt2 == 5)
              settingLabel = "EMSC";
            else if (mlrRun.scatt2 == 6)
              settingLabel = "Continuum removal";
            else if (mlrRun.scatt2 == 7)
              settingLabel = "Normalize";
            else if (mlrRun.scatt2 == 8)
              settingLabel = "Auto-scale";
            this.doc.WriteToDocument(this.docu, "\t2. Scatter: \t" + settingLabel, false);
            string derivative2Label = "";
            if (mlrRun.d2er == 0)
            {
              this.doc.WriteToDocument(this.docu, "\t2. Derivative: \t(none)", false);
            }
            else
            {
              if (mlrRun.d2er == 1)
                derivative2Label = "ISI";
              else if (mlrRun.d2er == 2)
                derivative2Label = "Norris";
              else if (mlrRun.d2er == 3)
                derivative2Label = "Savitzky-Golay";
              this.doc.WriteToDocument(this.docu, "\t2. Derivative: \t" + derivative2Label + "," + mlrRun.d2er0.ToString() + "," + mlrRun.d2er1.ToString() + "," + mlrRun.d2er2.ToString() + "," + mlrRun.d2er3.ToString(), false);
            }
          }
          // This is rf after any override, so Norris regression always reports 1.
          this.doc.WriteToDocument(this.docu, "\tSkip, use every ith datapoint: \t" + this.rf.ToString(), false);
          this.doc.WriteToDocument(this.docu, "MLR: ", false);
          settingLabel = "";
          // Method 6 never reaches this list because it was turned into 5 above.
          if (mlrRun.MLRMethod == 0)
            settingLabel = "Manually";
          else if (mlrRun.MLRMethod == 1)
            settingLabel = "Step-up";
          else if (mlrRun.MLRMethod == 2)
            settingLabel = "Forward";
          else if (mlrRun.MLRMethod == 3)
            settingLabel = "Stepwise";
          else if (mlrRun.MLRMethod == 4)
            settingLabel = "Backwards";
          else if (mlrRun.MLRMethod == 5)
            settingLabel = "Norris regression";
          else if (mlrRun.MLRMethod == 7)
            settingLabel = "Best triplet";
          this.doc.WriteToDocument(this.docu, "\tMethod: \t" + settingLabel, false);
          this.doc.WriteToDocument(this.docu, "\tmax no of terms: \t" + mlrRun.MLRFactors.ToString(), false);
          this.doc.WriteToDocument(this.docu, "\tmin F value: \t" + mlrRun.MLRFvalue.ToString(), false);
          this.doc.WriteToDocument(this.docu, "\n", false);
          this.doc.WriteToDocument(this.docu, "Outlier runs: \t" + mlrRun.outlierpasses.ToString() + "\t (T limit: " + mlrRun.MLRTOutl.ToString() + ")", false);
          this.doc.WriteToDocument(this.docu, "\n", false);
          this.doc.WriteToDocument(this.docu, "Wavelength range:", false);
          string[] usedRangeParts = new string[6];
          usedRangeParts[0] = "\tused: \t";
          // Range bounds are rounded to one decimal place for the report only; the zeroing above
          // used the unrounded values.
          usedRangeParts[1] = Math.Round(mlrRun.swll, 1).ToString();
          usedRangeParts[2] = " - ";
          usedRangeParts[3] = Math.Round(mlrRun.swlu, 1).ToString();
          usedRangeParts[4] = " ";
          usedRangeParts[5] = this.aktiveserie.xUnit;
          this.doc.WriteToDocument(this.docu, string.Concat(usedRangeParts), false);
          // An exclusion window is reported only when its two bounds differ.
          if (mlrRun.swell - mlrRun.swelu != 0.0)
          {
            string[] excludedRangeParts = new string[6];
            excludedRangeParts[0] = "\texcluded: \t";
            excludedRangeParts[1] = Math.Round(mlrRun.swell, 1).ToString();
            excludedRangeParts[2] = " - ";
            excludedRangeParts[3] = Math.Round(mlrRun.swelu, 1).ToString();
            excludedRangeParts[4] = " ";
            excludedRangeParts[5] = this.aktiveserie.xUnit;
            this.doc.WriteToDocument(this.docu, string.Concat(excludedRangeParts), false);
          }
          if (mlrRun.swe2ll - mlrRun.swe2lu != 0.0)
          {
            string[] excluded2RangeParts = new string[6];
            excluded2RangeParts[0] = "\texcluded: \t";
            excluded2RangeParts[1] = Math.Round(mlrRun.swe2ll, 1).ToString();
            excluded2RangeParts[2] = " - ";
            excluded2RangeParts[3] = Math.Round(mlrRun.swe2lu, 1).ToString();
            excluded2RangeParts[4] = " ";
            excluded2RangeParts[5] = this.aktiveserie.xUnit;
            this.doc.WriteToDocument(this.docu, string.Concat(excluded2RangeParts), false);
          }
          // The checkbox state is copied to a plain bool because WPF controls can only be read on
          // the UI thread, and the worker cannot reach them.
          mlrRun.MLRTOutlChChecked = false;
          if (this.MLRTOutlCh.IsChecked == true)
            mlrRun.MLRTOutlChChecked = true;
          // modelListParagraph and statisticsParagraph are the model list and statistics tables that the worker's handlers fill
          // as models are found.
          mlrRun.modelListParagraph = this.docu.Sections[0].AddParagraph();
          mlrRun.modelListParagraph.AddText("\n\nPos.\tname\t\tUID\n");
          mlrRun.statisticsParagraph = this.docu.Sections[0].AddParagraph();
          mlrRun.statisticsParagraph.AddText("\n\nPos.\tn\tSEC\tR2\tRMSEP\tSEP\tR2v\n");
          // The worker's DoWork, ProgressChanged and completion handlers all run on mlrRun. Progress
          // reporting is needed so the results can reach the UI thread.
          mlrRun.bw = new BackgroundWorker();
          // termRows starts empty for each run and collects the string[] rows shown in the term
          // grid.
          mlrRun.termRows = new List<string[]>();
          mlrRun.bw.WorkerReportsProgress = true;
          mlrRun.bw.DoWork += new DoWorkEventHandler(mlrRun.OnDoWork);
          mlrRun.bw.ProgressChanged += new ProgressChangedEventHandler(mlrRun.OnProgressChanged);
          mlrRun.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(mlrRun.OnWorkerCompleted);
          mlrRun.bw.RunWorkerAsync();
        }
      }
    }
  }
}
