using System.Collections.Generic;
using System.ComponentModel;

namespace GarteTix;

public partial class MainWindow
{
    /// <summary>
    /// State of one PLS calibration pass for a constituent (AddFactorStatistics in MainWindow_PLSCalibration.cs,
    /// the fold steps in MainWindow.PLSFoldScopes.cs): the centred data, the fitted factors and the
    /// tables the per-factor work fills.
    /// </summary>
    private sealed partial class PLSCalibrationPass
    {
        public PLSConstituentSamples samples;
        public double[][] inputs;
        public double[][] outputs;
        public double[][] inputs_orig;
        public double[][] outputs_orig;
        public double[][] inputsr;
        public double[][] inputsv;
        public double[][] outputsv;
        public int vCount;
        public double[] spec_mean;
        public double lab_mean;
        public double sd;
        public int factorsused;
        public int factors_choosen;
        public int groups;
        public List<CVSample> cvsamples;
        public PLShome plsh;
        public double[] sssum;
        public double[][] weights;
        public double[][] loadings;
        public double[][] scores;
        public double[,] result;
        public double[,,] Bs;
        public string[,] cvdata;
        public PLSModel NewPLSModel;
    }

    /// <summary>
    /// The samples of one constituent: their count and lab value range.
    /// </summary>
    private sealed class PLSConstituentSamples
    {
        public PLSCalibrationConstituent constituent;
        public int allsamples;
        public float min, max;
    }

    /// <summary>
    /// One constituent (ii) of the run.
    /// </summary>
    private sealed class PLSCalibrationConstituent
    {
        public PLSCalibrationSettings settings;
        public int ii;
    }

    /// <summary>
    /// The settings of the PLS run and the cross-validation predictions of all factors.
    /// </summary>
    private sealed class PLSCalibrationSettings
    {
        public PLSCalibrationWorker worker;
        public int mode;
        public int eqa_nw;
        public int verbosity;
        public int CVtype;
        public int OutlierPasses;
        public Serie rserie;
        public Serie tserie;
        public double[,] CV_predictions;
    }

    /// <summary>
    /// The worker call the run belongs to and the window it reports to.
    /// </summary>
    private sealed class PLSCalibrationWorker
    {
        public MainWindow window;
        public object sender;
        public DoWorkEventArgs e;
        public Parameter para;
    }
}
