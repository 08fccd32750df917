using System.Windows;

namespace GarteTix {
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application { 

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {

            SplashScreen splashScreen = new SplashScreen("_images/alligators.png");
            splashScreen.Show(true);

            GarteTix.App app = new GarteTix.App();
            app.InitializeComponent();
            app.Run();   
        }
    }
}
