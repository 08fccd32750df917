// Stand-in for OxyPlot.Wpf.PlotView: a plain WPF control that holds the plot model the program
// gives it. The plot itself is not drawn on screen; InvalidatePlot brings the model's data up to
// date, as a redraw would.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)Model)?.Update(updateData);
        }
    }
}
