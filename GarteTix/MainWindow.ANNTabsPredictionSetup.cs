/*
 * Links the ANN tabs of the main window to their child controls and turns a list of ANN models
 * into a PredictionNew object. When the outer ANN tab changes, the selected tab's Grid is searched
 * for the model list, the plots and the sample and weight grids, which are stored in window fields
 * before control passes to OnANNSelect. ANNModels2nmdl sizes the per-model arrays of a
 * PredictionNew to the model count and fills slot t from model t. It pulls extra data from the
 * matching PLS or PCA model when the model's Source text names score input. The sample-list
 * handler flips the Select flag of the chosen rows and adds a highlight series to both scatter
 * plots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace GarteTix
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// Runs both when a tab is selected and when the selection is cleared. With nothing
		/// selected it calls OnProjectOpen with null event args instead of OnANNSelect.
		/// </summary>
		private void TabControl_ANNs_SelChanged(object sender, SelectionChangedEventArgs e)
		{
			if (TabControl_ANNs.SelectedItem != null)
			{
				// The tab content is cast directly to Grid, so each ANN tab must hold a Grid as
				// its content or this line throws InvalidCastException.
				Grid annrows = (Grid)((TabItem)(TabControl_ANNs.SelectedItem)).Content;
				for (int t = 0; t < annrows.Children.Count; t++)
				{
					// If several DataGrids sit directly in the grid, the last one in Children
					// order ends up in myANNModelList.
					if (annrows.Children[t] as DataGrid != null) myANNModelList = (DataGrid)annrows.Children[t];
					if (annrows.Children[t] as Grid != null)
					{
						// Only TabControls that are direct children of a nested Grid are searched.
						// Controls nested deeper are not reached.
						foreach (TabControl ANN_tabs in ((Grid)annrows.Children[t]).Children.OfType<TabControl>())
						{
							for (int z = 0; z < ANN_tabs.Items.Count; z++)
							{
								if (ANN_tabs.Items[z] as TabItem != null)
								{
									TabItem tabitem = ANN_tabs.Items[z] as TabItem;
									// A field is set only when both the TabItem Name and the
									// content type match. Otherwise the field keeps the control it
									// referenced from an earlier selection.
									if (tabitem.Content as PlotView != null && tabitem.Name == "XY_annplot")
									{
										myANNxyPlot = tabitem.Content as PlotView;
									}
									else if (tabitem.Content as PlotView != null && tabitem.Name == "XE_annplot")
									{
										myANNxePlot = tabitem.Content as PlotView;
									}
									if (tabitem.Content as PlotView != null && tabitem.Name == "ANN_design")
										myANNPlot = tabitem.Content as PlotView;
									if (tabitem.Content as DataGrid != null && tabitem.Name == "ListANNSamples")
										myANNSampleList = tabitem.Content as DataGrid;
									if (tabitem.Content as DataGrid != null && tabitem.Name == "ANN_Weights")
										myANNWeights = tabitem.Content as DataGrid;
								}
							}
						}
					}
				}
				// Only the row named "row1" is resized, to the window's ActualHeight minus 330
				// pixels. For example, a window 930 tall gives a row 600 tall. GridLength rejects
				// negative sizes, so this assumes the window is at least 330 tall.
				for (int t = 0; t < annrows.RowDefinitions.Count; t++)
				{
					if (annrows.RowDefinitions.ElementAt(t).Name == "row1")
					{
						gridrow = annrows.RowDefinitions.ElementAt(t);
						gridrow.Height = new GridLength(ActualHeight - 330);
					}
				}
				// Called only after the control fields are refreshed, so OnANNSelect works on this
				// tab's controls rather than the previous tab's.
				OnANNSelect(sender, e);
			}
			else OnProjectOpen(sender, null);
		}

		/// <summary>
		/// Reads element 0 before anything else, so the collection must not be empty or ElementAt
		/// throws. Besides the returned object, it also sets the window fields wnw and, on the PLS
		/// path, aktiveplsmodel.
		/// </summary>
		private PredictionNew ANNModels2nmdl(ObservableCollection<ANNModel> annmodels)
		{
			// wnw is taken from the first model only, whatever the other models hold.
			wnw = annmodels.ElementAt(0).Nw;
			PredictionNew nirprediction = new PredictionNew();
			// IsChecked is a nullable bool, so an unchecked or indeterminate box leaves zeroing at
			// its default.
			if (myZeroing.IsChecked == true) nirprediction.zeroing = true;
			nirprediction.nc = annmodels.Count;
			nirprediction.nw = new int[nirprediction.nc];
			nirprediction.sw = new float[nirprediction.nc];
			nirprediction.ew = new float[nirprediction.nc];
			nirprediction.nw1 = new int[nirprediction.nc];
			nirprediction.l_db = new Spectra[nirprediction.nc];
			nirprediction.mn = new string[nirprediction.nc];
			nirprediction.nameeqa = new string[nirprediction.nc];
			nirprediction.eqa_ns = new int[nirprediction.nc];
			nirprediction.eqa_nw = new int[nirprediction.nc];
			nirprediction.scatt = new int[nirprediction.nc];
			nirprediction.scatt2 = new int[nirprediction.nc];
			nirprediction.signal = new int[nirprediction.nc];
			nirprediction.signal2 = new int[nirprediction.nc];
			nirprediction.OutlierPasses = new int[nirprediction.nc];
			nirprediction.TOutlier = new double[nirprediction.nc];
			// der and der2 are rectangular arrays with five entries per model. The non-score
			// branch below copies exactly five values into each row.
			nirprediction.der = new int[nirprediction.nc, 5];
			nirprediction.der2 = new int[nirprediction.nc, 5];
			// Only the outer dimension of these jagged arrays is allocated here. The inner arrays
			// are created in the branches below, so slots for models that skip a branch stay null.
			nirprediction.mscmean = new float[nirprediction.nc][];
			nirprediction.emsc_vector = new float[nirprediction.nc][];
			nirprediction.rf = new int[nirprediction.nc];
			nirprediction.eqa_mean = new float[nirprediction.nc];
			nirprediction.eqa_sec = new float[nirprediction.nc][];
			nirprediction.eqa_r2 = new float[nirprediction.nc][];
			nirprediction.eqa_secv = new float[nirprediction.nc][];
			nirprediction.Minx = new double[nirprediction.nc][];
			nirprediction.Maxx = new double[nirprediction.nc][];
			nirprediction.YMin = new float[nirprediction.nc];
			nirprediction.YMax = new float[nirprediction.nc];
			nirprediction.b0 = new float[nirprediction.nc][];
			nirprediction.bs = new float[nirprediction.nc][][];
			nirprediction.weights = new float[nirprediction.nc][][];
			nirprediction.calsamples = new string[nirprediction.nc][];
			nirprediction.cscores = new float[nirprediction.nc][][];
			nirprediction.pls1mean = new float[nirprediction.nc][];
			nirprediction.r = new float[nirprediction.nc][];
			nirprediction.network = new Accord.Neuro.ActivationNetwork[nirprediction.nc];
			nirprediction.UID = new string[nirprediction.nc];
			nirprediction.bias = new float[nirprediction.nc];
			nirprediction.slope = new float[nirprediction.nc];
            nirprediction.Unit = new string[nirprediction.nc];
            nirprediction.xUnit = new string[nirprediction.nc];
            nirprediction.yUnit = new string[nirprediction.nc];

            for (int t = 0; t < annmodels.Count; t++)
			{
				// These values are copied for every model. The PCA branch may later replace sw,
				// ew, nw, mn and nw1 with the PCA model's values.
				nirprediction.sw[t] = annmodels.ElementAt(t).Sw;
				nirprediction.ew[t] = annmodels.ElementAt(t).Ew;
				nirprediction.nw[t] = annmodels.ElementAt(t).Nw;
				nirprediction.nw1[t] = annmodels.ElementAt(t).Dc;
				nirprediction.mn[t] = annmodels.ElementAt(t).Mn;
				nirprediction.rf[t] = annmodels.ElementAt(t).Rf;
				nirprediction.network[t] = annmodels.ElementAt(t).network;
				nirprediction.YMin[t] = annmodels.ElementAt(t).Min;
				nirprediction.YMax[t] = annmodels.ElementAt(t).Max;
				nirprediction.bias[t] = (float)annmodels.ElementAt(t).Bias_adjustment;
				nirprediction.slope[t] = (float)annmodels.ElementAt(t).Slope_adjustment;

				// The branch is chosen by substring. Text containing "(PLS scores)" takes the PLS
				// path even if it also contains "(PCA scores)". Any other Source takes the
				// spectral preprocessing path.
				if (annmodels.ElementAt(t).Source.Contains("(PLS scores)"))
				{
					// The PLS model is found by comparing its UID with the ANN model's Database.
					// If none matches, the PLS slots for this model stay unset. If several match,
					// the last match's data remain.
					for (int u = 0; u < plsmodels.Count; u++)
						if (plsmodels.ElementAt(u).UID == annmodels.ElementAt(t).Database)
						{
							aktiveplsmodel = plsmodels.ElementAt(u);

							// For slot t, weights and loadings are factor count by Eqa_nw, r has
							// one value per factor, and pls1mean has Eqa_nw values.
							nirprediction.weights[t] = new float[aktiveplsmodel.factors.Count][];
							nirprediction.loadings[t] = new float[aktiveplsmodel.factors.Count][];
							nirprediction.pls1mean[t] = new float[aktiveplsmodel.Eqa_nw];
							nirprediction.r[t] = new float[aktiveplsmodel.factors.Count];
							nirprediction.factor[t] = aktiveplsmodel.Factor;

							// Rebuilds the PLS calibration set as a series whose spectrum for each
							// sample is its score vector, with the axis running from 1 to the
							// factor count. For example, 3 factors give Sw 1, Ew 3 and Nw 3, and
							// each Spect holds that sample's three scores.
							Serie serie = new Serie();
							serie.Created = DateTime.Now;
							serie.Sw = 1;
							serie.Ew = aktiveplsmodel.factors.Count;
							serie.Nw = aktiveplsmodel.factors.Count;
							serie.Mn = aktiveplsmodel.Mn;
							serie.Name = aktiveplsmodel.Name + " (PLS scores)";
							serie.Description = "PLS scores from " + aktiveplsmodel.UID;
							serie.UID = aktiveplsmodel.UID;

							Constituent constituent = new Constituent();
							constituent.Name = aktiveplsmodel.Name;
							constituent.Unit = aktiveplsmodel.Unit;
							constituent.Active = true;
							serie.constituents.Add(constituent);

							// Sample index v is also used as the index into each factor's Scores
							// list, so the scores must be stored in the same order as the samples.
							for (int v = 0; v < aktiveplsmodel.samples.Count; v++)
							{
								Sample sample = new Sample();
								sample.Name = aktiveplsmodel.samples.ElementAt(v).Name;
								sample.Id = aktiveplsmodel.samples.ElementAt(v).Id;
								sample.Spect = new float[aktiveplsmodel.factors.Count];
								for (int w = 0; w < aktiveplsmodel.factors.Count; w++)
									sample.Spect[w] = (float)aktiveplsmodel.factors.ElementAt(w).Scores.ElementAt(v);
								// Each sample gets one lab value: the entry whose constituent name
								// equals the PLS model name. If none matches, the value stays 0.
								sample.Lab = new float[1];
								for (int w = 0; w < aktiveplsmodel.samples.ElementAt(v).Labs.Length; w++)
									if (aktiveplsmodel.samples.ElementAt(v).Constituents[w] == aktiveplsmodel.Name)
										sample.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(v).Labs.ElementAt(w);
								serie.samples.Add(sample);
							}

							// Serie2spc converts the rebuilt score series into the Spectra stored
							// as this model's l_db entry.
							nirprediction.l_db[t] = Serie2spc(serie);

							for (int v = 0; v < aktiveplsmodel.factors.Count; v++)
							{
								nirprediction.weights[t][v] = new float[aktiveplsmodel.Eqa_nw];
								nirprediction.loadings[t][v] = new float[aktiveplsmodel.Eqa_nw];
								for (int w = 0; w < aktiveplsmodel.Eqa_nw; w++)
								{
									nirprediction.weights[t][v][w] = (float)aktiveplsmodel.factors.ElementAt(v).Weights[w];
									nirprediction.loadings[t][v][w] = (float)aktiveplsmodel.factors.ElementAt(v).Loadings[w];
								}
								// r holds the reciprocal of each factor's PLSSS value, one entry
								// per factor.
								nirprediction.r[t][v] = (float)(1 / aktiveplsmodel.factors.ElementAt(v).PLSSS);
							}
							for (int w = 0; w < aktiveplsmodel.Eqa_nw; w++)
							{
								nirprediction.pls1mean[t][w] = (float)aktiveplsmodel.XMean[w];
							}
						}
				}
				else if (annmodels.ElementAt(t).Source.Contains("(PCA scores)"))
				{
					// Uses the same UID-to-Database matching as the PLS branch, applied to the PCA
					// models.
					for (int u = 0; u < pcamodels.Count; u++)
						if (pcamodels.ElementAt(u).UID == annmodels.ElementAt(t).Database)
						{
							PCAModel pcamodel = pcamodels.ElementAt(u);
                            // Replaces the values copied from the ANN model at the top of the loop
                            // with the PCA model's own range and counts.
                            nirprediction.sw[t] = pcamodel.Sw;
                            nirprediction.ew[t] = pcamodel.Ew;
                            nirprediction.nw[t] = pcamodel.Nw;
                            nirprediction.mn[t] = pcamodel.Mn;
                            nirprediction.nw1[t] = pcamodel.Dc;
                            // pcascatt, pcader and the other pca fields are single values, not
                            // per-model arrays. With several PCA-based models, the last matched
                            // one decides them.
                            nirprediction.pcascatt = pcamodel.Scatter;
                            nirprediction.pcader = pcamodel.Der;

                            // A mean vector is kept only when it has more than one element. A
                            // one-element array becomes null, and null stays null.
                            if (pcamodel.Mscmean == null)             
							    nirprediction.pcamscmean = pcamodel.Mscmean;
							else if (pcamodel.Mscmean.Length > 1)
							    nirprediction.pcamscmean = pcamodel.Mscmean;
							else
							    nirprediction.pcamscmean = null;

							if (pcamodel.Emscmean == null)
							    nirprediction.pcaemscmean = pcamodel.Emscmean;
							else if (pcamodel.Emscmean.Length > 1)
							    nirprediction.pcaemscmean = pcamodel.Emscmean;
							else
							    nirprediction.pcaemscmean = null;

							// Both mean vectors are cleared again unless Scatter is 4 or 5, so
							// they only survive for those two settings.
							if (pcamodel.Scatter != 4 && pcamodel.Scatter != 5)
							{
								nirprediction.pcamscmean = null;
								nirprediction.pcaemscmean = null;
							}

							nirprediction.Eigenvalues = new float[pcamodel.factors.Count];
							// From here on, weights is a new array indexed by PCA factor rather
							// than by model.
							nirprediction.weights = new float[pcamodel.factors.Count][][];
							nirprediction.rmsepx = new float[pcamodel.factors.Count];

							// When XMean exists, its values are written into the existing pcamean
							// array, which must already hold at least XMean.Length elements.
							// Otherwise pcamean becomes a zero vector of Eqa_nw entries.
							if (pcamodel.XMean != null)
							{
								for (int v = 0; v < pcamodel.XMean.Length; v++)
								{
									nirprediction.pcamean[v] = (float)pcamodel.XMean[v];
								}
							}
							else
								nirprediction.pcamean = new float[pcamodel.Eqa_nw];

							if (pcamodel.XSd != null)
							{
								for (int v = 0; v < pcamodel.XSd.Length; v++)
								{
									nirprediction.pcasd[v] = (float)pcamodel.XSd[v];
								}
							}
							else
								nirprediction.pcasd = new float[pcamodel.Eqa_nw];

							// Each factor's weight vector is stored as a column of one-element
							// arrays. A factor with 100 weights gives 100 arrays of length 1.
							for (int v = 0; v < pcamodel.factors.Count; v++)
							{
								nirprediction.weights[v] = new float[pcamodel.factors.ElementAt(v).Weights.Length][];
								// When any factor is marked Selected, pcafactor is set to the
								// model-level Factor value, not to the index v.
								if (pcamodel.factors.ElementAt(v).Selected)
									nirprediction.pcafactor = pcamodel.Factor;
								nirprediction.rmsepx[v] = (float)pcamodel.factors.ElementAt(v).RMSEPX;
								nirprediction.Eigenvalues[v] = (float)pcamodel.factors.ElementAt(v).Eigenvalue;
								for (int w = 0; w < pcamodel.factors.ElementAt(v).Weights.Length; w++)
								{
									nirprediction.weights[v][w] = new float[1];
									nirprediction.weights[v][w][0] = (float)pcamodel.factors.ElementAt(v).Weights[w];
								}
							}
							// Builds a char flag array of length Nw with '1' where Oi is nonzero
							// and '0' where it is zero. For example, Oi {0, 2, 0} gives "010". Oi
							// must not be longer than Nw, and entries past Oi.Length stay '\0'.
							nirprediction.pcaoi = new char[pcamodel.Nw];
							for (int v = 0; v < pcamodel.Oi.Length; v++)
							{
								nirprediction.pcaoi[v] = '0';
								if (pcamodel.Oi[v] != 0)
									nirprediction.pcaoi[v] = '1';
							}
							// Stores the names of the first Ns calibration samples and their score
							// rows. cscores[t][v][w] is the score of sample v on factor w.
							nirprediction.calsamples[t] = new string[pcamodel.Ns];
							nirprediction.cscores[t] = new float[pcamodel.Ns][];
							for (int v = 0; v < pcamodel.Ns; v++)
							{
								nirprediction.calsamples[t][v] = pcamodel.samples.ElementAt(v).Name;
								nirprediction.cscores[t][v] = new float[pcamodel.factors.Count];
								for (int w = 0; w < pcamodel.factors.Count; w++)
								{
									nirprediction.cscores[t][v][w] = (float)pcamodel.factors.ElementAt(w).Scores.ElementAt(v);
								}
							}

							// The UID text records which PCA model supplied the scores.
							nirprediction.UID[t] = "PCA scores from " + pcamodel.UID;
						}
				}
				else
				{
					// The non-score path copies the model's preprocessing settings and the
					// correction vectors they need.
					nirprediction.scatt[t] = annmodels.ElementAt(t).Scatter;
					nirprediction.scatt2[t] = annmodels.ElementAt(t).Scatter2;
					nirprediction.signal[t] = annmodels.ElementAt(t).Signal;
					nirprediction.signal2[t] = annmodels.ElementAt(t).Signal2;
					for (int v = 0; v < 5; v++)
						nirprediction.der[t, v] = annmodels.ElementAt(t).Der[v];
					// Der2 is optional. When it is null, the der2 row for this model stays all
					// zeros.
					if (annmodels.ElementAt(t).Der2 != null)
						for (int v = 0; v < 5; v++)
							nirprediction.der2[t, v] = annmodels.ElementAt(t).Der2[v];

					// Setting 4 needs only mscmean, while 5 and 8 also need emsc_vector. The
					// model's stored vectors are preferred, with ScatterCorrection entries 0 and 1
					// used when Mscmean is null.
					if (nirprediction.scatt[t] == 4)
					{
						if (annmodels.ElementAt(t).Mscmean != null)
						{
							nirprediction.mscmean[t] = annmodels.ElementAt(t).Mscmean;
						}
						else
						{
							nirprediction.mscmean[t] = annmodels.ElementAt(t).ScatterCorrection[0];
						}
					}
					if (nirprediction.scatt[t] == 5 || nirprediction.scatt[t] == 8) 
					{
						if (annmodels.ElementAt(t).Mscmean != null)
						{
							nirprediction.mscmean[t] = annmodels.ElementAt(t).Mscmean;
							nirprediction.emsc_vector[t] = annmodels.ElementAt(t).Emscmean;
						}
						else
						{
							nirprediction.mscmean[t] = annmodels.ElementAt(t).ScatterCorrection[0];
							nirprediction.emsc_vector[t] = annmodels.ElementAt(t).ScatterCorrection[1];
						}
					}
					// The second scatter stage reads only from ScatterCorrection2 and has no
					// fallback like the first stage.
					if (nirprediction.scatt2[t] == 4)
					{
						nirprediction.mscmean2[t] = annmodels.ElementAt(t).ScatterCorrection2[0];
					}
					if (nirprediction.scatt2[t] == 5 || nirprediction.scatt2[t] == 8)
					{
						nirprediction.mscmean2[t] = annmodels.ElementAt(t).ScatterCorrection2[0];
						nirprediction.emsc_vector2[t] = annmodels.ElementAt(t).ScatterCorrection2[1];
					}
					// V[t] gets one row per first-dimension entry of SignalCorrection. The rows
					// are the model's own arrays, shared by reference.
					if (nirprediction.signal[t] == 1)
					{
						nirprediction.V[t] = new float[annmodels[t].SignalCorrection.GetLength(0)][];
						for (int w = 0; w < annmodels.ElementAt(t).SignalCorrection.GetLength(0); w++)
							nirprediction.V[t][w] = annmodels.ElementAt(t).SignalCorrection[w];
					}
					// Assigns V[t] as well, so when both signal settings are 1, V[t] ends up
					// holding the SignalCorrection2 rows.
					if (nirprediction.signal2[t] == 1)
					{
						nirprediction.V[t] = new float[annmodels[t].SignalCorrection2.GetLength(0)][];
						for (int w = 0; w < annmodels.ElementAt(t).SignalCorrection2.GetLength(0); w++)
							nirprediction.V[t][w] = annmodels.ElementAt(t).SignalCorrection2[w];
					}

					// An empty UID marks a model that works on spectra rather than on scores.
					nirprediction.UID[t] = "";
				}
				
				// These fields are copied for every model, whichever branch it took.
				nirprediction.nameeqa[t] = annmodels.ElementAt(t).Name;
				nirprediction.eqa_ns[t] = annmodels.ElementAt(t).Ns;
				nirprediction.eqa_mean[t] = annmodels.ElementAt(t).Mean;
				nirprediction.OutlierPasses[t] = annmodels.ElementAt(t).OutlierPasses;
				nirprediction.TOutlier[t] = (float)annmodels.ElementAt(t).TOutlier;
				nirprediction.eqa_nw[t] = annmodels.ElementAt(t).Eqa_nw;
				nirprediction.Minx[t] = annmodels.ElementAt(t).Minx;
				nirprediction.Maxx[t] = annmodels.ElementAt(t).Maxx;

                nirprediction.Unit[t] = annmodels[t].Unit;
                nirprediction.xUnit[t] = annmodels[t].xUnit;
                nirprediction.yUnit[t] = annmodels[t].yUnit;
            }
			return nirprediction;
		}

		/// <summary>
		/// Forwards mouse clicks to the parameterless overload, so both entry points share one code
		/// path.
		/// </summary>
		private void OnANNViewSelect(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			OnANNViewSelect();
		}

		private void OnANNViewSelect()
		{
		}

		/// <summary>
		/// The Select flag of the first selected row decides the direction for all selected rows.
		/// If it is false, all rows are marked and an orange series is added; otherwise all rows
		/// are unmarked and a series with automatic colouring is added. In this method, series are
		/// only added to the plots, never removed.
		/// </summary>
		private void OnANNSampleListSelChanged(object sender, SelectionChangedEventArgs e)
		{
			if (myANNSampleList.SelectedItems.Count > 0)
				if ((myANNSampleList.SelectedItems[0] as PCASample).Select == false)
				{
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						(myANNSampleList.SelectedItems[i] as PCASample).Select = true;
					}

					// Change XY_PlotView content
					PlotModel pm = myANNxyPlot.Model;
					// Each point uses Lab as x, the prediction Pre as y, size 4 and Hvalue as its
					// value. Its tag joins position and name, so position 7 and name S1 give "7 -
					// S1".
					sPoints = new List<ScatterPoint>();
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						sPoints.Add(new ScatterPoint((myANNSampleList.SelectedItems[i] as PCASample).Lab, (myANNSampleList.SelectedItems[i] as PCASample).Pre, 4, (myANNSampleList.SelectedItems[i] as PCASample).Hvalue, (myANNSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myANNSampleList.SelectedItems[i] as PCASample).Name));
					}
					if (sPoints.Count > 0)
					{
						ScatterSeries ss = new ScatterSeries();
						ss.ItemsSource = sPoints;
						ss.MarkerFill = OxyColors.Orange;
						ss.MarkerSize = 10;
						ss.Title = "";
						pm.Series.Add(ss);
						// The model is reassigned and invalidated with updateData true so the plot
						// re-reads the new series' ItemsSource.
						myANNxyPlot.Model = pm;
						myANNxyPlot.Model.InvalidatePlot(true);
						myANNxyPlot.InvalidatePlot(true);
					}
					// Change XE_PlotView content
					pm = myANNxePlot.Model;
					sPoints = new List<ScatterPoint>();
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						sPoints.Add(new ScatterPoint((myANNSampleList.SelectedItems[i] as PCASample).Lab, (myANNSampleList.SelectedItems[i] as PCASample).Diff, 4, (myANNSampleList.SelectedItems[i] as PCASample).Hvalue, (myANNSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myANNSampleList.SelectedItems[i] as PCASample).Name));
					}
					if (sPoints.Count > 0)
					{
						ScatterSeries ss = new ScatterSeries();
						ss.ItemsSource = sPoints;
						ss.MarkerFill = OxyColors.Orange;
						ss.MarkerSize = 10;
						ss.Title = "";
						pm.Series.Add(ss);
						myANNxePlot.Model = pm;
						myANNxePlot.Model.InvalidatePlot(true);
						myANNxePlot.InvalidatePlot(true);
					}
				}
				else
				{
					// The unselect branch builds the same two series but sets no MarkerFill, so
					// OxyPlot picks the marker colour.
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						(myANNSampleList.SelectedItems[i] as PCASample).Select = false;
					}

					// Change XY_PlotView content
					PlotModel pm = myANNxyPlot.Model;
					sPoints = new List<ScatterPoint>();
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						sPoints.Add(new ScatterPoint((myANNSampleList.SelectedItems[i] as PCASample).Lab, (myANNSampleList.SelectedItems[i] as PCASample).Pre, 4, (myANNSampleList.SelectedItems[i] as PCASample).Hvalue, (myANNSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myANNSampleList.SelectedItems[i] as PCASample).Name));
					}
					if (sPoints.Count > 0)
					{
						// Apart from the missing orange fill, this series matches the one added in
						// the select branch.
						ScatterSeries ss = new ScatterSeries();
						ss.ItemsSource = sPoints;
						ss.MarkerSize = 10;
						ss.Title = "";
						pm.Series.Add(ss);
						myANNxyPlot.Model = pm;
						myANNxyPlot.Model.InvalidatePlot(true);
						myANNxyPlot.InvalidatePlot(true);
					}
					// Change XE_PlotView content
					pm = myANNxePlot.Model;
					// Same as the XY series above, with Diff as y, for the residual plot.
					sPoints = new List<ScatterPoint>();
					for (int i = 0; i < myANNSampleList.SelectedItems.Count; i++)
					{
						sPoints.Add(new ScatterPoint((myANNSampleList.SelectedItems[i] as PCASample).Lab, (myANNSampleList.SelectedItems[i] as PCASample).Diff, 4, (myANNSampleList.SelectedItems[i] as PCASample).Hvalue, (myANNSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myANNSampleList.SelectedItems[i] as PCASample).Name));
					}
					if (sPoints.Count > 0)
					{
						ScatterSeries ss = new ScatterSeries();
						ss.ItemsSource = sPoints;
						ss.MarkerSize = 10;
						ss.Title = "";
						pm.Series.Add(ss);
						myANNxePlot.Model = pm;
						myANNxePlot.Model.InvalidatePlot(true);
						myANNxePlot.InvalidatePlot(true);
					}
				}
		}
	}
}
