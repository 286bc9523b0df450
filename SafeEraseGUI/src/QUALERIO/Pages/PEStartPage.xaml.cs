/*
 * Shows the erase summary page for a Windows PE session. On load it resolves the configured erase
 * method, shows its name, cycle text and description, and starts a background worker. The worker
 * adds up the sizes of qualifying targets of the first marked task and shows that total in GB. It
 * then estimates the run time, either by timing a gigabyte deletion on the first disk that answers
 * or, for small jobs, as one minute per cycle, and posts every text change back through the
 * Dispatcher. Cycles must be set before the worker starts, because the worker reads it for both
 * the threshold and the estimate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FunctionNative;
using FunctionNano;
using QUALERIO;
using SafeEraseGUI.UI.Controls.Main;
using SafeEraseResources;

namespace QUALERIO.Pages;

/// <summary>
///     Interaktionslogik für PEStartPage.xaml
/// </summary>
public partial class PEStartPage : Page
{
    /// <summary>
    /// Runs the size and time estimate off the UI thread; it is wired in the constructor and
    /// started from Page_Loaded.
    /// </summary>
    private readonly BackgroundWorker backgroundWorker = new();
    /// <summary>
    /// Byte total of the counted target objects, overwritten at the end of each worker run.
    /// </summary>
    public long ToDeleteAmountInByte;
    /// <summary>
    /// Pass count of the selected erase method, written in Page_Loaded and read by the worker.
    /// </summary>
    private int Cycles;

    public static int HelpTopicId => 0;

    public PEStartPage()
    {
        InitializeComponent();

        // init background worker for analytic measurements
        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += backgroundWorker_DoWork;

        // set to zero
        ToDeleteAmountInByte = 0;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // An ArgumentOutOfRangeException from the toolbar and button setup is swallowed, so
            // the method info and the estimate are still filled in.
            ToolbarControl.SetTitle(Strings.PEPage);
            ToolbarControl.SetExplanation(Strings.DescMethods);
            ToolbarControl.ShowControls(false);

            BackButton.Visibility = Visibility.Collapsed;
            AbortButton.Visibility = Visibility.Visible;
        }
        catch (ArgumentOutOfRangeException)
        {
        }

        NativeMethods.ESafeEraseMethode eraseMethod;
        try
        {
            // Enum.Parse throws on a null or unknown setting name, and the catch falls back to the
            // standard method.
            eraseMethod = (NativeMethods.ESafeEraseMethode) Enum.Parse(
                typeof(NativeMethods.ESafeEraseMethode), SettingClass.MethodForPE);
        }
        catch
        {
            eraseMethod =
                SettingClass.StdMethod; // For invalid settings, the standard method is our preset setting.
        }

        // Each of these reads builds its own TMethod for the same resolved method.
        MethodName.Text = new Constants.TMethod(eraseMethod).Name;
        MethodTB.Text = new Constants.TMethod(eraseMethod).CyclesText;
        MethodDescription.Text = new Constants.TMethod(eraseMethod).Description;
        Cycles = new Constants.TMethod(eraseMethod).Cycles;
        
        estTimeTB.Text = Strings.CalculatingEstimatedTime;
        // While an earlier run is still busy, this load only requests cancellation and starts no
        // new run.
        if (!backgroundWorker.IsBusy)
            backgroundWorker.RunWorkerAsync();
        else
            backgroundWorker.CancelAsync();

        DelNowButton.IsEnabled = true;
    }

    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // Summed as decimal and cast to long once the loop ends.
        decimal dataVolume = 0;

        //calculate estimated remaining time
        List<string> harddiskRootPaths = new();
        // Only fixed drives with a known bus and a nonempty mnemonic name are kept as timing
        // targets; disks of unknown type (such as CD-ROM drives) and removable (floppy) disks
        // are excluded.
        foreach (var drive in PartitionModel.GetPartitionCollection(searchForFreeSpace: false,
                     filterUnpartitionedArea: !SettingClass.ShowUnpartitionedAreas))
        {
            if ((drive.ObjectType == XmlFileSystemObjectType.Disk) &&
                (drive.BusType != XmlBusType.ebtUnknown) &&
                (drive.DiskType is not XmlDiskType.Unknown and not XmlDiskType.FLOPPY) &&
                (drive.ObjectMnemonicName != string.Empty))
                harddiskRootPaths.Add(drive.ObjectMnemonicName);
        }

        //Measure data amount
        foreach (var dataObject in TasksToExecute.MarkedForExecution[0].PredefinedAndUserTargetObjects)
            if ((dataObject.BusType != XmlBusType.ebtUnknown) &&
                (dataObject.DiskType is not XmlDiskType.Unknown and not XmlDiskType.FLOPPY))
                dataVolume += dataObject.Size;

        // The total replaces the field, so a run of the worker on a reload counts the bytes anew.
        ToDeleteAmountInByte = (long)dataVolume;
        // Both branches show the same size figure and differ only in the label; Math.Ceiling
        // rounds the converted GB value up to a whole number.
        if (SettingClass.TotalErase)
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
            {
                ToDeleteTB.Text = Strings.TotalEraseTaskName + " (" +
                                  Math.Ceiling(FunctionNano.Helper.ConvertSize((double)dataVolume, "GB"))
                                  + " GB)";
            }));
        else
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
            {
                ToDeleteTB.Text = TasksToExecute.MarkedForExecution[0].Name + " (" +
                                  Math.Ceiling(FunctionNano.Helper.ConvertSize((double)dataVolume, "GB"))
                                  + " GB)";
            }));

        // The measured estimate is used only when bytes times cycles exceeds 1,000,000,000. For
        // example, 400,000,000 bytes with 3 cycles gives 1,200,000,000 and is measured, while 2
        // cycles gives 800,000,000 and falls through to the per-cycle guess.
        if (ToDeleteAmountInByte * Cycles > 1000000000)
        {
            var testPath = Path.GetRandomFileName();
            // -1 means no timing yet. Each disk's temp.dat path is tried in list order, and the
            // first result other than -1 stops the loop.
            var millisecondsForGigabyteDeletion = (long)-1;

            foreach (var rootPath in harddiskRootPaths)
            {
                millisecondsForGigabyteDeletion =
                    ServiceInterface.GetMillisecondsForGigabyteDeletion(Path.Combine(rootPath, "temp.dat"));
                if (millisecondsForGigabyteDeletion != -1)
                    break;
            }

            // No disk gave a timing, which also covers an empty disk list, so only the failure
            // text is shown.
            if (millisecondsForGigabyteDeletion == -1)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
                {
                    estTimeTB.Text = Strings.CalculatingEstimatedTimeFailed;
                }));
                
                return;
            }

            // The estimate is GB times cycles times milliseconds per GB. If ConvertSize yields 2,
            // with 3 cycles at 10,000 ms, that gives 60,000 ms, which the minutes branch shows as
            // 1 minute 0 seconds.
            var estimatedTimeObject = TimeSpan.FromMilliseconds(FunctionNano.Helper.ConvertSize(ToDeleteAmountInByte, "GB") *
                                                                Cycles * millisecondsForGigabyteDeletion);

            string readableTime;
            // Only the largest nonzero unit and the next smaller one are shown; for example, the
            // days branch drops minutes and seconds.
            if (estimatedTimeObject.Days != 0)
                readableTime = estimatedTimeObject.Days + " " + Strings.Days + " " +
                               estimatedTimeObject.Hours +
                               " " + Strings.Hours + " ";
            else if (estimatedTimeObject.Hours != 0)
                readableTime = estimatedTimeObject.Hours + " " + Strings.Hours + " " +
                               estimatedTimeObject.Minutes + " " + Strings.Minutes +
                               " ";
            else if (estimatedTimeObject.Minutes != 0)
                readableTime = estimatedTimeObject.Minutes + " " + Strings.Minutes + " " +
                               estimatedTimeObject.Seconds + " " + Strings.Seconds +
                               " ";
            else
                readableTime = (estimatedTimeObject.Seconds > 0 ? estimatedTimeObject.Seconds : 1) +
                               " " + Strings.Seconds + " "; //No time under one Minute with zero Seconds is shown

            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
            {
                estTimeTB.Text = Strings.estTime + " " + readableTime;
            }));
        }
        else
        {
            // Small jobs are assumed to take one minute per cycle and are shown after the LessThan
            // text. The singular word is used only when Cycles is exactly 1.
            var estimatedTimeObject = TimeSpan.FromMinutes(Cycles);
            var readableTime = estimatedTimeObject.Minutes + " " +
                               (Cycles == 1 ? Strings.Minute : Strings.Minutes);

            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
            {
                estTimeTB.Text = Strings.LessThan + readableTime;
            }));
        }
    }

    public void DelNowButton_Click()
    {
        // Nothing happens when MainWindow.main is null.
        MainWindow.main?._mainFrame.Navigate(new LastPage());
    }

    private void chkOptions_Checked(object sender, RoutedEventArgs e)
    {
        // A static flag on LastPage, so the choice outlives this page; the Unchecked handler
        // clears it.
        LastPage._automaticlShutdownAfterExecution = true;
    }

    private void chkOptions_Unchecked(object sender, RoutedEventArgs e)
    {
        LastPage._automaticlShutdownAfterExecution = false;
    }

    /// <summary>
    /// Returns true only when the user confirms. In that case it waits for the wpeutil shutdown
    /// process to exit and then closes the main window. A declined or unset dialog result returns
    /// false.
    /// </summary>
    public static bool Stop()
    {
        var dlg = new CustomMessageWindow(Strings.ShutDownNowQuestion, false, true);
        dlg.ShowDialog();
        if (dlg.DialogResult.GetValueOrDefault())
        {
            // Process.Start can return null, and the null-conditional then skips the wait.
            Process.Start("wpeutil.exe", "shutdown")?.WaitForExit();
            MainWindow.main?.Close();
        }
        else
        {
            return false;
        }

        return true;
    }

    private void ShowDeletionList_Click(object sender, RoutedEventArgs e)
    {

        // Shown modally, so this handler returns only after the dialog closes.
        var dlg = new MarkedForDeletionDialog();
        dlg.ShowDialog();
    }
}
