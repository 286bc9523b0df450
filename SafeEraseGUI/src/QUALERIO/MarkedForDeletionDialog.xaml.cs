/*
 * A WPF dialog that fills its view model's task collections on a background worker started from
 * the constructor. While the worker runs, the main content is dimmed and a progress panel is
 * shown; both are restored once it completes. Closing requests cancellation and closes the window,
 * and the scroll viewer's wheel input is handled here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using OOSoftware.Shared.Lib.UI.Support;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;

namespace QUALERIO
{
    public partial class MarkedForDeletionDialog : Window
    {
        private TaskCollectionViewModel model;

        private BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
        public MarkedForDeletionDialog()
        {
            try
            {
                InitializeComponent();
                CenteredWindow.Set(this);
                model = new TaskCollectionViewModel();

                this.DataContext = model;

                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                // The worker is created with the dialog, so it is not busy at this point and the
                // run always starts.
                if (!backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync();


            }
            catch
            {
                // ignored
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {

                    Helper.LoadWindowButtonsAndTitle(this, false);

                }
            }
            catch
            {
                // ignored
            }
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Execute action on UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                MainContent.Opacity = 0.2;
                Progressparent.Visibility = Visibility.Visible;
            }));
            try
            {
                model?.CreateCollections();
            }
            catch
            {
                // Ignored
            }
        }



        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Execute action on UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                MainContent.Opacity = 1;
                Progressparent.Visibility = Visibility.Collapsed;
            }));
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only requests cancellation; the dialog closes without waiting for the
            // worker to stop.
            backgroundWorker.CancelAsync();
            this.Close();
        }

        private void MainContent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scv = (ScrollViewer)sender;
            // Delta is positive when wheeling up, so subtracting moves the view up; for example,
            // offset 300 with Delta 120 gives 180.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
