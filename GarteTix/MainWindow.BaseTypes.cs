#pragma warning disable 1591  // remove doc comment warnings


namespace GarteTix
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector
    {
    }
}
