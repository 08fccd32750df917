// Stand-in for HelixToolkit.Wpf.BrushHelper: makes a horizontal gradient brush through the given
// colours, evenly spaced from 0 to 1.
using System.Windows;
using System.Windows.Media;

namespace HelixToolkit.Wpf
{
    public static class BrushHelper
    {
        public static Brush CreateGradientBrush(params Color[] colors)
        {
            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
            for (int i = 0; i < colors.Length; i++)
                brush.GradientStops.Add(new GradientStop(colors[i], colors.Length > 1 ? (double)i / (colors.Length - 1) : 0));
            return brush;
        }
    }
}
