/*
 * Builds one WPF tab for a set of ANN models and adds it to TabControl_ANNs. A model DataGrid sits
 * above two side-by-side tab controls. The left one shows one network's layer diagram and weight
 * table. The right one shows that same model's XY and XE plots and its sample list. Every view
 * below the model list is drawn from the model at index 0, whose network is cast to an
 * Accord.Neuro Network. The created controls are kept in window fields for the event handlers, and
 * the method ends by calling OnANNViewSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MahApps.Metro.Controls;
using System.Data.SQLite;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Math;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Renci.SshNet;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Numerics;

namespace GarteTix
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// annmodelss must hold at least one model, since annmodelss[index] is read without a
		/// check, and that model's network must be a Network with at least one layer. The set's
		/// UIDs go into l_annUID in the same call that adds the tab, so the two grow together.
		/// </summary>
		private void CreateANNTab(string title, ObservableCollection<ANNModel> annmodelss)
		{
			System.Windows.Controls.TabItem newTP = new System.Windows.Controls.TabItem();
			newTP.Header = title;

			// Create Grid - splitting tab in two rows. First, list of models, second the
			// ... views of the selected model
			Grid grid = new Grid();
			ColumnDefinition gridCol1 = new ColumnDefinition();
			grid.ColumnDefinitions.Add(gridCol1);
			RowDefinition gridRow1 = new RowDefinition();
			RowDefinition gridRow2 = new RowDefinition();
			gridRow1.Height = new GridLength(250);
			// The detail row's height is the window's current height less 330 pixels, fixed at
			// creation. The row is kept in the gridrow field.
			gridRow2.Height = new GridLength(ActualHeight - 330);
			grid.RowDefinitions.Add(gridRow1);
			grid.RowDefinitions.Add(gridRow2);
			gridRow2.Name = "row1";
			gridrow = gridRow2;

			//
			// Create MyANNModel datagrid
			//
			System.Windows.Controls.DataGrid DGs = new System.Windows.Controls.DataGrid();
			// A newly created DataGrid has no selection, so SelectedIndex is -1 here and index
			// always ends up 0. The views below therefore show the first model, which matches the
			// SelectedIndex = 0 set after binding.
			int index = DGs.SelectedIndex;
			// if row was not selected take first element of datagrid
			if (index < 0) index = 0;
			DGs.FrozenColumnCount = 2;
			DGs.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name", -1));
			DGs.Columns.Add(AddDataGridTextColumn("Unit", 60, false, "Unit", -1));
			DGs.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
			DGs.Columns.Add(AddDataGridTextColumn("Mean", 60, true, "Mean", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("Min", 60, true, "Min", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("Max", 60, true, "Max", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("SD", 60, true, "Sd", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("R²c", 60, true, "R2c", 4, "R² for calibration"));
			DGs.Columns.Add(AddDataGridTextColumn("RMSECV", 60, true, "Rmsecv", defaults[0].DecimalsResults));
			DGs.Columns.Add(AddDataGridTextColumn("R²cv", 60, true, "R2", 4, "R² for cross validation"));
			DGs.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn", -1));
			DGs.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated", -1));
			// Left clicks on the model list go to OnANNViewSelect, and the grid is also stored in
			// myANNModelList.
			DGs.MouseLeftButtonUp += OnANNViewSelect;
			DGs.FrozenColumnCount = 2;
			myANNModelList = DGs;
			// Name
			myANNModelList.Name = "Models_in_set";
			Style valstyle = new Style(typeof(DataGridCell));
			Binding valbind = new Binding("Validated") { StringFormat = "{0}" };
			valstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, valbind));
			// Column 12 is the thirteenth column added, Validated. Its cells get a tooltip bound
			// to the same property, so the value also appears on hover.
			DGs.Columns[12].CellStyle = valstyle;
			DGs.RowDetailsTemplateSelector = (DataTemplateSelector)this.Resources["TemplateSelector2"];
			// Row details come from the TemplateSelector2 resource and open only for the selected
			// row.
			DGs.RowDetailsVisibilityMode = System.Windows.Controls.DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
			DGs.AutoGenerateColumns = false;
			DGs.ItemsSource = annmodelss;
			DGs.SelectedIndex = 0;

			// Set context menu
			bool noinp = true;
			// noinp stays true only when every model has a non-empty Variables array, which
			// selects ANNModelsCM2. A single model with null or empty Variables selects
			// ANNModelsCM instead.
			for (int i = 0; i < annmodelss.Count; i++) if (annmodelss[i].Variables == null || annmodelss[i].Variables.Length == 0) noinp = false;
			if (noinp)
			{
				var dc = FindResource("ANNModelsCM2") as System.Windows.Controls.ContextMenu;
				DGs.ContextMenu = dc;
			}
			else
			{
				var dc = FindResource("ANNModelsCM") as System.Windows.Controls.ContextMenu;
				DGs.ContextMenu = dc;
			}

			DGs.CanUserAddRows = false;
			Grid.SetColumn(DGs, 0);
			Grid.SetRow(DGs, 0);
			grid.Children.Add(DGs);

			//
			// Create grid for 3 components
			//
			Grid grid2 = new Grid();
			ColumnDefinition newCol1 = new ColumnDefinition();
			ColumnDefinition newCol2 = new ColumnDefinition();
			// Equal star widths split the detail row into two halves, with network views on the
			// left and model results on the right.
			newCol1.Width = new GridLength(50, GridUnitType.Star);
			newCol2.Width = new GridLength(50, GridUnitType.Star);
			grid2.ColumnDefinitions.Add(newCol1);
			grid2.ColumnDefinitions.Add(newCol2);
			RowDefinition newRow1 = new RowDefinition();
			grid2.RowDefinitions.Add(newRow1);
			Grid.SetColumn(grid2, 0);
			Grid.SetRow(grid2, 1);
			grid.Children.Add(grid2);

			// Create TabControl for components
			System.Windows.Controls.TabControl ANN_View = new System.Windows.Controls.TabControl();
			Grid.SetColumn(ANN_View, 0);
			Grid.SetRow(ANN_View, 0);
			grid2.Children.Add(ANN_View);

			// Design tab
			System.Windows.Controls.TabItem DesignView = new System.Windows.Controls.TabItem();
			DesignView.Name = "ANN_design";
			DesignView.Header = "ANN design";
			// The plot model is assigned to myANNPlot only after all series and axes have been
			// added to it.
			myANNPlot = new PlotView();

			// offset[k] is the vertical spacing between nodes in column k of the diagram. Column 0
			// holds the inputs and column j+1 the neurons of layer j, so the array has one more
			// entry than there are layers.
			double[] offset = new double[((Network)annmodelss[index].network).Layers.Count() + 1];
			offset[0] = 1;
			var plotModel = new PlotModel();
			// Plot of inputs and of layers

			// 1. Plot inputs
			for (int i = 0; i < ((Network)annmodelss[index].network).Layers[0].InputsCount; i++)
			{
				var points = new List<DataPoint>();
				// Nodes are centred on zero: for n inputs, input i sits at offset*(i+1-(n+1)/2),
				// so 3 inputs give -1, 0 and 1. Each input gets a short stub from x=0.7 to its
				// marker at x=1.
				points.Add(new DataPoint(0.7, offset[0] * (i + 1 - (((Network)annmodelss[index].network).Layers[0].InputsCount + 1) / 2.0)));
				points.Add(new DataPoint(1, offset[0] * (i + 1 - (((Network)annmodelss[index].network).Layers[0].InputsCount + 1) / 2.0)));
				var line = new LineSeries() { LineStyle = LineStyle.Solid };
				line.StrokeThickness = stsize;
				line.Color = OxyColor.FromRgb(0, 0, 0);
				line.ItemsSource = points;
				line.TrackerFormatString = "";
				line.CanTrackerInterpolatePoints = false;
				plotModel.Series.Add(line);
			}
			for (int j = 0; j < ((Network)annmodelss[index].network).Layers.Count(); j++)
			{
				// When a layer narrows, its spacing grows by inputs/neurons so its column spans
				// about the same height as the one before. For example, 4 inputs at spacing 1 (y
				// from -1.5 to 1.5) feeding 2 neurons give spacing 2, with the neurons at -1 and
				// 1. A layer that is as wide or wider keeps the previous spacing.
				if (((Network)annmodelss[index].network).Layers[j].InputsCount > ((Network)annmodelss[index].network).Layers[j].Neurons.Count()) offset[j + 1] = offset[j] * ((Network)annmodelss[index].network).Layers[j].InputsCount / ((Network)annmodelss[index].network).Layers[j].Neurons.Count();
				else offset[j + 1] = offset[j];
				// One line for every input–neuron pair draws the full set of connections from
				// column j+1 to column j+2. The empty tracker strings keep these lines from
				// showing a tracker.
				for (int i = 0; i < ((Network)annmodelss[index].network).Layers[j].InputsCount; i++)
				{
					for (int h = 0; h < ((Network)annmodelss[index].network).Layers[j].Neurons.Count(); h++)
					{
						var points = new List<DataPoint>();
						points.Add(new DataPoint(j + 1, offset[j] * (i + 1 - (((Network)annmodelss[index].network).Layers[j].InputsCount + 1) / 2.0)));
						points.Add(new DataPoint(j + 2, offset[j + 1] * (h + 1 - (((Network)annmodelss[index].network).Layers[j].Neurons.Count() + 1) / 2.0)));
						var line = new LineSeries() { LineStyle = LineStyle.Solid };
						line.StrokeThickness = stsize;
						line.Color = OxyColor.FromRgb(0, 0, 0);
						line.ItemsSource = points;
						line.TrackerFormatString = "";
						line.CanTrackerInterpolatePoints = false;
						plotModel.Series.Add(line);
					}
				}
			}
			// Plots of layers

			var spoints = new List<ScatterPoint>();
			for (int k = 0; k < ((Network)annmodelss[index].network).Layers[0].InputsCount; k++)
			{
				// The fourth ScatterPoint argument is the point's value, which the {6} placeholder
				// in the tracker format shows as the 1-based neuron number.
				spoints.Add(new ScatterPoint(1, offset[0] * (k + 1 - (((Network)annmodelss[index].network).Layers[0].InputsCount + 1) / 2.0), 2.0 * ppsize, k + 1));
			}

			var scatterSeries1 = new ScatterSeries { MarkerType = MarkerType.Circle };
			scatterSeries1.ItemsSource = spoints;
			scatterSeries1.TrackerFormatString = "Input layer\nNeuron: {6}";
			plotModel.Series.Add(scatterSeries1);
			for (int k = 0; k < ((Network)annmodelss[index].network).Layers.Count(); k++)
			{
				spoints = new List<ScatterPoint>();
				for (int i = 0; i < ((Network)annmodelss[index].network).Layers[k].Neurons.Count(); i++)
				{
					spoints.Add(new ScatterPoint(k + 2, offset[k + 1] * (i + 1 - (((Network)annmodelss[index].network).Layers[k].Neurons.Count() + 1) / 2.0), 2.0 * ppsize, i + 1));
				}
				var scatterSeries2 = new ScatterSeries { MarkerType = MarkerType.Circle };
				// The last layer is labelled as the output layer and each earlier one as hidden
				// layer k+1.
				if (k == ((Network)annmodelss[index].network).Layers.Count() - 1) scatterSeries2.TrackerFormatString = "Output Layer\nNeuron: {6}";
				else scatterSeries2.TrackerFormatString = "Hidden Layer " + (k + 1).ToString() + "\nNeuron: {6}";
				scatterSeries2.ItemsSource = spoints;
				plotModel.Series.Add(scatterSeries2);
			}
			plotModel.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom });
			plotModel.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left });
			// Node columns run from x=1 to x=Layers+1, so the 0.7 minimum and the +1.3 maximum
			// leave 0.3 of margin on each side.
			plotModel.Axes.ElementAt(0).Maximum = ((Network)annmodelss[index].network).Layers.Count() + 1.3;
			plotModel.Axes.ElementAt(0).Minimum = 0.7;
			// The vertical range is symmetric about zero and sized from offset[0] and the largest
			// of layer 0's inputs and layer 1's inputs and outputs (layer 0's for a network with a
			// single layer), so a wider later column with a larger offset can fall outside
			// the range.
			int second = Math.Min(1, ((Network)annmodelss[index].network).Layers.Count() - 1);
			// For example, 3 inputs feeding a single layer of 1 neuron give second = 0 and a
			// largest count of 3, so the maximum is 1*((3+1)/2+1.3) = 3.3.
			plotModel.Axes.ElementAt(1).Maximum = offset[0] * ((Math.Max(((Network)annmodelss[index].network).Layers[0].InputsCount, Math.Max(((Network)annmodelss[index].network).Layers[second].InputsCount, ((Network)annmodelss[index].network).Layers[second].Output.Length)) + 1) / 2.0 + 1.3);
			plotModel.Axes.ElementAt(1).Minimum = -plotModel.Axes.ElementAt(1).Maximum;
			plotModel.Axes.ElementAt(0).IsAxisVisible = false;
			plotModel.Axes.ElementAt(1).IsAxisVisible = false;
			plotModel.PlotAreaBorderThickness = new OxyThickness(0);
			myANNPlot.Model = plotModel;
			DesignView.Content = myANNPlot;
			ANN_View.Items.Add(DesignView);


			// Weight plot
			System.Windows.Controls.TabItem WeightView = new System.Windows.Controls.TabItem();
			WeightView.Name = "ANN_Weights";
			WeightView.Header = "ANN Weights";
			ANN_View.Items.Add(WeightView);
			DataGrid weights = new DataGrid();
			weights.Name = "ANNWeights";
			// Rows of the weight table are string arrays, so each column binds to an array index.
			// [0] holds the row label and [i+1] the cell for neuron i, and the number of columns
			// comes from layer 0's neuron count only.
			weights.Columns.Add(AddDataGridTextColumn("Input", 100, true, "[0]", 6));
			// Add columns
			for (int i = 0; i < ((Network)annmodelss[index].network).Layers[0].Neurons.Count(); i++)
			{
				weights.Columns.Add(AddDataGridTextColumn("Output " + (i + 1).ToString(), 80, true, "[" + (i + 1).ToString() + "]", 6));
			}
			myANNWeights = weights;
			WeightView.Content = weights;
			List<string[]> weightlist = new List<string[]>();
			// The table starts with a blank row and a header row naming layer 0's neurons. Then
			// comes one row per input, holding the weight each neuron gives that input, formatted
			// to at most six decimals.
			string[] weightrow = new string[((Network)annmodelss[index].network).Layers[0].Neurons.Count() + 1];
			weightrow[0] = "";
			weightlist.Add(weightrow);
			weightrow = new string[((Network)annmodelss[index].network).Layers[0].Neurons.Count() + 1];
			weightrow[0] = "Input layer";
			for (int i = 0; i < ((Network)annmodelss[index].network).Layers[0].Neurons.Count(); i++)
			{
				weightrow[i + 1] = "Neuron " + (i + 1).ToString();
			}
			weightlist.Add(weightrow);
			for (int i = 0; i < ((Network)annmodelss[index].network).Layers[0].InputsCount; i++)
			{
				weightrow = new string[((Network)annmodelss[index].network).Layers[0].Neurons.Count() + 1];
				weightrow[0] = "Neuron " + (i + 1).ToString();
				for (int j = 0; j < ((Network)annmodelss[index].network).Layers[0].Neurons.Count(); j++)
				{
					// Weights[i] is neuron j's weight on input i, so each row reads one input
					// across all neurons of the layer.
					weightrow[j + 1] = (((Network)annmodelss[index].network).Layers[0].Neurons[j].Weights[i]).ToString("0.######");
				}
				weightlist.Add(weightrow);
			}
			for (int i = 1; i < ((Network)annmodelss[index].network).Layers.Count(); i++)
			{
				// Each later layer starts with a blank separator row and a header row labelled
				// Hidden layer i. The header's cells read Output for the last layer and Neuron k
				// otherwise, and one row per input of that layer follows.
				weightrow = new string[((Network)annmodelss[index].network).Layers[0].Neurons.Count() + 1];
				weightrow[0] = "";
				weightlist.Add(weightrow);
				weightrow = new string[((Network)annmodelss[index].network).Layers[i].Neurons.Count() + 1];
				weightrow[0] = "Hidden layer " + (i).ToString();
				for (int j = 0; j < ((Network)annmodelss[index].network).Layers[i].Neurons.Count(); j++)
				{
					if (i == ((Network)annmodelss[index].network).Layers.Count() - 1) weightrow[j + 1] = "Output";
					else weightrow[j + 1] = "Neuron " + (j + 1).ToString();
				}
				weightlist.Add(weightrow);
				for (int j = 0; j < ((Network)annmodelss[index].network).Layers[i].InputsCount; j++)
				{
					weightrow = new string[((Network)annmodelss[index].network).Layers[i].Neurons.Count() + 1];
					weightrow[0] = "Neuron " + (j + 1).ToString();
					for (int h = 0; h < ((Network)annmodelss[index].network).Layers[i].Neurons.Count(); h++)
					{
						weightrow[h + 1] = (((Network)annmodelss[index].network).Layers[i].Neurons[h].Weights[j]).ToString("0.######");
					}
					weightlist.Add(weightrow);
				}
			}
			weights.AutoGenerateColumns = false;
			weights.CanUserAddRows = false;
			weights.ItemsSource = weightlist;

			// modelplot
			System.Windows.Controls.TabControl modelview = new System.Windows.Controls.TabControl();
			Grid.SetColumn(modelview, 1);
			Grid.SetRow(modelview, 0);
			grid2.Children.Add(modelview);

			// XY plot
			System.Windows.Controls.TabItem xyvew = new System.Windows.Controls.TabItem();
			xyvew.Name = "XY_annplot";
			xyvew.Header = "XY plot";
			modelview.Items.Add(xyvew);
			PlotView xViewAnn = new PlotView();
			xyvew.Content = xViewAnn;
			myANNxyPlot = xViewAnn;
			// Both result plots are square, with a side equal to the smaller of half the window
			// width less 75 and the height less 380. For example, width 1200 and height 900 give
			// min(525, 520) = 520.
			double val = Math.Min((Width - 150) / 2.0, (ActualHeight - 380));
			myANNxyPlot.Height = val;
			myANNxyPlot.Width = val;

			// xe plot
			System.Windows.Controls.TabItem xevew = new System.Windows.Controls.TabItem();
			xevew.Name = "XE_annplot";
			xevew.Header = "XE plot";
			modelview.Items.Add(xevew);
			PlotView xeplot = new PlotView();
			xevew.Content = xeplot;
			myANNxePlot = xeplot;
			myANNxePlot.Height = val;
			myANNxePlot.Width = val;

			// Sample list
			System.Windows.Controls.TabItem Samples = new System.Windows.Controls.TabItem();
			Samples.Name = "ListANNSamples";
			Samples.Header = "ANN samples";
			System.Windows.Controls.DataGrid list = new System.Windows.Controls.DataGrid();
			list.Name = "List_ANN_Samples";
			Samples.Content = list;
			myANNSampleList = list;
			modelview.Items.Add(Samples);
			list.Columns.Add(AddDataGridTextColumn("Pos", 60, true, "Position", 0));
			list.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", -1));
			list.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", defaults[0].DecimalsResults));
			list.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", defaults[0].DecimalsResults));
			list.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "Diff", defaults[0].DecimalsResults));
			list.Columns.Add(AddDataGridTextColumn("t", 60, true, "t", 1));
			// Selection changes in the sample list go to OnANNSampleListSelChanged, and the list
			// is kept in myANNSampleList.
			list.SelectionChanged += OnANNSampleListSelChanged;
			var cm = FindResource("ANNSLCM") as System.Windows.Controls.ContextMenu;
			list.ContextMenu = cm;
			list.CanUserAddRows = false;

			ObservableCollection<PCASample> samp = new ObservableCollection<PCASample>();
			for (int i = 0; i < ((annmodelss.ElementAt(index)).Ns); i++)
			{
				PCASample ps = new PCASample();
				ps.Position = i + 1;
				ps.Name = ((annmodelss.ElementAt(index)).samples.ElementAt(i)).Name;
				// Pre, Lab, Diff and t are filled only for positions below samples.Count. t
				// divides the residual by the model's Sec, so Pre 10.5, Lab 10 and Sec 0.25 give
				// Diff 0.5 and t 2.
				if (((annmodelss.ElementAt(index)).samples.Count) > i)
				{
					ps.Pre = ((annmodelss.ElementAt(index)).samples.ElementAt(i)).Pre;
					ps.Lab = ((annmodelss.ElementAt(index)).samples.ElementAt(i)).Lab;
					ps.Diff = ps.Pre - ps.Lab;
					ps.t = (ps.Pre - ps.Lab) / (float)((annmodelss.ElementAt(index)).Sec);
				}
				ps.Select = false;
				samp.Add(ps);
			}
			myANNSampleList.AutoGenerateColumns = false;
			myANNSampleList.ItemsSource = samp;


			// toplot first holds Lab against Pre for the XY plot. It is then replaced by Lab
			// against the residual Pre - Lab for the XE plot, so after this method the field holds
			// the XE data. Both calls pass samp, whose positions line up with the plotted rows.
			toplot = new float[((annmodelss.ElementAt(index)).Ns), 2];
			for (int j = 0; j < (annmodelss.ElementAt(index)).Ns; j++)
			{
				toplot[j, 0] = (float)((annmodelss.ElementAt(index)).samples[j].Lab);
				toplot[j, 1] = (float)((annmodelss.ElementAt(index)).samples[j].Pre);
			}
			this.PaintValOnCanvas(xViewAnn, toplot, samp);
			toplot = new float[((annmodelss.ElementAt(index)).Ns), 2];
			for (int j = 0; j < (annmodelss.ElementAt(index)).Ns; j++)
			{
				toplot[j, 0] = (float)((annmodelss.ElementAt(index)).samples[j].Lab);
				toplot[j, 1] = (float)((annmodelss.ElementAt(index)).samples[j].Pre - (annmodelss.ElementAt(index)).samples[j].Lab);
			}
			this.PaintValOnCanvas(xeplot, toplot, samp);


			grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			newTP.Content = grid;
			newTP.IsSelected = true;
			// One UID array per tab is appended to l_annUID just before the tab is added, keeping
			// the list in step with the tabs this method adds.
			string[] UIDs = new string[annmodelss.Count];
			for (int i = 0; i < annmodelss.Count; i++) UIDs[i] = annmodelss[i].UID;
			l_annUID.Add(UIDs);
			TabControl_ANNs.Items.Add(newTP);
			// OnANNViewSelect, whose event-handler form is wired to clicks on the model grid, is
			// called here without arguments once the new tab is added and selected.
			this.OnANNViewSelect();
		}
	}
}
