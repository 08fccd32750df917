using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using OxyPlot.Wpf;
namespace GarteTix
{
	public partial class MainWindow : MetroWindow
    {
        #region Methods
        /// <summary>
        /// Rebuilds the validation sample list for the chosen model and submodel, then redraws the
        /// validation plot. For each sample with a usable reference value, the prediction is the
        /// mean of the results2 entries from Startfactor-1 up to Stopfactor-1, all taken at the
        /// level set by myllNoSamples.
        /// </summary>
        private void OnNewLOCALSubmodelMouseUp() // Click: New validation result selected in Data GRID (and submodel chosen)
		{
			int alcv12 = myNewLOCALModelData.SelectedIndex;
			int xt = 0;
			int j = 0;
			// Picks the results2 column from the constituent whose name matches the model name.
			// When aktiveplsmodel is set, the model's own index is used instead.
			for (int z = 0; z < tspc.nc; z++) if (newLOCALModels.ElementAt(alcv12).Name == tspc.const_name[z]) xt = z;
			if (aktiveplsmodel != null) xt = alcv12;

			if (myNewLOCALSubmodelData.SelectedIndex < 0) return; // No data selected

            int noSampA = (int)myllNoSamples.Value;

            ObservableCollection<ValSample> V = new ObservableCollection<ValSample>();
            int available = 0;
            // Samples whose value at [.,.,0,0] has magnitude 0.00001 or less are skipped. That
            // entry serves as the lab reference, so Position counts only the kept samples,
            // starting at 1.
            for (int i = 0; i < all; i++) if (Math.Abs(results2[i, xt + j, 0, 0]) > 0.00001)
                {
					available++;
					ValSample Samp = new ValSample();
					int k = 0;
					double pred = 0;
					// The bounds match how OnNoSamples_Changed builds submodels, where Startfactor
					// is fl+1 and Stopfactor is j1. For example, fl=2 and j1=5 average columns 2,
					// 3 and 4 here.
					for (int p = newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Startfactor - 1; p < newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Stopfactor; p++)
					{
						pred += results2[i, xt + j, noSampA, p];
						k++;
					}
					pred /= k;
					double sdx = 0;
					for (int p = newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Startfactor - 1; p < newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Stopfactor; p++)
					{
						sdx += (results2[i, xt + j, noSampA, p] - pred) * (results2[i, xt + j, noSampA, p] - pred);
					}
					// Sample variance (divides by k-1) of the per-column predictions around their
					// mean. It is stored as Sd without taking a square root.
					sdx /= (k - 1);

					Samp.Position = available;
					Samp.Name = tspc.l_samplename[i];
					Samp.NIRS = (float)pred;
					Samp.Lab = (float)results2[i, xt + j, 0, 0];
					Samp.Diff = Samp.NIRS - Samp.Lab;
					// t is the residual scaled by the submodel's SEP, and OnLOCALSelectOutliers
					// tests it against the t limit.
					Samp.t = (Samp.NIRS - Samp.Lab) / newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Sep;
					Samp.Sd = (float)sdx;
					// H and nH are read at the submodel's first column only.
					Samp.H = gHs[i, xt+j, noSampA, newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Startfactor-1];
					Samp.nH= nHs[i, xt + j, noSampA, newLOCALModels.ElementAt(alcv12).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).Startfactor - 1];
					Samp.T2 = Samp.H * newLOCALModels.ElementAt(alcv12).StartFactor;
					// Leverage from T2 and the model's sample count N. For example, T2=5 and N=101
					// give 5/100 + 1/101 ≈ 0.0599.
					Samp.L = Samp.T2 / (newLOCALModels.ElementAt(alcv12).NoSamples - 1) + 1.0f / newLOCALModels.ElementAt(alcv12).NoSamples; 
					// Cook's distance: squared residual over (StartFactor·Rmsep), times L/(1-L)².
					// It grows quickly as L approaches 1.
					Samp.Cd = Samp.Diff * Samp.Diff / (newLOCALModels.ElementAt(alcv12).StartFactor * newLOCALModels.ElementAt(alcv12).Rmsep) * Samp.L / ((1.0f - Samp.L) * (1.0f - Samp.L));
					V.Add(Samp);
				}
			myNewLOCALModelList.AutoGenerateColumns = false;
			myNewLOCALModelList.ItemsSource = V;
			PaintLOCALValPlot(V);
		}

