using System;
using System.Collections.Generic;
using System.ComponentModel;
using Accord;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics.Kernels;

namespace GarteTix
{
	public partial class MainWindow
	{
		/// <summary>
		/// State of one SVM/ANN cross-validation step (MainWindow.CrossValidationStepRun.cs): the
		/// two halves of the samples, their predictions and the fold errors that stage 3 reads
		/// back.
		/// </summary>
		private sealed partial class CrossValidationStep
		{
			public double[][] inputs2;
			public double[][] inputs3;
			public double[] outputs2;
			public double[] outputs3;
			public double[] predicted;
			public double[] predicted3;
			public double error0, error1, error3, error31;
			public double bias, bias2;
			public int alle;
			public CrossValidationGammaLoop gammaLoop;
		}

		/// <summary>
		/// One gamma point (k) of the grid, inside a cost point.
		/// </summary>
		private sealed class CrossValidationGammaLoop
		{
			public int k;
			public CrossValidationCostLoop costLoop;
		}

		/// <summary>
		/// One cost point (c) of the grid, inside the model of a constituent.
		/// </summary>
		private sealed class CrossValidationCostLoop
		{
			public int c;
			public CrossValidationModel model;
		}

		/// <summary>
		/// The calibration data, scaling, kernel, network and the models built for one
		/// constituent; C and K are the numbers of cost and gamma steps.
		/// </summary>
		private sealed class CrossValidationModel
		{
			public int C, K;
			public IKernel kernel;
			public ActivationNetwork network;
			public BackPropagationLearning teacherANN0;
			public LevenbergMarquardtLearning teacherANN1;
			public ResilientBackpropagationLearning teacherANN2;
			public int max_iteration;
			public double max_error;
			public DoubleRange unit;
			public double[] minx, maxx;
			public double[][] inputs;
			public double[] outputs;
			public double[][] tinputs;
			public double[] toutputs;
			public int tcount;
			public double mean, sd;
			public List<CVSample> cvsamples;
			public List<double[]> results;
			public SVMModel NewSVMModel;
			public ANNModel NewANNModel;
			public int poscount;
			public CrossValidationTarget target;
		}

		/// <summary>
		/// The lab value range (miny, maxy) of the constituent.
		/// </summary>
		private sealed class CrossValidationTarget
		{
			public double miny, maxy;
			public CrossValidationTransformLoop transformLoop;
		}

		/// <summary>
		/// One constituent (ii) of the run.
		/// </summary>
		private sealed class CrossValidationTransformLoop
		{
			public int ii;
			public CrossValidationAnalysis analysis;
		}

		/// <summary>
		/// The settings of the SVM/ANN run and the shared results of all grid points.
		/// </summary>
		private sealed class CrossValidationAnalysis
		{
			public string algorithm;
			public int power;
			public double numC, numT, numEpsilon;
			public int ANNalgorithm;
			public int eqa_nw;
			public int count;
			public double[,] CV_predictions;
			public string output;
			public Parameter para;
			public CrossValidationWorker worker;
		}

		/// <summary>
		/// The worker call the run belongs to and the window it reports to.
		/// </summary>
		private sealed class CrossValidationWorker
		{
			public MainWindow window;
			public object sender;
			public DoWorkEventArgs e;
		}
	}
}
