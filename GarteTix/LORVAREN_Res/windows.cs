using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix.LORVAREN_Res
{
    /// <summary>
    /// Results window of the uncertainty evaluation. varying is the variation mode the caller
    /// chose: 0 default, 1 vary the series, 2 observed.
    /// </summary>
    public class windows : MetroWindow
    {
        public windows(UncertaintyRes res, int varying)
        {
            Title = "Uncertainty";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            string mode = varying == 1 ? "vary the series" : varying == 2 ? "observed" : "default";
            Content = new TextBlock { Text = "Variation: " + mode, Margin = new Thickness(20) };
        }
    }
}
