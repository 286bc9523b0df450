using System.Windows;
using System.Windows.Controls;

using FunctionNano;

using SafeEraseGUI.UI.Controls.Main;

using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// The analysis: runs the Analyser with the analysis settings, shows its progress and result,
    /// and offers what it found for erasing. The Analyser puts the tasks for the found traces into
    /// TasksToExecute; Next goes on to the erase method.
    /// </summary>
    public partial class ScanPage : Page
    {
        /// <summary>
        /// True once the user saved the analysis report. Otherwise MainWindow deletes the cached
        /// report when the user leaves the page with Back.
        /// </summary>
        public static bool keepReport;

        private bool started;

        public static int HelpTopicId => 6;

        public ScanPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ToolbarControl.SetTitle(Strings.Analysis);
            ToolbarControl.SetExplanation(Strings.Scan_Explanation);
            ToolbarControl.ShowControls(false);

            // Coming back to the page shows the result of its analysis again instead of starting
            // a new one.
            if (started)
                return;
            started = true;

            keepReport = false;
            TasksToExecute.Clear();
            txtStatus.Text = Strings.AnalyseInProgress;

            var unerasedFiles = SettingClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_DISABLED;
            if (SettingClass.EraseFreeSpace || SettingClass.EraseMFT || SettingClass.EraseClusterTips)
                unerasedFiles |= SettingClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_ENABLED;
            if (SettingClass.ScanFreeSpace)
                unerasedFiles |= SettingClass.AnalyseUnerasedFilesSettingState.ANALYSE_SCAN_IS_SET_TRUE;

            Analyser.AnalyserReportingProgress += Analyser_AnalyserReportingProgress;
            Analyser.AnalyserFinishedWorking += Analyser_AnalyserFinishedWorking;
            Analyser.StartAnalysis(new Analyser.AnalyserParameter
            {
                AnalyseForUndeletedInternetFiles = SettingClass.AnalyseBrowserData,
                AnalyseForUndeletedWindowsAndAppFiles = SettingClass.AnalyseTempWinData,
                AnalyseSettingForUnsafeDeletedFiles = unerasedFiles,
                AutomaticSaveReport = SettingClass.AutomaticSaveReports,
                CleanMethod = SettingClass.StdMethod,
                DoCleanAfterAnalyse = false,
                SaveReportFolder = SettingClass.ReportsFolder
            });
        }

        private void Analyser_AnalyserReportingProgress(object sender, Analyser.AnalyserProgressEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Progress.Value = e.ProgressInPercent;
                if (e.ScanProgress != null)
                    txtStatus.Text = e.ScanProgress.CurrentTaskText;
            });
        }

        private void Analyser_AnalyserFinishedWorking(object sender, Analyser.AnalyserFinishedEventArgs e)
        {
            Analyser.AnalyserReportingProgress -= Analyser_AnalyserReportingProgress;
            Analyser.AnalyserFinishedWorking -= Analyser_AnalyserFinishedWorking;

            Dispatcher.BeginInvoke(() =>
            {
                Progress.Value = 100;
                txtStatus.Text = e.Result.ResultDisplayString;
                FoundList.ItemsSource = TasksToExecute.MarkedForExecution;
                NextButton.IsEnabled = TasksToExecute.Count > 0;
                // With automatic saving the report stays in the reports folder anyway; an aborted
                // analysis has no report.
                SaveButton.Visibility = Analyser.cachedReport != null && e.Result.State != Analyser.AnalyserState.AnalysisWasAborted && !SettingClass.AutomaticSaveReports
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Keeps the analysis report, which the Analyser has already written to the reports folder.
        /// </summary>
        public void SaveReport()
        {
            keepReport = true;
            SaveButton.Visibility = Visibility.Collapsed;
        }

        public void Next_clicked()
        {
            MainWindow.main?._mainFrame.Navigate(new MethodChooserPage());
        }
    }
}
