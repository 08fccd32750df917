/*
 * Shows candidate models by name, plots every spectrum of the source serie, and returns the name
 * the user picks. The caller sets list and source, then calls Display before showing the dialog.
 * Element 0 of each list entry is the shown name, and element 2 is the text placed in Target when
 * the dropdown closes. After a true DialogResult, selected holds the picked name, or null if
 * nothing was picked.
 */
using System.Linq;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows;
using OxyPlot;
using System.Collections.Generic;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace GarteTix
{
	/// <summary>
	/// Interaction logic for Select2Model.xaml
	/// </summary>
	public partial class Select2Model : MetroWindow
	{
        /// <summary>
        /// Rebuilt for each sample in PaintOnCanvas, so after painting it holds only the last
        /// sample's points.
        /// </summary>
        public IList<DataPoint> dPoints { get; private set; }
        public List<string[]> list = new List<string[]>();
        public string         selected = "";
        public Serie          source = null;
        public Serie          target = null;
		public Select2Model()
		{
			this.InitializeComponent();
		}

        public void Display()
        {
            List<string> names = new List<string>();
            Spectra       newspectra;

            for (int i = 0; i < list.Count; ++i)
            {
               // Names keep the order of list, so an index into liste is also an index into list
               // in OnDDClose.
               names.Add(list.ElementAt(i).ElementAt(0));
            }

            liste.ItemsSource = names;

            // Copies the samples into an Ns by Nw matrix, narrowing each value to float, because
            // PaintOnCanvas takes a float[,].
            newspectra = new Spectra(source.Ns, source.Nw);

            for (int i = 0; i < source.Ns; ++i)
            {
               for (int j = 0; j < source.Nw; ++j)
               {
                    newspectra.l_spect[i, j] = (float)source.samples.ElementAt(i).Spect[j];
               }
            }

            PaintOnCanvas(myScourePlot, newspectra.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);
        }

        public void OnDDClose(object sender, System.EventArgs e)
        {
            if (liste.SelectedIndex < 0) return;
            Target.Text = list.ElementAt(liste.SelectedIndex).ElementAt(2);
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            selected = liste.SelectedItem as string;
            this.DialogResult = true;
        }

        public void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void PaintOnCanvas(OxyPlot.Wpf.PlotView sender, float[,] toplot, int ns, int nw, float firstx, float lastx)
        {
            PlotModel model = new PlotModel();
            for (int n = 0; n < ns; n++)
            {
                dPoints = new List<DataPoint>();
                for (int k = 0; k < nw; k++)
                    dPoints.Add(new DataPoint(firstx + k * (lastx - firstx) / (nw - 1), toplot[n, k]));

                var lineseries = new LineSeries
                {
                    TrackerFormatString = "{0}\nRef: {2:0.##}\nNIRS: {4:0.##}",
                    ItemsSource = dPoints
                };

                model.Series.Add(lineseries);
            }
            double min = 100000.0;
            double max = -100000.0;
            for (int n = 0; n < ns; n++)
            {
                for (int k = 0; k < nw; k++)
                {
                    if (toplot[n, k] > max) max = toplot[n, k];
                    if (toplot[n, k] < min) min = toplot[n, k];
                }
            }

            model.IsLegendVisible = false;
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            // ElementAt(0) is the bottom axis and ElementAt(1) the left one, because that is the
            // order in which they were added.
            model.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            model.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;

            model.Axes.ElementAt(0).Maximum = lastx;
            model.Axes.ElementAt(0).Minimum = firstx;


            // Pads the y range by 5% on each side. For example, min 0.2 and max 1.2 give an axis
            // from 0.15 to 1.25.
            model.Axes.ElementAt(1).Maximum = (max + 0.05 * (max - min));
            model.Axes.ElementAt(1).Minimum = (min - 0.05 * (max - min));

            sender.Model = model;
            sender.Visibility = System.Windows.Visibility.Visible;
            sender.Height = 170;
            sender.Width = 300;
        }
    }
}
