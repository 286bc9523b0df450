using System.Windows;
using System.Windows.Controls;

using FunctionNano.Config;

namespace QUALERIO
{
    /// <summary>
    /// The home page: one entry to each erase page and to the analysis.
    /// </summary>
    public partial class StartPage : Page
    {
        /// <summary>
        /// Set by clearHistory; the next start page that loads empties the back history.
        /// </summary>
        private static bool _clearHistory;

        /// <summary>
        /// The command line's analysis or queued tasks are taken up only on the first start page.
        /// </summary>
        private static bool _commandLineHandled;

        public static int HelpTopicId => 1;

        public StartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empties the back history once the start page navigated to has loaded.
        /// </summary>
        public static void clearHistory()
        {
            _clearHistory = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.main?.ShowToolbarForStartPage();

            if (_clearHistory)
            {
                _clearHistory = false;
                while (NavigationService.CanGoBack)
                {
                    NavigationService.RemoveBackEntry();
                }
            }

            if (!_commandLineHandled)
            {
                _commandLineHandled = true;
                if (CommandLineArgs.DoAnalyseOnStart)
                {
                    NavigationService.Navigate(new ScanPage());
                }
                else if (FunctionNano.TasksToExecute.Count > 0)
                {
                    // As the silent start does with what the command line queued.
                    NavigationService.Navigate(new MethodChooserPage());
                }
            }
        }

        private void DelFiles_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DelFilesPage());
        }

        private void DelBrowserData_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DelBrowserDataPage());
        }

        private void DelWinProgData_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DelWinProgDataPage());
        }

        private void DelFreeSpace_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DelFreeSpacePage());
        }

        private void DelDrives_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new DelDrivesPage());
        }

        private void Scan_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new ScanPage());
        }
    }
}