		private void OnFactorChanged(object sender, RoutedEventArgs e) // Coordinated mylFirstFactor and mylMaxFactors
		{
			// Keeps the first factor from exceeding the maximum. When the maximum changes in
			// DefaultMode, the first factor is reset to half of it, so a maximum of 10 gives 5.
			if (mylFirstFactor != null && mylMaxFactors != null && sender.Equals(mylFirstFactor) && mylFirstFactor.Value > mylMaxFactors.Value) mylFirstFactor.Value = mylMaxFactors.Value;
			else if (mylFirstFactor != null && mylMaxFactors != null && sender.Equals(mylMaxFactors))
			{
				if (project.Mode=="DefaultMode") mylFirstFactor.Value = mylMaxFactors.Value / 2;
				else if (mylFirstFactor.Value > mylMaxFactors.Value) mylFirstFactor.Value = mylMaxFactors.Value;
				// Caps the maximum at the number of factors in the active PLS or PCA model.
				if (aktiveplsmodel!=null && mylMaxFactors.Value >= aktiveplsmodel.factors.Count) mylMaxFactors.Value = aktiveplsmodel.factors.Count;
				if (aktivepcamodel != null && mylMaxFactors.Value >= aktivepcamodel.factors.Count) mylMaxFactors.Value = aktivepcamodel.factors.Count;
			}
		}

