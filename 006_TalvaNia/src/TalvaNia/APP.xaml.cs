namespace TalvaNia
{
    using System.Windows;
    

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static public string[] Args;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The window is never shown; its constructor sends the mail and closes.
            MainWindow mainWindow = new MainWindow(e.Args);
        }
    }
}
