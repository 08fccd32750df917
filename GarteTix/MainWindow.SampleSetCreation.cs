/*
 * Builds new sample sets for the open project in three ways. It can simulate spectra from Gaussian
 * bands with generated reference values, build a fixed two-band test spectrum, or search existing
 * series and merge the matching samples into one series. For the search path,
 * OnCreateNewSampleSet2 opens the search panel, OnCreateNewSampleSet22 fills DGSelectedSamples and
 * the range grid DGWR, and OnSSClose merges the selected rows on the selected range. Each creation
 * path ends with the same Question dialog for name, description and group, and only a confirmed
 * dialog appends the series to project.series and adds a Message to history. The last handlers
 * switch the window between the sample table and spectra views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Accord.IO;
using Accord.MachineLearning;
using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Linear;
using GarteTix;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using RDotNet;
using Color = System.Windows.Media.Color;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using LineSeries = OxyPlot.Series.LineSeries;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using ScatterPoint = OxyPlot.Series.ScatterPoint;
using ScatterSeries = OxyPlot.Series.ScatterSeries;
using Thickness = System.Windows.Thickness;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using UserControl = System.Windows.Controls.UserControl;
using Visibility = System.Windows.Visibility;

namespace GarteTix {
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow {
		/// <summary>
		/// Simulates a spectra set from the CreateSampleSet settings. The peak matrix holds one row
		/// per constituent: column 0 is the band centre, 1 its width, 2 its height factor and 3 the
		/// target correlation used for constituents 2 and 3.
		/// </summary>
		private void OnCreateNewSampleSet(object sender, RoutedEventArgs e) {
			var createSampleSet = new CreateSampleSet();
			createSampleSet.ShowDialog();

			// Everything up to the closing brace runs only on a confirmed dialog; ClearScreen and
			// OnProjectRead at the end run either way.
			if (createSampleSet.Ok) {
				var r = new Random();
				var s = new Serie();
				s.Nw = createSampleSet.nw;
				// The x axis is the point index, from 1 to nw, with step 1.
				s.Sw = 1;
				s.Ew = createSampleSet.nw;
				s.Dc = 0;
				s.xUnit = "data point";
				s.yUnit = "absorbance";
				s.Source = "other";
				s.Type = "spectra";
				// Creates one Constituent per requested constituent, numbered from 1 in its name,
				// although only the first three later receive values and bands.
				for (var i = 0; i < createSampleSet.nc; i++) {
					var c = new Constituent(i, "constituent_" + (i + 1), "units", true, false);
					s.constituents.Add(c);
				}

				wnc = createSampleSet.nc;
				wnw = createSampleSet.nw;
				var p1 = new double[createSampleSet.ns];
				var ly1 = new double[createSampleSet.ns];
				var p2 = new double[createSampleSet.ns];
				var ly2 = new double[createSampleSet.ns];
				var p3 = new double[createSampleSet.ns];
				// Reference values for constituent 1 form an even ramp, for example 25, 50, 75,
				// 100 for ns = 4. p1 is the same ramp plus uniform noise from -0.1 to 0.0999,
				// because Next excludes its upper bound.
				for (var i = 0; i < createSampleSet.ns; i++) {
					ly1[i] = 100.0 / createSampleSet.ns * (i + 1);
					p1[i] = ly1[i] + r.Next(-1000, 1000) / 10000.0;
				}

				var ls = new OrdinaryLeastSquares();
				if (createSampleSet.nc > 1) {
					// Fits ly1 on p1 and keeps x as fitted minus actual, which is a residual
					// series with zero correlation to p1.
					var slr = ls.Learn(p1, ly1);
					var x = slr.Transform(p1);
					for (var i = 0; i < createSampleSet.ns; i++) x[i] -= ly1[i];
					var c = createSampleSet.peak[1, 3];
					// Both deviations are population values (divide by the count). Each lambda
					// calls Average once per element.
					var sd_r1 = Math.Sqrt(x.Sum(d => (d - x.Average()) * (d - x.Average())) / x.Count());
					var sd_p1 = Math.Sqrt(p1.Sum(d => (d - p1.Average()) * (d - p1.Average())) / p1.Count());
					// Mixes p1 and the residual so that p2 has correlation exactly c with p1,
					// because the two weighted terms have equal variance sd_r1²·sd_p1². A c
					// outside -1..1 makes the square root NaN.
					for (var i = 0; i < createSampleSet.ns; i++)
						p2[i] = c * sd_r1 * p1[i] + x[i] * sd_p1 * Math.Sqrt(1 - c * c);
					slr = ls.Learn(p2, ly1);
					var n = new double[createSampleSet.ns];
					for (var i = 0; i < createSampleSet.ns; i++)
						n[i] = p2[i] * Math.Abs(slr.Slope) + ly1.Average() - p2.Average() * Math.Abs(slr.Slope);
					p2 = n;
				}

				// Constituent 3 is built the same way, but from a fresh noisy copy p3 of the ramp,
				// so ly2 has correlation peak[2,3] with p3 rather than with p1.
				if (createSampleSet.nc > 2) {
					for (var i = 0; i < createSampleSet.ns; i++) p3[i] = ly1[i] + r.Next(-1000, 1000) / 10000.0;
					var slr = ls.Learn(p3, ly1);
					var x = slr.Transform(p3);
					for (var i = 0; i < createSampleSet.ns; i++) x[i] -= ly1[i];
					var c = createSampleSet.peak[2, 3];
					var sd_r1 = Math.Sqrt(x.Sum(d => (d - x.Average()) * (d - x.Average())) / x.Count());
					var sd_p1 = Math.Sqrt(p3.Sum(d => (d - p3.Average()) * (d - p3.Average())) / p3.Count());
					for (var i = 0; i < createSampleSet.ns; i++)
						ly2[i] = c * sd_r1 * p3[i] + x[i] * sd_p1 * Math.Sqrt(1 - c * c);
					slr = ls.Learn(ly2, ly1);
					var n = new double[createSampleSet.ns];
					for (var i = 0; i < createSampleSet.ns; i++)
						n[i] = ly2[i] * Math.Abs(slr.Slope) + ly1.Average() - ly2.Average() * Math.Abs(slr.Slope);
					ly2 = n;
				}

				// Builds ns samples. Lab values are filled only for the first three constituents,
				// taken from ly1, p2 and ly2.
				for (var i = 0; i < createSampleSet.ns; i++) {
					var sample = new Sample();
					sample.Sn = "";
					sample.Position = i + 1;
					sample.Name = "Sample " + (i + 1);
					sample.Id = "";
					sample.Code = "";
					sample.Selected = true;
					if (createSampleSet.nc > 0) sample.Lab[0] = (float) ly1[i];
					if (createSampleSet.nc > 1) sample.Lab[1] = (float) p2[i];
					if (createSampleSet.nc > 2) sample.Lab[2] = (float) ly2[i];
					for (var j = 0; j < createSampleSet.nw; j++) {
						// Each band adds GetY at point j+1, scaled by the sample's reference
						// value, the band's height factor and 5.
						var y = GetY(j + 1, createSampleSet.peak[0, 0], createSampleSet.peak[0, 1]) *
						        (ly1[i] * createSampleSet.peak[0, 2]) * 5;
						if (createSampleSet.nc > 1)
							y += GetY(j + 1, createSampleSet.peak[1, 0], createSampleSet.peak[1, 1]) *
							     (p2[i] * createSampleSet.peak[1, 2]) * 5;
						if (createSampleSet.nc > 2)
							y += GetY(j + 1, createSampleSet.peak[2, 0], createSampleSet.peak[2, 1]) *
							     (ly2[i] * createSampleSet.peak[2, 2]) * 5;
						// Divides the summed bands by 2·ns. With ns = 10, a single band at its
						// centre with value 100 and factor 1 gives 2.5066·100·5/20 ≈ 62.7.
						sample.Spect[j] = (float) (y / 2 / createSampleSet.ns);
						if (createSampleSet.noise) // noise
							sample.Spect[j] += (float) (r.Next(-1000, 1001) * createSampleSet.anoise / 100000.0);
						if (createSampleSet.baseline)
							sample.Spect[j] += (i + 1) / (createSampleSet.ns / (float) createSampleSet.abaseline);
						if (createSampleSet.scatter)
							sample.Spect[j] += j / (createSampleSet.nw / (float) createSampleSet.ascatter);
					}

					s.samples.Add(sample);
				}

				// Places the new series after every series already in the project.
				s.Position = project.series.Count() + 1;
				// The generated description records the simulation parameters and is shown in the
				// dialog for editing.
				s.Description = "Simulation of Gaussian distribution:\nns: " + createSampleSet.ns + ", nc: " +
				                createSampleSet.nc + "\npeak 1: " + createSampleSet.peak[0, 0] + " - " +
				                createSampleSet.peak[0, 1] + " - " + createSampleSet.peak[0, 2];
				if (createSampleSet.nc > 1)
					s.Description += "\npeak 2: " + createSampleSet.peak[1, 0] + " - " + createSampleSet.peak[1, 1] +
					                 " - " + createSampleSet.peak[1, 2];
				if (createSampleSet.nc > 2)
					s.Description += "\npeak 3: " + createSampleSet.peak[2, 0] + " - " + createSampleSet.peak[2, 1] +
					                 " - " + createSampleSet.peak[2, 2];
				if (createSampleSet.nc > 1) s.Description += "\ncorr: " + createSampleSet.peak[1, 3];
				if (createSampleSet.nc > 2) s.Description += ", " + createSampleSet.peak[2, 3];
				s.Description += "\n";
				if (createSampleSet.noise) s.Description += "noise: " + createSampleSet.anoise;
				if (createSampleSet.baseline) s.Description += " baseline: " + createSampleSet.abaseline;
				if (createSampleSet.scatter) s.Description += " slope: " + createSampleSet.ascatter;
				s.Group = "Simulated spectra";
				s.Mn = "";
				s.Name = "New set";
				s.Created = DateTime.Now;
				// Reuses the generic Question dialog: myName holds the name, myID the description,
				// myGroups the group choice, and rows r03 and r05 are collapsed.
				var createNewSampleSet = new Question();
				createNewSampleSet.Title = "Enter information";
				createNewSampleSet.SkipLbL.Content = "Name for sample set:";
				createNewSampleSet.mySkip.Visibility = Visibility.Hidden;
				createNewSampleSet.myName.Visibility = Visibility.Visible;
				createNewSampleSet.myName.Text = s.Name;
				createNewSampleSet.myName.Focus();
				createNewSampleSet.StartLbL.Content = "Description:";
				createNewSampleSet.myStart.Visibility = Visibility.Hidden;
				createNewSampleSet.myID.Visibility = Visibility.Visible;
				createNewSampleSet.myID.Text = s.Description;
				createNewSampleSet.GroupLbL.Content = "Group:";
				createNewSampleSet.myGroup.Visibility = Visibility.Hidden;
				createNewSampleSet.GroupLbL.Visibility = Visibility.Visible;
				createNewSampleSet.myGroup.Text = s.Group;
				createNewSampleSet.myGroups.Visibility = Visibility.Visible;
				// The HashSet removes duplicate groups. The empty entry allows no group, and the
				// default group is offered even if no series uses it yet.
				var gp = new HashSet<string>();
				gp.Add("");
				gp.Add(s.Group);
				for (var i = 0; i < series.Count; i++) {
					if (series.ElementAt(i).Group != null) gp.Add(series.ElementAt(i).Group.Trim());
				}

				createNewSampleSet.myGroups.ItemsSource = gp;
				createNewSampleSet.myGroups.SelectedIndex = 0;
				createNewSampleSet.myGroups.SelectedValue = s.Group;
				createNewSampleSet.ListLbL.Visibility = Visibility.Visible;
				createNewSampleSet.ListLbL.Content = "Sample sets in project:";
				createNewSampleSet.ListLbL.Margin = new Thickness(0, 10, 5, 5);
				createNewSampleSet.myListSC.Visibility = Visibility.Visible;
				createNewSampleSet.myListSC.Margin = new Thickness(0, 10, 5, 5);
				createNewSampleSet.r03.Height = new GridLength(0);
				createNewSampleSet.r05.Height = new GridLength(0);
				createNewSampleSet.c0.Width = new GridLength(150);
				createNewSampleSet.Width = 410;
				createNewSampleSet.checkname = true;
				// Lists the names already in project.series for comparison while the user types
				// the new name.
				for (var i = 0; i < project.series.Count; i++) {
					createNewSampleSet.myList.Children.Add(new TextBox {
						Text = project.series.ElementAt(i).Name,
						BorderThickness = new Thickness(0)
					});
				}

				if (createNewSampleSet.ShowDialog() == true) {
					// The history message is built before the dialog values are copied in, so it
					// records the default name and the generated description.
					var m = new Message("", "", s.Name, "created a new serie " +
					                                    s.Name + ", " + s.Description, key[0] + "." + key[1], Environment.UserName);
					history.Add(m);
					s.Name = createNewSampleSet.name;
					s.Description = createNewSampleSet.id;
					s.Group = createNewSampleSet.myGroups.Text;
					project.series.Add(s);
					all_o = s.Ns;
				}
			}

			// Runs whether or not a set was created, so the screen is rebuilt from the project
			// each time.
			ClearScreen();
			OnProjectRead();
		}

		/// <summary>
		/// Creates a fixed test series with one 20-point sample. The first 10 points hold two bands
		/// of width 1, centred at 2 and 7, the second twice as high; they are repeated in points 10
		/// to 19. Unlike the simulated path, the screen is not refreshed afterwards.
		/// </summary>
		private void OnCreateNewSampleSet1(object sender, RoutedEventArgs e) {
			var s = new Serie();
			s.Nw = 20;
			s.Sw = 1;
			s.Ew = 20;
			s.Dc = 0;
			s.xUnit = "data point";
			s.yUnit = "absorbance";
			s.Source = "other";
			s.Type = "spectra";
			wnc = 0;
			wnw = 20;
			// The loop runs once.
			for (var i = 0; i < 1; i++) {
				var sample = new Sample();
				sample.Sn = "";
				sample.Position = i + 1;
				sample.Name = "Sample " + (i + 1);
				sample.Id = "";
				sample.Code = "";
				sample.Selected = true;
				for (var j = 0; j < 10; j++) {
					// At j = 1 (x = 2) the first band gives √(2π) ≈ 2.5066 and the second about
					// 2.5066·e^-12.5, so the stored value is about 1.2533.
					var y = GetY(j + 1, 2.0, 1.0) * (i + 1);
					y += GetY(j + 1, 7.0, 1.0) * ((i + 1) * 2);
					sample.Spect[j] = (float) (y / 2.0);
				}

				// Copies points 0 to 9 into 10 to 19 before point 0 is overwritten, so point 10
				// keeps the computed value.
				sample.Spect[10] = sample.Spect[0];
				sample.Spect[11] = sample.Spect[1];
				sample.Spect[12] = sample.Spect[2];
				sample.Spect[13] = sample.Spect[3];
				sample.Spect[14] = sample.Spect[4];
				sample.Spect[15] = sample.Spect[5];
				sample.Spect[16] = sample.Spect[6];
				sample.Spect[17] = sample.Spect[7];
				sample.Spect[18] = sample.Spect[8];
				sample.Spect[19] = sample.Spect[9];
				sample.Spect[0] = 0.01735f;
				s.samples.Add(sample);
			}

			s.Position = project.series.Count() + 1;
			s.Description = "Simulation of Gaussian distribution";
			s.Group = "Simulated spectra";
			s.Mn = "";
			s.Name = "New set";
			s.Created = DateTime.Now;
			var createNewSampleSet = new Question();
			createNewSampleSet.Title = "Enter information";
			createNewSampleSet.SkipLbL.Content = "Name for sample set:";
			createNewSampleSet.mySkip.Visibility = Visibility.Hidden;
			createNewSampleSet.myName.Visibility = Visibility.Visible;
			createNewSampleSet.myName.Text = s.Name;
			createNewSampleSet.myName.Focus();
			createNewSampleSet.StartLbL.Content = "Description:";
			createNewSampleSet.myStart.Visibility = Visibility.Hidden;
			createNewSampleSet.myID.Visibility = Visibility.Visible;
			createNewSampleSet.GroupLbL.Content = "Group:";
			createNewSampleSet.myGroup.Visibility = Visibility.Hidden;
			createNewSampleSet.GroupLbL.Visibility = Visibility.Visible;
			createNewSampleSet.myGroups.Visibility = Visibility.Visible;
			var gp = new HashSet<string>();
			gp.Add("");
			// Unlike the simulated path, only the empty entry and existing groups are offered, and
			// the description box starts empty.
			for (var i = 0; i < series.Count; i++) {
				if (series.ElementAt(i).Group != null) gp.Add(series.ElementAt(i).Group.Trim());
			}

			createNewSampleSet.myGroups.ItemsSource = gp;
			createNewSampleSet.myGroups.SelectedIndex = 0;
			createNewSampleSet.r03.Height = new GridLength(0);
			createNewSampleSet.r05.Height = new GridLength(0);
			createNewSampleSet.c0.Width = new GridLength(150);
			createNewSampleSet.Width = 410;
			createNewSampleSet.ListLbL.Visibility = Visibility.Visible;
			createNewSampleSet.ListLbL.Content = "Sample sets in project:";
			createNewSampleSet.ListLbL.Margin = new Thickness(0, 10, 5, 5);
			createNewSampleSet.myListSC.Visibility = Visibility.Visible;
			createNewSampleSet.myListSC.Margin = new Thickness(0, 10, 5, 5);
			createNewSampleSet.checkname = true;
			for (var i = 0; i < project.series.Count; i++) {
				createNewSampleSet.myList.Children.Add(new TextBox {
					Text = project.series.ElementAt(i).Name,
					BorderThickness = new Thickness(0)
				});
			}

			if (createNewSampleSet.ShowDialog() == true) {
				s.Name = createNewSampleSet.name;
				s.Description = createNewSampleSet.id;
				s.Group = createNewSampleSet.myGroups.Text;
				project.series.Add(s);
				// The history entry here is written after the dialog values are applied, so it
				// records the chosen name.
				var m = new Message("", "", s.Name, "imported a new serie " + s.Name, key[0] + "." + key[1],
					Environment.UserName);
				history.Add(m);
				all_o = s.Ns;
			}
		}

		/// <summary>
		/// Opens the search panel with empty search fields and empty result grids.
		/// </summary>
		private void OnCreateNewSampleSet2(object sender, RoutedEventArgs e) {
			ClearScreen();
			mySpectraSearch.Visibility = Visibility.Visible;
			myTBName.Clear();
			myTBDescription.Clear();
			DGSelectedSamples.ItemsSource = null;
			DGWR.ItemsSource = null;
		}

		/// <summary>
		/// Searches every project series for samples matching the name, id or code fields, and
		/// groups the hits per series under a header copy that holds only the name, Mn, range and
		/// units.
		/// </summary>
		private void OnCreateNewSampleSet22(object sender, RoutedEventArgs e) {
			var sm = new ObservableCollection<Serie>();
			var rs = new HashSet<string>();
			for (var i = 0; i < project.series.Count; i++) {
				var s = new Serie();
				s.Name = project.series[i].Name;
				s.Mn = project.series[i].Mn;
				s.Sw = project.series[i].Sw;
				s.Ew = project.series[i].Ew;
				s.Nw = project.series[i].Nw;
				s.Dc = project.series[i].Dc;
				s.xUnit = project.series[i].xUnit;
				s.yUnit = project.series[i].yUnit;
				foreach (var sample in project.series[i].samples) {
					// Tests are tried in order and each match ends with continue, so a sample is
					// added at most once. A checked box means an exact match and an unchecked box
					// a case-insensitive substring match. An empty field skips its test, and an
					// indeterminate box skips both of its tests.
					if (namecb.IsChecked == true && myTBName.Text.Trim().Length > 0 &&
					    sample.Name == myTBName.Text.Trim()) {
						// Deep clones keep the project's samples untouched. Lab is replaced by a
						// one-element array, so the reference values are dropped.
						var nsample = Serializer.DeepClone(sample);
						nsample.Lab = new float[1];
						s.samples.Add(nsample);
						continue;
					}

					if (namecb.IsChecked == false && myTBName.Text.Trim().Length > 0 &&
					    sample.Name.ToLower().Contains(myTBName.Text.Trim().ToLower())) {
						var nsample = Serializer.DeepClone(sample);
						nsample.Lab = new float[1];
						s.samples.Add(nsample);
						continue;
					}

					if (idcb.IsChecked == true && myTBDescription.Text.Trim().Length > 0 &&
					    sample.Id == myTBDescription.Text.Trim()) {
						var nsample = Serializer.DeepClone(sample);
						nsample.Lab = new float[1];
						s.samples.Add(nsample);
						continue;
					}

					if (idcb.IsChecked == false && myTBDescription.Text.Trim().Length > 0 &&
					    sample.Id.ToLower().Contains(myTBDescription.Text.Trim().ToLower())) {
						var nsample = Serializer.DeepClone(sample);
						nsample.Lab = new float[1];
						s.samples.Add(nsample);
						continue;
					}

					if (myTBPC.Text.Trim().Length > 0 &&
					    sample.Code.ToLower().Contains(myTBPC.Text.Trim().ToLower())) {
						var nsample = Serializer.DeepClone(sample);
						nsample.Lab = new float[1];
						s.samples.Add(nsample);
					}
				}

				// Only series with hits are shown. Their range key is
				// start;end;xUnit;points;yUnit, for example "1100;2498;nm;700;absorbance", and the
				// set keeps each distinct range once.
				if (s.samples.Count > 0) {
					sm.Add(s);
					var rangeKey = s.Sw.ToString("0.##") + ";" + s.Ew.ToString("0.##") + ";" + s.xUnit + ";" +
					              s.Nw.ToString("0") + ";" + s.yUnit;
					rs.Add(rangeKey);
				}
			}

			DGSelectedSamples.ItemsSource = null;
			DGWR.ItemsSource = null;
			if (sm.Count > 0) {
				DGSelectedSamples.AutoGenerateColumns = false;
				DGSelectedSamples.ItemsSource = sm;
				DGSelectedSamples.SelectAll();
				DGWR.AutoGenerateColumns = false;
				var l = rs.ToList();
				var li = new List<string[]>();
				foreach (var s in l) {
					li.Add(s.Split(';'));
				}

				// Sorts the ranges numerically by their start value, and the first one is
				// preselected so OnSSClose has a range to read.
				li.Sort((x, y) => float.Parse(x[0]).CompareTo(float.Parse(y[0])));
				DGWR.ItemsSource = li;
				DGWR.SelectedIndex = 0;
				mySSSelectAllBtn.IsEnabled = true;
				mySSUnselectAllBtn.IsEnabled = true;
				mySSCloseBtn.IsEnabled = true;
			} else {
				mySSSelectAllBtn.IsEnabled = false;
				mySSUnselectAllBtn.IsEnabled = false;
				mySSCloseBtn.IsEnabled = false;
			}
		}

		private void OnSSSelectAll(object sender, RoutedEventArgs e) {
			DGSelectedSamples.SelectAll();
		}

		private void OnSSUnselectAll(object sender, RoutedEventArgs e) {
			DGSelectedSamples.UnselectAll();
		}

		/// <summary>
		/// Leaves the search panel and returns to the project view.
		/// </summary>
		private void OnSSCancel(object sender, RoutedEventArgs e) {
			ClearScreen();
			OnProjectOpen(sender, null);
		}

		/// <summary>
		/// Merges the selected search results into one mixed series on the range chosen in DGWR;
		/// the indices read fields of the key in its order (0 start, 1 end, 2 xUnit, 3 points, 4
		/// yUnit).
		/// </summary>
		private void OnSSClose(object sender, RoutedEventArgs e) {
			var s = new Serie();
			var sm = new ObservableCollection<Serie>();
			foreach (var i in DGSelectedSamples.SelectedItems) {
				sm.Add(i as Serie);
			}

			s.Name = "";
			s.Created = DateTime.Now;
			s.Mn = "mixed";
			s.Sw = float.Parse((DGWR.SelectedItem as string[])[0]);
			s.Ew = float.Parse((DGWR.SelectedItem as string[])[1]);
			s.Nw = short.Parse((DGWR.SelectedItem as string[])[3]);
			s.xUnit = (DGWR.SelectedItem as string[])[2];
			s.yUnit = (DGWR.SelectedItem as string[])[4];
			s.Type = "spectra";
			s.Source = "mixed";
			var p = new PredictionNew();
			for (var i = 0; i < sm.Count; i++) {
				// Series whose range equals the chosen one exactly are added as they are. The
				// chosen start and end come back from the "0.##" text, so values with more
				// decimals fail this test and are resampled instead.
				if (sm[i].Sw == s.Sw && sm[i].Ew == s.Ew && sm[i].Nw == s.Nw && sm[i].xUnit == s.xUnit &&
				    sm[i].yUnit == s.yUnit) {
					for (var j = 0; j < sm[i].samples.Count; j++) {
						s.samples.Add(sm[i].samples[j]);
					}
				}
				else if (sm[i].xUnit == s.xUnit && sm[i].yUnit == s.yUnit) {
					var x = new float[sm[i].Nw];
					for (var j = 0; j < sm[i].Nw; j++) {
						// Rebuilds the source axis with even spacing. For example, Sw = 1000, Ew =
						// 2000 and Nw = 5 give 1000, 1250, 1500, 1750, 2000.
						x[j] = sm[i].Sw + j * (sm[i].Ew - sm[i].Sw) / (sm[i].Nw - 1);
					}

					for (var j = 0; j < sm[i].samples.Count; j++) {
						var sample = Serializer.DeepClone(sm[i].samples[j]);
						sample.Spect = p.SpLine(x, sm[i].samples[j].Spect, s.Sw, s.Ew, s.Nw);
						s.samples.Add(sample);
					}
				}
			}

			// Same naming dialog as the other paths, but it starts with an empty name.
			var createNewSampleSet = new Question();
			createNewSampleSet.Title = "Enter information";
			createNewSampleSet.SkipLbL.Content = "Name for sample set:";
			createNewSampleSet.mySkip.Visibility = Visibility.Hidden;
			createNewSampleSet.myName.Visibility = Visibility.Visible;
			createNewSampleSet.myName.Text = "";
			createNewSampleSet.myName.Focus();
			createNewSampleSet.StartLbL.Content = "Description:";
			createNewSampleSet.myStart.Visibility = Visibility.Hidden;
			createNewSampleSet.myID.Visibility = Visibility.Visible;
			createNewSampleSet.GroupLbL.Content = "Group:";
			createNewSampleSet.myGroup.Visibility = Visibility.Hidden;
			createNewSampleSet.GroupLbL.Visibility = Visibility.Visible;
			createNewSampleSet.myGroups.Visibility = Visibility.Visible;
			var gp = new HashSet<string>();
			gp.Add("");
			for (var i = 0; i < series.Count; i++) {
				if (series.ElementAt(i).Group != null) gp.Add(series.ElementAt(i).Group.Trim());
			}

			createNewSampleSet.myGroups.ItemsSource = gp;
			createNewSampleSet.myGroups.SelectedIndex = 0;
			createNewSampleSet.r03.Height = new GridLength(0);
			createNewSampleSet.r05.Height = new GridLength(0);
			createNewSampleSet.c0.Width = new GridLength(150);
			createNewSampleSet.Width = 410;
			createNewSampleSet.ListLbL.Visibility = Visibility.Visible;
			createNewSampleSet.ListLbL.Content = "Sample sets in project:";
			createNewSampleSet.ListLbL.Margin = new Thickness(0, 10, 5, 5);
			createNewSampleSet.myListSC.Visibility = Visibility.Visible;
			createNewSampleSet.myListSC.Margin = new Thickness(0, 10, 5, 5);
			createNewSampleSet.checkname = true;
			for (var i = 0; i < project.series.Count; i++) {
				createNewSampleSet.myList.Children.Add(new TextBox {
					Text = project.series.ElementAt(i).Name,
					BorderThickness = new Thickness(0)
				});
			}

			if (createNewSampleSet.ShowDialog() == true) {
				s.Name = createNewSampleSet.name;
				s.Description = createNewSampleSet.id;
				s.Group = createNewSampleSet.myGroups.Text;
				project.series.Add(s);
				var m = new Message("", "", s.Name, "created a new serie " + s.Name, key[0] + "." + key[1],
					Environment.UserName);
				history.Add(m);
			}
		}

		/// <summary>
		/// Returns a Gaussian shape in units of deviation: √(2π)·exp(-z²/2) with z =
		/// (x−mean)/deviation. The peak height is always √(2π) ≈ 2.5066, whatever the deviation,
		/// and at x = mean + deviation the value is about 1.520.
		/// </summary>
		public double GetY(double x, double mean, double deviation) {
			var m = mean;
			var d = deviation;
			x = (x - m) / d;
			return Math.Sqrt(2 * Math.PI) * Math.Exp(-0.5 * x * x);
		}

		private void OnSamplesSelect(object sender, RoutedEventArgs e) {
			OnSamplesSelect();
		}

		/// <summary>
		/// Switches to the sample table: hides the spectra and table panels, shows stsa and columns
		/// 3 to 7, and hides the constituent columns that start at index 8.
		/// </summary>
		private void OnSamplesSelect() {
			ClearScreen();
			if (mySampleData != null) mySampleData.Visibility = Visibility.Hidden;
			if (stsp != null) stsp.Visibility = Visibility.Hidden;
			if (stsp2 != null) stsp2.Visibility = Visibility.Hidden;
			if (stsp3 != null) stsp3.Visibility = Visibility.Hidden;
			if (stsa != null) stsa.Visibility = Visibility.Visible;
			if (stst != null) stst.Visibility = Visibility.Hidden;
			if (mySampleTableData != null) mySampleTableData.Visibility = Visibility.Hidden;
			if (mySamplesBtn != null) {
				mySamplesBtn.Visibility = Visibility.Visible;
				mySampleData.Columns[3].Visibility = Visibility.Visible;
				mySampleData.Columns[4].Visibility = Visibility.Visible;
				mySampleData.Columns[5].Visibility = Visibility.Visible;
				mySampleData.Columns[6].Visibility = Visibility.Visible;
                mySampleData.Columns[7].Visibility = Visibility.Visible;
                // Hides one column per constituent of aktiveserie; the count check skips columns
                // the grid does not have.
                for (var i = 0; i < aktiveserie.Nc; i++) {
                    if (mySampleData.Columns.Count > 8 + i)
                        mySampleData.Columns[8 + i].Visibility = Visibility.Hidden;
                }
            }
            if (mySampleData != null) mySampleData.Visibility = Visibility.Visible;
			if (mySpectraData != null) mySpectraData.Visibility = Visibility.Hidden;
			if (mySampleTableData != null) mySampleTableData.Visibility = Visibility.Hidden;
			var tr = mySampleData.ContextMenu;
			(tr.Items[12] as MenuItem).IsEnabled = false;
			TabControl_Samples.Visibility = Visibility.Visible;
			myTC_SamplesLeft.Visibility = Visibility.Visible;
			if (myNewModel != null) myNewModel.Visibility = Visibility.Visible;
			D_deleted = false;
			mySampleData.Focus();
		}

		/// <summary>
		/// Clears every special plot mode (x against y, 2D correlation, quotient, t-SNE) and the
		/// stored plot data, so a plain spectra view is drawn.
		/// </summary>
		private void OnSpectraSelect(object sender, RoutedEventArgs e) {
			xvsy = false;
			d2correlation = false;
			d2quotient = false;
			tsne = false;
			tspc = null;
			PlotAll = false;
			OnSpectraSelect(false);
		}

		/// <summary>
		/// Keeps the current plot mode. A set 2D correlation, quotient or t-SNE flag re-enters that
		/// view and returns; t-SNE first resets perplexity to 10, theta to 0.5 and data reduction
		/// to 10.
		/// </summary>
		private void OnSpectraSelect1(object sender, RoutedEventArgs e) {
			xvsy = false;
			if (d2correlation) {
				On2DCorrelSelect(null, null);
				return;
			}

			if (d2quotient) {
				OnQuotientCorrelSelect(null, null);
				return;
			}

			if (tsne) {
				myPerplexity.Value = 10;
				myTheta.Value = 0.5;
				myDataReduction.Value = 10;
				mySMList1.Items.Clear();
				tspect = null;
				OnSamplesTsne1(null, null);
				return;
			}

			stsp2.Visibility = Visibility.Visible;
			stsp3.Visibility = Visibility.Hidden;
			tspc = null;
			PlotAll = false;
			// Creates nmdl on first use and resets both offsets before drawing the plain spectra.
			if (nmdl == null) nmdl = new PredictionNew();
			nmdl.ppreoffset = 0;
			nmdl.ppostoffset = 0;
			OnSpectraSelect(false);
		}
	}
}