		private void OnNoSamples_Changed(object sender, RoutedEventArgs e)
		{
			if ((sender.Equals(mylAddSSets) || sender.Equals(mylNoSamples)) && mylUpperSize != null)
			{
				// Upper subset size grows by √2 per added set and alternates between n·2^(s/2) and
				// 1.5·n·2^((s-1)/2). With n=100, s=2 gives 200, s=3 gives 300 and s=4 gives 400.
				if ((int)mylAddSSets.Value % 2 == 0) mylUpperSize.Text = ((int)mylNoSamples.Value * Math.Pow(Math.Sqrt(2), (int)(mylAddSSets.Value))).ToString();
				else mylUpperSize.Text = ((int)mylNoSamples.Value * 1.5 * Math.Pow(Math.Sqrt(2), (int)mylAddSSets.Value - 1)).ToString();
			}
			else if (sender.Equals(myllNoSamples))
			{
				// The level-driven recomputation below runs only while the results grid is shown.
				if (myNewLOCALModelGrid.Visibility != Visibility.Visible) return;
				// The chosen level can't exceed the number of added sample sets.
				if ((int)myllNoSamples.Value > (int)mylAddSSets.Value) myllNoSamples.Value = mylAddSSets.Value;
				if ((int)myllNoSamples.Value % 2 == 0) myllUpperSize.Text = ((int)mylNoSamples.Value * Math.Pow(Math.Sqrt(2), (int)(myllNoSamples.Value))).ToString();
				else myllUpperSize.Text = ((int)mylNoSamples.Value * 1.5 * Math.Pow(Math.Sqrt(2), (int)myllNoSamples.Value - 1)).ToString();

				LOCALModel pLM = myNewLOCALModelData.SelectedItem as LOCALModel;
				int tnr = myNewLOCALModelData.SelectedIndex;

				// Same column selection as in OnNewLOCALSubmodelMouseUp.
				int t = 0, j = 0;
				for (int z = 0; z < tspc.nc; z++) if (newLOCALModels.ElementAt(tnr).Name == tspc.const_name[z]) t = z;
				if (aktiveplsmodel != null) t = tnr;

				var reg = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
				Accord.Statistics.Models.Regression.Linear.SimpleLinearRegression smpl = null;
				int no = 0;
				for (int i = 0; i < all; i++) if (Math.Abs(results2[i, t + j, 0, 0]) > 0.00001)
					{ // LOCAL
						no++;
					}
				double[] data = new double[no], data2 = new double[no];
				no = 0;
				int ns=0;
				// The RMSEP grid for every (first, last) factor pair. Its size is one less than
				// the maximum factor count in each dimension.
				toplot = new float[(int)mylMaxFactors.Value - 1, (int)mylMaxFactors.Value - 1];
				int level = (int)myllNoSamples.Value;
				// Each pair fl<j1 defines one submodel that averages columns fl through j1-1. ns
				// numbers the submodels in creation order.
				for (int j1 = 1; j1 < (int)mylMaxFactors.Value; j1++)
				{ // LOCAL
					for (int fl = 1; fl < j1; fl++)
					{
						no = 0;
						double sd = 0;
						float pred = 0, sHt = 0, ScHt = 0;
						for (int i = 0; i < all; i++) if (Math.Abs(results2[i, t + j, level, 0]) > 0.00001)
							{ // LOCAL
								data[no] = 0;
								int j2 = 0;
								for (int l = fl; l < j1; l++)
								{
									data[no] += results2[i, t + j, level, l];
									j2++;
								}
								// data holds the averaged prediction and data2 the reference. sHt
								// and ScHt accumulate error sum and squared error for Bias, RMSEP
								// and SEP.
								data[no] = data[no] / j2;
								double pred2 = 0;
								for (int l = fl; l < j1; l++)
								{
									pred2 += (results2[i, t + j, level, l] - data[no]) * (results2[i, t + j, level, l] - data[no]);
								}
								pred2 /= (j2 - 1);

								data2[no] = results2[i, t + j, level, 0];


								sd += pred2;
								pred += (float)data[no];
								sHt += (float)(data[no] - data2[no]);
								ScHt += (float)((data[no] - data2[no]) * (data[no] - data2[no]));
								no++;
							}
						// Fits the reference against the averaged prediction. R2 is taken from
						// this fit.
						smpl = reg.Learn(data, data2);
						double[] Y = smpl.Transform(data);
						var sl = new Accord.Math.Optimization.Losses.SquareLoss(data);
						double residuals = sl.Loss(Y);

						LOCALSubmodel Submod = new LOCALSubmodel();
						for (int i = 0; i < data.GetLength(0); i++)
						{
							PCASample Samp = new PCASample();
							Samp.Pre = data[i];
							Samp.Lab = data2[i];
							Samp.Diff = Samp.Pre - Samp.Lab;
							Submod.samples.Add(Samp);
						}
						Submod.Pos = ns++ + 1;
						Submod.Startfactor = fl + 1;
						Submod.Stopfactor = j1;
						// RMSEP = sqrt(mean squared error). Bias = mean error. SEP =
						// sqrt((sum of squared errors - no*bias²)/(no-1)).
						Submod.Rmsep = (float)Math.Sqrt(ScHt / no);
						Submod.Bias = sHt / no;
						// Example: errors 1, -1 and 2 give ScHt=6 and no=3, so RMSEP=√2≈1.414,
						// Bias=0.667 and SEP=√(3-0.667)≈1.528. SEP stays at its default when only
						// one sample is present.
						if (no > 1) Submod.Sep = (float)Math.Sqrt(ScHt / (no - 1) - Submod.Bias * Submod.Bias * no / (no - 1));
						Submod.R2 = (float)smpl.CoefficientOfDetermination(data, data2);
						Submod.NoSamples = (int)mylNoSamples.Value * (int)Math.Pow(2, level);
						// Same size series as the upper-size text, so level 3 with 100 samples
						// gives 300.
						if (level % 2 == 0) Submod.NoSamples = (int)((int)mylNoSamples.Value * Math.Pow(Math.Sqrt(2), level));
						else Submod.NoSamples = (int)((int)mylNoSamples.Value * 1.5 * Math.Pow(Math.Sqrt(2), level-1));
						// Row is the last factor minus one, and the column is reversed from the
						// first factor. With a maximum of 10, fl=2 and j1=5 write cell [4,7].
						toplot[j1 - 1, (int)mylMaxFactors.Value-fl-1] = (float)Submod.Rmsep;
					}
				}
				Paint2DCorrelation(myNLOCALData2, toplot, (int)mylMaxFactors.Value - 1, 2, (int)mylMaxFactors.Value);

				OxyPlot.Annotations.RectangleAnnotation box = new OxyPlot.Annotations.RectangleAnnotation
				{
					MinimumX = pLM.StopFactor - 0.5,
					MaximumX = pLM.StopFactor + 0.5,
					MinimumY = pLM.StartFactor - 0.5,
					MaximumY = pLM.StartFactor + 0.5,
					StrokeThickness = 2,
					Text = "",
					Fill = OxyPlot.OxyColor.FromArgb(0, 0, 0, 0),
				};
			}
		}

