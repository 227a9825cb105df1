using System.Windows;

namespace CYRERO
{
    /// <summary>
    /// Interaction logic for App.xaml: it starts MainWindow, whose tray icon keeps the program running.
    /// </summary>
    public partial class App : Application
    {
    }
}
