// Stand-in for the OxyPlot.Wpf XAML namespace mapping: lets the program's XAML write
// xmlns:oxy="http://oxyplot.org/wpf" for the plot view.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