		private void OnNewLOCALModelBack(object sender, RoutedEventArgs e)
		{
			ClearScreen();

			// ItemsSource must be cleared before Items.Clear, because WPF throws when items are
			// cleared while a source is bound.
			myNewLOCALModelData.ItemsSource = null;
			myNewLOCALModelData.Items.Clear();
			myNewLOCALModelData.Items.Refresh();
			myNewLOCALModelGrid.Visibility = Visibility.Hidden;
			myModelOutputLeft.Visibility = Visibility.Hidden;
			myNewLOCALModelInputGrid.Visibility = Visibility.Visible;
			myNewLOCALModelInput.Visibility = Visibility.Visible;
			myModelingLeft.Visibility = Visibility.Visible;

			// Discards the computed models so the next run starts from an empty collection.
			newLOCALModels = new ObservableCollection<LOCALModel>();
		}

		private void OnLOCALapply()
		{
			OnWarning("Missing prediction with LOCAL");
		}

		private void OnLOCALViewSummary(object sender, EventArgs e)
		{
			// An empty path means no summary was written, so nothing is opened.
			if (PDFfilename.Length > 0) Process.Start(PDFfilename);
		}

		private void OnLOCALViewDetails(object sender, EventArgs e)
		{
			if (XLSXfilename.Length > 0)
			{
				try
				{
					// Any failure to open the detail file is reported as a warning instead of
					// being thrown.
					Process.Start(XLSXfilename);
				}
				catch (Exception err)
				{
					string d = err.Message;
					OnWarning("No detailed output file for LOCAL created.");
				}
			}
		}

