/*
 * Declares four value types nested in MainWindow that group related calculation settings,
 * cross-validation data, arrays and model collections. They carry no methods, so every field
 * starts at its default: null for arrays, collections and strings, and zero or false otherwise,
 * until a caller fills it. Because they are structs, assigning or passing one copies its fields,
 * but the arrays and collections inside are references shared by every copy.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Principal;
using System.Management;
using System.Runtime.CompilerServices;
using IronPython.Modules;
using IronPython.Runtime;
using IronPython.Hosting;
using Renci.SshNet;
using Ionic.Zip;
using System.Security.Cryptography.X509Certificates;

namespace GarteTix {
	public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {
		public struct HValues {
			public double[] gH;
			public double[][] gHs;
			public double[][] nH;
			public double[][] nHs;
			public int[][] nN;
		}
		/// <summary>
		/// inputs, outputs, pos and count appear with both suffixes 2 and 3; nothing here keeps
		/// count2 or count3 equal to the lengths of the matching arrays.
		/// </summary>
		public struct CVGroups {
			public int x;
			public int y;
			public double[][] inputs2;
			public double[][] outputs2;
			public double[][] inputs3;
			public double[][] outputs3;
			public double[] spec_mean3;
			public double lab_mean3;
			public Int32[] pos2;
			public Int32[] pos3;
			public int count2;
			public int count3;
		}

		/// <summary>
		/// The second field line repeats the first line's seven settings as a parallel set of Int32
		/// fields marked with 2.
		/// </summary>
		public struct Parameter {
			public Int32 scatt, der, der0, der1, der2, der3, signal;
			public Int32 scatt2, d2er, d2er0, d2er1, d2er2, d2er3, signal2;
			public Int32 Faktors, StopFaktor, FirstFaktor, NoSamples, rf, OutlierPasses;
			public Int32 CVg, CVtype, CVcat, StopRule;
			public Int32 sampleFac, outlType, selectby;
			public double TOutl, HOutl, CDOutl, nH;
			public double missingValue, numC, numT, numEpsilon;
			public Int32 kernel, Csteps, Gsteps;
			public double Sigma, Polynom;
			public double LSigma, Alpha, B;
			public Int32 Degree, power;
			public bool logValue, RedSample, PrepareExpansion, detLog, selbst;
			public int nw;
			public string name, tname, outt;
			public double swll, swlu, swell, swelu, swe2ll, swe2lu;
			public Serie rserie, tserie, eserie;
			/// <summary>
			/// These are rectangular two-dimensional float arrays indexed with two subscripts,
			/// unlike the jagged double[][] arrays in the other structs.
			/// </summary>
			public float[,] spect, tspect, l_rspec, l_tspec;
			public float PLSRfactor;
			public float PLSSquare;
			public bool fast, bvs;
			public bool rpls;
			public bool scripted;
			public int mode;
			public int selectionrule;
			public string algorithm;
			public int annalgorithm;
			public float learningrate;
			public int max_iter;
			public int function;
			public int[] hidden;
			public double alpha;
			public double max_error;
			public int verbosity;
		}

		/// <summary>
		/// Each model collection has its own count field, and the struct does not tie it to the
		/// collection's Count, so the two can differ unless the code filling the struct sets both.
		/// </summary>
		public struct LOCA {
			public ObservableCollection<PLSModel> plsmodelss;
			public ObservableCollection<MLRModel> mlrmodelss;
			public ObservableCollection<LOCALModel> localmodelss;
			public ObservableCollection<CalcModel> calcmodelss;
			public ObservableCollection<PCAModel> pcamodelss;
			public ObservableCollection<SVMModel> svmmodelss;
			public ObservableCollection<ANNModel> annmodelss;
			public ObservableCollection<DAModel> damodelss;
			public Serie serie;
			public int plsmodelsscount;
			public int mlrmodelsscount;
			public int localmodelsscount;
			public int svmmodelsscount;
			public int annmodelsscount;
			public int damodelsscount;
			public int calcmodelsscount;
			public int pcamodelsscount;
		}
	}
}
