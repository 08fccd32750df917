/*
 * Drives the results side of the new SVM/ANN modelling panel. A background worker passes text
 * through the shared woutput field and a command code through its progress value; the progress
 * handler turns that text into error messages or tab-separated grid rows, and the completion
 * handler shows either the ANN or the SVM result grids. Picking an SVM model rebuilds a C-by-gamma
 * heatmap of cross-validated RMSE and a per-submodel error plot, then plots the
 * lab-versus-predicted samples of the submodel with the lowest RMSECV. Range labels are recomputed
 * whenever granularity, C, sigma or step inputs change, and a factory maps kernel codes to Accord
 * kernels.
 */
using Accord.Statistics.Kernels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
		// (1) New SVM Panel 

		/// <summary>
		/// Progress chagned -> Running progress
		/// </summary>
        private void workerSVMANN_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The progress value doubles as a command code: -10 routes woutput to OnError, any
            // other negative shows it in a message box, 0 refreshes the parameter table, and
            // positives are a step count out of all. Both error branches clear wait.
            int progressCode = e.ProgressPercentage;
            if (progressCode == -10) //OnError
            {
                OnError(woutput); wait = false;
            }
            else if (progressCode < 0) //Error
            {
                System.Windows.MessageBox.Show(woutput);
                wait = false;
            }
            else if (progressCode == 0) //Update parameter block
            {
                // Detaching the source first makes the grid drop its old rows before the new list
                // is bound.
                this.myDGBlock.ItemsSource = null;
                this.myDGBlock.AutoGenerateColumns = false;

                List<string[]> pa = new List<string[]>();
                // Each newline-separated line becomes one row whose cells come from splitting on
                // tabs, so "C\t1\nG\t2" gives two rows of two cells.
                string[] lines = woutput.Split(new char[] { '\n' });
                for (int i = 0; i < lines.Length; i++) pa.Add(lines[i].Split(new char[] { '\t' }));
                this.myDGBlock.ItemsSource = pa;
            }
            else //Update progress
            {
                // The taskbar needs a fraction rather than a count, so 25 steps with all = 100
                // gives 0.25.
                pb.Maximum = all;
                pb.Value = e.ProgressPercentage;
                this.TaskbarItemInfo.ProgressValue = (double)e.ProgressPercentage / all;

                this.myTextBlock.Text = woutput;
                this.myDGBlock.ItemsSource = null;
                this.myDGBlock.AutoGenerateColumns = false;

                List<string[]> pa = new List<string[]>();
                string[] lines = woutput.Split(new char[] { '\n' });
                for (int i = 0; i < lines.Length; i++) pa.Add(lines[i].Split(new char[] { '\t' }));
                this.myDGBlock.ItemsSource = pa;
            }
        }

		/// <summary>
		/// Done -> Update New SVM model View screen
		/// </summary>
        private void workerSVMANN_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.myProject.IsEnabled = true;
            pb.Value = 0;
            this.TaskbarItemInfo.ProgressValue = 0;

            // The SVM panels are made visible by default; the ANN branch below hides them again.
            ClearScreen();
            myNewSVMModelGrid.Visibility = System.Windows.Visibility.Visible;
            myNewSVMModelData.Visibility = System.Windows.Visibility.Visible;
            myModelOutputLeft.Visibility = System.Windows.Visibility.Visible;
            this.myNewOptionsBtn.Visibility = System.Windows.Visibility.Hidden;

			// e.Error is tested first because BackgroundWorker throws when Result is read after a
			// faulted run. A result string starting with "Error" is reported as text; anything
			// else is cast to Parameter.
			if (e.Error != null)
				OnError(e.Error.Message);
			else if (e.Result.ToString().StartsWith("Error"))
				OnError(e.Result.ToString());
            else
            {
                Parameter p = (Parameter)e.Result;
                // ANN results have their own grid, and the return skips all SVM-specific setup.
                if (p.algorithm == "ANN")
                {
                    myNewSVMModelGrid.Visibility = System.Windows.Visibility.Hidden;
                    myNewSVMModelData.Visibility = System.Windows.Visibility.Hidden;
                    myNewANNModelGrid.Visibility = System.Windows.Visibility.Visible;
                    myNewANNModelData.Visibility = System.Windows.Visibility.Visible;
                    myNewANNModelData.AutoGenerateColumns = false;
                    myNewANNModelData.ItemsSource = newANNModels;
                    return;
                }

                this.myNewSVMModelData.AutoGenerateColumns = false;
                this.myNewSVMModelData.ItemsSource = newSVMModels;

                // Columns 9 to 11 of the submodel grid are shown by default and hidden again only
                // when the Parameter carries no tserie.
                myNewSVMSubmodelData.Columns[9].Visibility = Visibility.Visible;
                myNewSVMSubmodelData.Columns[10].Visibility = Visibility.Visible;
                myNewSVMSubmodelData.Columns[11].Visibility = Visibility.Visible;

                if (p.tserie == null)
                {
                    myNewSVMSubmodelData.Columns[9].Visibility = Visibility.Hidden;
                    myNewSVMSubmodelData.Columns[10].Visibility = Visibility.Hidden;
                    myNewSVMSubmodelData.Columns[11].Visibility = Visibility.Hidden;
				}

                // Selecting the first model and calling the handler directly fills the plots
                // without a click.
                myNewSVMModelData.SelectedIndex = 0;
                OnNewSVMModelMouseUp();
			}
        }

        private void OnNewSVMModelMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnNewSVMModelMouseUp();           
        }
        private void OnNewSVMModelMouseUp()
        {
            if (myNewSVMModelData.SelectedIndex < 0) return;

			int i = myNewSVMModelData.SelectedIndex;

            // The heatmap has stepsC rows and stepsS columns; C indices start at startC, while
            // gamma indices start at 0.
            int startC = (int)mysC.Value.Value; int stepsC = (int)mysCsteps.Value.Value;
            // Converts sigma to gamma as 1/(2σ²), so sigma 0.5 gives 2; the value is truncated to
            // int when passed to PaintHeatmap.
            double sigma = 1.0 / (mysSigma.Value.Value * mysSigma.Value.Value * 2.0);
            int stepsS = (int)mysGsteps.Value.Value;
            int a = 2;
            // Granularity index 0, 1 or 2 selects base 2, 10 or 100; any other index keeps 2.
            if (mysGranularity.SelectedIndex == 1) a = 10; else if (mysGranularity.SelectedIndex == 2) a = 100;
            toplot = new float[stepsC, stepsS];
            for (int j = 0; j < stepsC; j++)
                for (int jj = 0; jj < stepsS; jj++)
                {
                    // Searches linearly for a submodel with NumC == j + startC and NumG == jj,
                    // keeping the last match; cells with no match stay 0. With startC = -2, row 0
                    // looks for NumC -2.
                    int submodelIndex = -1;
                    for (int i1 = 0; i1 < (myNewSVMModelData.SelectedItem as SVMModel).submodels.Count; i1++)
                        if ((myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).NumC == j + startC && (myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).NumG == jj) submodelIndex = i1;
                    if (submodelIndex > -1) toplot[j, jj] = newSVMModels.ElementAt(i).submodels.ElementAt(submodelIndex).Rmsecv;
                }
            PaintHeatmap(this.myNSVMPlot2, toplot, stepsC, startC, stepsS, (int)sigma, a);

			// The second plot has one row per submodel holding its index, Sec, Rmsecv, BiasCV and
			// Rmsep.
			toplot = new float[(myNewSVMModelData.SelectedItem as SVMModel).submodels.Count, 5];
            for (int j = 0; j < (myNewSVMModelData.SelectedItem as SVMModel).submodels.Count; j++)
            {
                toplot[j, 0] = j;
                toplot[j, 1] = (myNewSVMModelData.SelectedItem as SVMModel).submodels[j].Sec;
                toplot[j, 2] = (myNewSVMModelData.SelectedItem as SVMModel).submodels[j].Rmsecv;
                toplot[j, 3] = (myNewSVMModelData.SelectedItem as SVMModel).submodels[j].BiasCV;
                toplot[j, 4] = (myNewSVMModelData.SelectedItem as SVMModel).submodels[j].Rmsep;
			}
            PaintSVMPlot(this.myNSVMPlot1, toplot);

			this.myNewSVMSubmodelData.AutoGenerateColumns = false;
            this.myNewSVMSubmodelData.ItemsSource = (myNewSVMModelData.SelectedItem as SVMModel).submodels;
			
				// Starting from 100000, this keeps the first submodel with the lowest Rmsecv; if
				// none is below that bound, index stays 0.
				double minrms = 100000;
                int index = 0;
                for (int i1 = 0; i1 < (myNewSVMModelData.SelectedItem as SVMModel).submodels.Count; i1++)
                {
                    if ((myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).Rmsecv < minrms)
                    {
                        minrms = (myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).Rmsecv;
                        index = i1;
                    }
                }
                // The best row is scrolled into view and selected, so the grid matches the plot
                // drawn next.
                this.myNewSVMSubmodelData.ScrollIntoView((myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(index));
                this.myNewSVMSubmodelData.SelectedIndex = index;

                PlotSVMPlotSubmodel(index);
        }
        /// <summary>
        /// Looks up a submodel by its C and gamma indices rather than its list position, and
        /// reports an error when no submodel has that pair.
        /// </summary>
        private void PlotSVMPlotSubmodel(int j, int jj)
        {
            int submodelIndex = -1;
            for (int i1 = 0; i1 < (myNewSVMModelData.SelectedItem as SVMModel).submodels.Count; i1++)
                if ((myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).NumC == j && (myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(i1).NumG == jj) submodelIndex = i1;
            if (submodelIndex == -1)
            {
                OnError("No SVM submodel found for C = " + j.ToString() +
                    " and Gamma = " + jj.ToString());
			}
            else
                PlotSVMPlotSubmodel(submodelIndex);
		}
        /// <summary>
        /// Here j is a position in the selected model's submodels list.
        /// </summary>
        private void PlotSVMPlotSubmodel(int j)
        {
			this.myNewSVMData.AutoGenerateColumns = false;
            this.myNewSVMData.ItemsSource = (myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(j).samples;

            // Ns rows are taken from the model; column 0 holds the lab value and column 1 the
            // prediction.
            float[,] toplot = new float[(myNewSVMModelData.SelectedItem as SVMModel).Ns, 2];
            for (int i1 = 0; i1 < (myNewSVMModelData.SelectedItem as SVMModel).Ns; i1++)
            {
                toplot[i1, 0] = (float)(myNewSVMModelData.SelectedItem as SVMModel).submodels[j].samples[i1].Lab;
                toplot[i1, 1] = (float)(myNewSVMModelData.SelectedItem as SVMModel).submodels[j].samples[i1].Pre;
            }

			ObservableCollection<PCASample> mys = (myNewSVMModelData.SelectedItem as SVMModel).submodels.ElementAt(j).samples;

            // D2Kind is a shared window field, reset before both canvases are painted with the
            // same points and samples.
            D2Kind = 0;
			PaintValOnCanvas(this.myNSVMPlot3, toplot, mys);
			PaintValOnCanvas(this.myNSVMePlot3, toplot, mys);
		}

        private void OnNewSVMSubmodelMouseUp(object sender, MouseButtonEventArgs e)
        {
			// The row index is used directly as a submodel position because the grid's ItemsSource
			// is that same list.
			if (myNewSVMSubmodelData.SelectedIndex < 0) return;
            int j = myNewSVMSubmodelData.SelectedIndex;
            PlotSVMPlotSubmodel(j);
		}

        private void OnNewSVMModelBack(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNewSVMModelData.ItemsSource = null;
            // Clearing Items is only allowed once ItemsSource is null, which is why the source is
            // detached first.
            myNewSVMModelData.Items.Clear();
			myNewSVMModelData.Items.Refresh();
			this.myNewSVMModelGrid.Visibility = System.Windows.Visibility.Hidden;
			this.myNewSVMModelInputGrid.Visibility = System.Windows.Visibility.Visible;
            this.myModelOutputLeft.Visibility = System.Windows.Visibility.Hidden;
            this.myModelingLeft.Visibility = System.Windows.Visibility.Visible;
            // A fresh collection makes the next run start with no models.
            newSVMModels = new ObservableCollection<SVMModel>();
        }
        /// <summary>
        /// Kernel code 0 gives Gaussian(Sigma); 1 gives Linear(Polynom) for degree 1 and Polynomial
        /// otherwise; 2 gives Laplacian(LSigma); 3 gives Sigmoid(Alpha, B). Any other code throws.
        /// </summary>
        private Accord.Statistics.Kernels.IKernel createKernel(Parameter para) 
		{
			if (para.kernel == 0) return (IKernel)new Accord.Statistics.Kernels.Gaussian(para.Sigma);
			else if (para.kernel == 1) 
			{
				if (para.Degree == 1) return (IKernel)new Linear(para.Polynom);
				else return (IKernel)(new Accord.Statistics.Kernels.Polynomial(para.Degree, para.Polynom));
			}
            else if (para.kernel == 2) return new Accord.Statistics.Kernels.Laplacian(para.LSigma);
            else if (para.kernel == 3) return new Accord.Statistics.Kernels.Sigmoid(para.Alpha, para.B);
            else throw new Exception();
		}

        private void OnSVMNo_Changed(object sender, RoutedEventArgs e)
        {
            // Base 10 is used when the granularity control is null; otherwise index 0, 1 or 2 sets
            // base 2, 10 or 100 and relabels the complexity caption.
            int a = 10;
            if (mysGranularity != null)
            {
                if (mysGranularity.SelectedIndex == 0)
                {
                    a = 2; sCLbL.Content = "Complexity (Pow(2))";
                }
                if (mysGranularity.SelectedIndex == 1)
                {
                    a = 10; sCLbL.Content = "Complexity (Pow(10))";
                }
                if (mysGranularity.SelectedIndex == 2)
                {
                    a = 100; sCLbL.Content = "Complexity (Pow(100))";
                }

                if (mysSigma != null && mysSigma.Value != null && mysSigma.Value != 0)
                {
                    // C spans a^C to a^(C+steps-1); with a = 2, C = -1 and 4 steps this shows "0.5
                    // - 4".
                    if (sC3LbL != null && mysC.Value != null) sC3LbL.Content = Math.Pow((double)a, (float)mysC.Value).ToString("0.#####")
                        + " - " + Math.Pow((double)a, (float)mysC.Value + (int)mysCsteps.Value - 1).ToString("0.#####") + " ";
                    // Sigma spans σ to σ·√(a^(steps-1)), with gamma in parentheses going from
                    // 1/(2σ²) down to 1/(2σ²·a^(steps-1)). For σ = 1, a = 10 and 3 steps, sigma
                    // runs 1 to 10 and gamma 0.5 to 0.005.
                    if (sGa3LbL != null && mysG.Value != null) sGa3LbL.Content = mysSigma.Value.ToString() + " - " + Math.Round((double)mysSigma.Value * Math.Sqrt(Math.Pow((double)a, (int)mysGsteps.Value - 1)), 4).ToString()
                       + " (" + Math.Round(1.0 / (2.0 * (double)mysSigma.Value * (double)mysSigma.Value), 4).ToString() + " -" + Math.Round(1.0 / (2.0 * (double)mysSigma.Value * (double)mysSigma.Value * Math.Pow((double)a, (int)mysGsteps.Value - 1)), 4).ToString() + ")";
                    if (sS3LbL != null && mysSigma.Value != null) sS3LbL.Content = "Gamma: " + (1.0f / (2.0f * (float)mysSigma.Value * (float)mysSigma.Value)).ToString("0.#####");
                }
                else
                {
                    // With sigma missing or zero the labels are blanked, since every gamma value
                    // divides by σ².
                    if (sC3LbL != null && mysC.Value != null) sC3LbL.Content = "";
                    if (sGa3LbL != null && mysG != null && mysG.Value != null) sGa3LbL.Content = "";
                    if (sS3LbL != null && mysSigma != null && mysSigma.Value != null) sS3LbL.Content = "Gamma: ";
                }
            }

            // These sender-specific updates run after the block above, and run even when the
            // granularity control is null, in which case they use a = 10.
            if ((sender.Equals(mysC) || sender.Equals(mysCsteps)) && sC3LbL != null && mysC.Value != null)
                sC3LbL.Content = Math.Pow((double)a, (float)mysC.Value).ToString("0.#####")
                    + " - " + Math.Pow((double)a, (float)mysC.Value + (int)mysCsteps.Value - 1).ToString("0.#####") + " ";
            // This variant prints the lower gamma unrounded and uses √a^(steps-1), which equals
            // √(a^(steps-1)) above.
            if ((sender.Equals(mysSigma) || sender.Equals(mysGsteps)) && sGa3LbL != null)
            {
                if (mysG.Value != null && mysSigma.Value != null && mysSigma.Value != 0)
                    sGa3LbL.Content = mysSigma.Value.ToString() + " (" + (1 / ((2.0 * mysSigma.Value) * mysSigma.Value)) + ") - " +
                       Math.Round((double)mysSigma.Value * Math.Pow(Math.Sqrt((double)a), (int)mysGsteps.Value - 1), 4).ToString() +
                        " (" + Math.Round(1.0 / (2.0 * (double)mysSigma.Value * (double)mysSigma.Value * Math.Pow((double)a, (int)mysGsteps.Value - 1)), 4).ToString() + ")";
                else sGa3LbL.Content = "";
            }
            if (sender.Equals(mysSigma) && sS3LbL != null)
            {
                if (mysSigma.Value != null && mysSigma.Value != 0) sS3LbL.Content = "Gamma: " + (1.0f / (2.0f * (float)mysSigma.Value * (float)mysSigma.Value)).ToString("0.#####");
                else sS3LbL.Content = "Gamma: ";
            }
        }
        private void OnSVMapply(object sender, RoutedEventArgs e)
        {
            OnSVMapply();
        }
        private void OnSVMapply()
        {
            // Scoring needs an existing machine in svm; without one, only a warning is shown.
            if (svm == null) { OnWarning("Please create a machine first."); return; }

            double[][] X = null;
            double[] Y = null;

            double[] svmout = svm.Score(X);
            // r is Accord's coefficient of determination between scores and targets; the loop then
            // averages squared residuals without a root, so residuals 1 and 3 give (1+9)/2 = 5.
            double r = Accord.Statistics.Tools.Determination(svmout, Y);
            double rms = 0;
            for (int i = 0; i < svmout.Length; i++)
            {
                rms = rms + ((Y[i] - svmout[i]) * (Y[i] - svmout[i]));
            }
            rms = rms / svmout.Length;

            OnError(r.ToString() + "-" + rms.ToString() + " Missing");
        }
    }
}
