// Stand-in for the MahApps.Metro XAML namespace mapping: lets the program's XAML write
// xmlns:Controls="http://metro.mahapps.com/winfx/xaml/controls" for the controls below.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