		private void OnLOCALModelListSelChanged(object sender, SelectionChangedEventArgs e)
		{
			int tnr = myNewLOCALModelData.SelectedIndex;

			// sPoints is replaced on every selection change. Each call adds new highlight series
			// on top of earlier ones, and OnLOCALModelUnselect clears them.
			sPoints = new List<OxyPlot.Series.ScatterPoint>();
			if (myNewLOCALModelList.SelectedItems.Count > 0)
			{
				OxyPlot.PlotModel pm = myNLOCALPlot.Model;
				OxyPlot.Series.ScatterSeries scatterSeries = new OxyPlot.Series.ScatterSeries();
				for (int i = 0; i < myNewLOCALModelList.SelectedItems.Count; i++)
				{
					// Point is (Lab, NIRS), with H as the point value and "Position - Name" as the
					// tag.
					sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewLOCALModelList.SelectedItems[i] as ValSample).Lab, (myNewLOCALModelList.SelectedItems[i] as ValSample).NIRS,
						ppsize, (myNewLOCALModelList.SelectedItems[i] as ValSample).H,
						(myNewLOCALModelList.SelectedItems[i] as ValSample).Position.ToString() + " - " + (myNewLOCALModelList.SelectedItems[i] as ValSample).Name));
				}
				if (sPoints.Count > 0)
				{
					scatterSeries = new OxyPlot.Series.ScatterSeries();
					scatterSeries.ItemsSource = sPoints;
					scatterSeries.MarkerSize = ppsize;
					scatterSeries.Title = "";
					pm.Series.Add(scatterSeries);
					myNLOCALPlot.Model = pm;
					myNLOCALPlot.Model.InvalidatePlot(true);
					myNLOCALPlot.InvalidatePlot(true);
				}

				pm = myNLOCALePlot.Model;
				sPoints = new List<OxyPlot.Series.ScatterPoint>();
				for (int i = 0; i < myNewLOCALModelList.SelectedItems.Count; i++)
				{
					// Second plot shows the residual (Diff) against Lab for the same selected
					// samples.
					sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewLOCALModelList.SelectedItems[i] as ValSample).Lab, 
						(myNewLOCALModelList.SelectedItems[i] as ValSample).Diff,
						ppsize, (myNewLOCALModelList.SelectedItems[i] as ValSample).H,
						(myNewLOCALModelList.SelectedItems[i] as ValSample).Position.ToString() + " - " + (myNewLOCALModelList.SelectedItems[i] as ValSample).Name));
				}
				if (sPoints.Count > 0)
				{
					scatterSeries = new OxyPlot.Series.ScatterSeries();
					scatterSeries.ItemsSource = sPoints;
					scatterSeries.MarkerSize = ppsize;
					scatterSeries.Title = "";
					pm.Series.Add(scatterSeries);
					myNLOCALePlot.Model = pm;
					myNLOCALePlot.Model.InvalidatePlot(true);
					myNLOCALePlot.InvalidatePlot(true);
				}
			}
		}

		private void OnLOCALModelUnselect(object sender, RoutedEventArgs e)
		{
			myNewLOCALModelList.UnselectAll();
			var pm = myNLOCALPlot.Model;
			// Walks backward so RemoveAt doesn't shift series not yet visited. The first series is
			// never removed, and only series without a TrackerKey count as highlights.
			for (int i = pm.Series.Count; i > 1; i--) if (pm.Series[i - 1].TrackerKey == null) pm.Series.RemoveAt(i - 1);
			pm.InvalidatePlot(true);
			myNLOCALPlot.InvalidatePlot(true);

			pm = myNLOCALePlot.Model;
			for (int i = pm.Series.Count; i > 1; i--) if (pm.Series[i - 1].TrackerKey == null) pm.Series.RemoveAt(i - 1);
			pm.InvalidatePlot(true);
			myNLOCALePlot.InvalidatePlot(true);

			LOCALstat.Text = "Samples \nin model: " + myNewLOCALModelList.Items.Count.ToString();
		}

		private void OnLOCALSelectRegular(object sender, EventArgs e)
		{
			// Shares the outlier counting, passing null for sender and args, which the target
			// doesn't read.
			OnLOCALSelectOutliers(null, null);
		}

		private void OnLOCALSelectOutliers(object sender, EventArgs e)
		{
			// Counts the samples in the validation list that fail any enabled test and shows the
			// count in LOCALstat. No samples are removed from the list.
			if (myNewLOCALModelData.SelectedIndex < 0) return; // No data selected

			int tnr = myNewLOCALModelData.SelectedIndex;

			LOCALModel pLM = newLOCALModels.ElementAt(tnr);

			ObservableCollection<PCASample> PCAplotList = myNewLOCALModelList.ItemsSource as ObservableCollection<PCASample>;
			myNewLOCALModelList.UnselectAll();

			int outlier;

			// Marks every sample in spc as kept before counting.
			for (int i = 0; i < spc.ns; i++) spc.l_delete[i] = 1;
			outlier = 0;

			// The warning dialog isn't awaited. With no test checked, the outlier count stays 0.
			if (lTOutlCh.IsChecked == false && lHOutlCh.IsChecked == false && lCDOutlCh.IsChecked == false) MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", "No outlier statistic selected: t value, global H value or Cook's distance)");
			else // At least one selection
			{
				for (int i = 0; i < myNewLOCALModelList.Items.Count; i++)
				{
					// A sample counts once, however many tests it fails.
					bool isOutlier = false;
					if (lTOutlCh.IsChecked == true && Math.Abs((myNewLOCALModelList.Items[i] as ValSample).t) > mylTOutl.Value) // Outlier samples
					{ isOutlier = true; }
					if (lHOutlCh.IsChecked == true && (myNewLOCALModelList.Items[i] as ValSample).H > GHlimit)
					{ isOutlier = true; }
					if (lCDOutlCh.IsChecked == true)
					{
						// Recomputes leverage from H with staf+1 factors and the current list size
						// n. This differs from the model-based L stored in each ValSample.
						double L = (myNewLOCALModelList.Items[i] as ValSample).H * (staf + 1) / (myNewLOCALModelList.Items.Count - 1) + 1.0 / myNewLOCALModelList.Items.Count;
						double Cd = ((myNewLOCALModelList.Items[i] as ValSample).NIRS - (myNewLOCALModelList.Items[i] as ValSample).Lab) * 
							((myNewLOCALModelList.Items[i] as ValSample).NIRS - (myNewLOCALModelList.Items[i] as ValSample).Lab) / 
							(pLM.StartFactor * pLM.Rmsep) * L / ((1.0 - L) * (1.0 - L));
						// Compared with the model's own Cook's distance limit.
						if (Cd > pLM.CDOutlier) // Outlier samples
						{ isOutlier = true; }
					}
					// Example: a sample with |t| above the limit and H above GHlimit still adds
					// just 1.
					if (isOutlier) outlier++;
				}
			}
			LOCALstat.Text = "Samples \nin model: " + myNewLOCALModelList.Items.Count.ToString() + "\noutlier: " + outlier.ToString();
			myNewLOCALModelList.Focus();
		}

		#endregion
	}
}
