// Stand-in for the HelixToolkit.Wpf XAML namespace mapping ("http://helix-toolkit.org/wpf").
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
