/*
 * Starts the WPF application; the startup override only forwards to the base handler and adds
 * nothing.
 */
using MahApps.Metro;
using System.Windows;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
