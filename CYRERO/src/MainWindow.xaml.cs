using System.Windows;

namespace CYRERO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The tray menu opens this window or restores it under page id 4.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
