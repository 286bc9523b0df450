/*
 * Lists the saved reports newest first, loading them on a BackgroundWorker and filling the bound
 * reports collection when the worker completes on the UI thread. A load starts when the page loads
 * or on refresh, but only if none is running, and each completed load replaces the whole list.
 * Open, save and delete act on the list's selection; delete asks first, erases each report through
 * DeleteReportsTask and drops only the rows whose erase succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FunctionNano;

using Microsoft.Win32;

using OOSoftware.Shared.Lib.UI.Support;

using SafeEraseGUI.UI.Controls.Main;

using SafeEraseResources;

namespace QUALERIO
{
    /// <summary>
    /// The saved reports in the reports folder: open one, save a copy, or securely erase the
    /// selected ones.
    /// </summary>
    public partial class ReportPage : Page
    {
        private readonly BackgroundWorker backgroundWorker = new();
        /// <summary>
        /// Bound once as ItemsSource in the constructor, so every change goes through this
        /// collection rather than a new one.
        /// </summary>
        private readonly ObservableCollection<ReportRow> reports = [];

        public static int HelpTopicId => 12;

        public ReportPage()
        {
            InitializeComponent();
            ReportsList.ItemsSource = reports;

            // The reports are read on a worker, because each file is opened for its details.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ToolbarControl.SetTitle(Strings.Reports_Title);
            ToolbarControl.SetExplanation(Strings.Reports_Explanation);
            ToolbarControl.ShowControls(false);

            // RunWorkerAsync throws while the worker is busy, so a load already under way is left
            // to finish.
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = XmlReportLite.GetAllReports();
            // The flag is read after the load has finished, so a cancel requested during it
            // discards the result rather than stopping the read.
            e.Cancel = backgroundWorker.CancellationPending;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed load leaves the rows from before in place.
            if (e.Cancelled || e.Error != null)
                return;

            // Clearing before refilling makes reports removed from the folder since the last load
            // disappear.
            reports.Clear();
            foreach (var report in ((List<XmlReportLite>)e.Result).OrderByDescending(r => r.CreationDate))
            {
                reports.Add(new ReportRow(report));
            }
        }

        /// <summary>
        /// Only requests cancellation; the running read goes on, but its result is then dropped.
        /// </summary>
        public void cancelBGWorker()
        {
            backgroundWorker.CancelAsync();
        }

        public void SelectAll()
        {
            ReportsList.SelectAll();
        }

        /// <summary>
        /// Securely erases the selected reports through DeleteReportsTask, after the user agreed.
        /// </summary>
        public void Delete()
        {
            if (ReportsList.SelectedItems.Count == 0)
                return;
            // Any dialog result but true, including closing the window, leaves the reports alone.
            if (new CustomMessageWindow(Strings.DeleteReportsQuestion, false, true).ShowDialog() != true)
                return;

            using (new WaitCursor())
            {
                // The selection is copied with ToList because removing rows from reports changes
                // SelectedItems during the loop.
                foreach (var row in ReportsList.SelectedItems.Cast<ReportRow>().ToList())
                {
                    try
                    {
                        // A row leaves the list only when DeleteReportList returns true; a false
                        // result or an exception keeps it, and one failure does not stop the
                        // remaining rows.
                        if (DeleteReportsTask.Instance.DeleteReportList(row.Report))
                            reports.Remove(row);
                    }
                    catch (Exception ex)
                    {
                        FunctionNano.Helper.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Saves a copy of the selected report where the user chooses.
        /// </summary>
        public void SaveReport()
        {
            // With several rows selected, SelectedItem is the first of them, so only that report
            // is saved.
            if (ReportsList.SelectedItem is not ReportRow row)
                return;

            var dialog = new SaveFileDialog
            {
                FileName = row.Name,
                Filter = "XML (*.xml)|*.xml"
            };
            if (dialog.ShowDialog() == true)
            {
                // Overwriting is allowed because the save dialog, by default, has already asked
                // before replacing an existing file.
                File.Copy(row.Report.FileName, dialog.FileName, true);
            }
        }

        private void OpenSelectedReport()
        {
            if (ReportsList.SelectedItem is ReportRow row)
            {
                // UseShellExecute opens the file with the program Windows associates with its type
                // instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo(row.Report.FileName) { UseShellExecute = true });
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectedReport();
        }

        private void ReportsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedReport();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same busy check as Page_Loaded, so repeated clicks during a load are
            // ignored.
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// One saved report as the list shows it.
        /// </summary>
        private class ReportRow(XmlReportLite report)
        {
            public XmlReportLite Report { get; } = report;
            public DateTime CreationDate => Report.CreationDate;
            public string Name => Path.GetFileName(Report.FileName);
            public string Status => Report.ReportStatus.ToString();
            /// <summary>
            /// Joins the ToString text of each task entry with commas; no tasks give an empty
            /// string.
            /// </summary>
            public string Tasks => string.Join(", ", Report.XmlReportTasks);
        }
    }
}
