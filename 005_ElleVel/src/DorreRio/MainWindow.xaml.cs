using System.Windows;


namespace DorreRio
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // InitializeComponent loads MainWindow.xaml; the window opens maximized and has no
            // content.
            InitializeComponent();
        }
    }
}
