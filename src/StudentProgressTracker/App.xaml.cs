using System.Windows;

namespace StudentProgressTracker
{
    public partial class App : Application
    {
        /// <summary>
        /// Shows the one shared main window instead of creating a new one.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Inside App the bare name MainWindow is Application.MainWindow
            StudentProgressTracker.MainWindow.Instance.Show();
        }
    }
}
