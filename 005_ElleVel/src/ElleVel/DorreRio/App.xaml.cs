/*
 * At startup, builds a LoadFilesAndFolders from the command-line arguments; the instance is held
 * only in a local variable.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElleVel.DorreRio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LoadFilesAndFolders LFAF = new LoadFilesAndFolders(e.Args);
        }
    }
}
