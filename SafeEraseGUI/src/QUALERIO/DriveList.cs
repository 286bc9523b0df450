/*
 * Lists disk and partition rows in a checkable grid and keeps the Next button, MainWindow.IsDirty
 * and the erase-all setting in step with what is checked. On load the control decides from the
 * main frame's current page whether it serves the delete-drives page, then starts a
 * BackgroundWorker that reads the partition collection off the UI thread and posts model.Init back
 * to the dispatcher. The completion handler then restores a selection, either the earlier one or
 * the one from the first queued task, and re-enables the controls. The checked state lives on the
 * DiskPartition rows of model; every query property and click handler reads or writes it there,
 * and UpdateButtons turns it into the Next button state. A refresh hands the caller's selection
 * back to the owning page and asks that page to reload.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FunctionNano;
using OOSoftware.Shared.Lib.UI.Support;
using SafeEraseGUI.UI.Controls.Support;

#endregion

namespace QUALERIO;

public partial class DriveList
{
    /// <summary>
    /// Serves as the grid's DataContext and holds the per-row Selected flags that every selection
    /// query and click handler works on.
    /// </summary>
    private readonly DiskImagePartitionCollection model = new();

    /// <summary>
    /// Runs the partition read off the UI thread; DoWork and RunWorkerCompleted are attached once,
    /// in Init.
    /// </summary>
    private readonly BackgroundWorker backgroundWorker = new();
    /// <summary>
    /// Points to the most recently initialized instance; RunWorkerCompleted reads the previous
    /// selection through it rather than through this.
    /// </summary>
    public static DriveList? drives;

    public DriveList()
    {
        // Starts without forcing a re-read and with an empty caller selection.
        Init(false, []);
    }

    public DriveList(bool _forceReRead, System.Collections.ObjectModel.ObservableCollection<XmlFileSystemObject>? selected)
    {
        Init(_forceReRead, selected);
    }

    private void Init(bool _forceReRead, System.Collections.ObjectModel.ObservableCollection<XmlFileSystemObject>? selected)
    {
        // Set before anything else so the static reference already names this control when its
        // worker finishes.
        drives = this;
        SelectedDrives = selected;
        forceReRead = _forceReRead;
        InitializeComponent();
        SortKeepingDataGrid = DataGrid;
        // Items are always kept, because FilterItem returns true for every object.
        SortKeepingDataGrid.FilterItemCallback = FilterItem;
        DataContext = model;
        MarkAllCheckBox = DataGrid_MarkAllCheckBox;

        backgroundWorker.WorkerSupportsCancellation = true;
        backgroundWorker.DoWork += backgroundWorker_DoWork;
        backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
    }

    private void Drivelist_Loaded(object sender, RoutedEventArgs e)
    {
        // The mode comes from the text of the frame content's ToString. If MainWindow.main or that
        // text is null, the check falls to false and the control runs in the other mode.
        if (MainWindow.main?._mainFrame.Content.ToString()?.Contains("DelDrivesPage") ?? false)
        {
            IamDelDrives = true;
            chkShowUnpartitionedAreas.Visibility = Visibility.Visible;
            // Assigning IsChecked here raises Checked or Unchecked, but those handlers return
            // early when the box already equals the setting, so this does not start a reload.
            chkShowUnpartitionedAreas.IsChecked = SettingClass.ShowUnpartitionedAreas;
            CheckAll.Visibility = Visibility.Visible;
        }
        else
        {
            IamDelDrives = false;
        }

        if (!backgroundWorker.IsBusy)
        {
            // These controls stay disabled and the progress panel stays visible until
            // RunWorkerCompleted's dispatched action reverses them.
            Progressparent.Visibility = Visibility.Visible;
            chkShowUnpartitionedAreas.IsEnabled = false;
            CheckAll.IsEnabled = false;
            RefreshButton.IsEnabled = false;

            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync(forceReRead);
            }
        }

        // Replays the check-all click right after the load starts, so it acts on whatever rows the
        // model holds at that moment. RunWorkerCompleted applies a selection again once the new
        // rows are in.
        if (TasksToExecute.Count != 0 && SettingClass.TotalErase)
        {
            CheckAll_Click(null, null);
        }
    }

    void backgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        // Errors are only logged; the selection restore and the re-enabling of controls below
        // still run.
        if (e.Error != null)
        {
            _ = FunctionNano.Helper.LogException(e.Error);
        }

        if (MainWindow.main?.IsDirty ?? false)
        {
            // The previous selection is read when the queued action runs, not now. These actions
            // are queued at ContextIdle after the model.Init that DoWork posted, so they work on
            // the freshly loaded rows.
            _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate { ReSelect(drives?.SelectedDrivesAndPartitions); }));
        }
        else if (TasksToExecute.Count != 0)
        {
            if (SettingClass.TotalErase)
            {
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(ReSelectAll));
            }
            else
            {
                // Only the first task marked for execution supplies the targets to re-check.
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate { ReSelect(TasksToExecute.MarkedForExecution[0].PredefinedAndUserTargetObjects); }));
            }
        }

        _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate {
            Progressparent.Visibility = Visibility.Collapsed;
            chkShowUnpartitionedAreas.IsEnabled = true;

            // Trial registrations never get CheckAll enabled; instead they see the license
            // tooltip.
            if (!Constants.RegistrationData.pbIsTrial)
            {
                CheckAll.IsEnabled = true;
            }
            else
            {
                CheckAll.ToolTip = SafeEraseResources.Strings.OnlyAvailableWithLicense;
            }

            RefreshButton.IsEnabled = true;
        }));
    }

    private void backgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
    {
        // In delete-drives mode the read passes false and the inverse of ShowUnpartitionedAreas;
        // in the other mode it passes true for both arguments.
        partitions = IamDelDrives
            ? PartitionModel.GetPartitionCollection(false, !SettingClass.ShowUnpartitionedAreas)
            : PartitionModel.GetPartitionCollection(true, true);

        // Update the UI thread with the result.
        _ = System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
        new Action(delegate { model.Init(partitions); }));

        forceReRead = false;
    }

    /// <summary>
    /// Replaces the whole selection with rows matching the given targets. A Disk target checks only
    /// the first row with that DiskId. A Region target checks every row on that disk whose Item is
    /// itself among the targets. If nothing matches, the grid ends up fully unchecked, yet the Next
    /// button is still enabled.
    /// </summary>
    internal void ReSelect(IEnumerable<XmlFileSystemObject>? predefinedAndUserTargetObjects)
    {
        if (predefinedAndUserTargetObjects == null)
        {
            return;
        }

        // Clears every existing check first, so the result reflects only the given targets.
        model.Selected = false;

        try
        {
            foreach (var fileSystemObject in predefinedAndUserTargetObjects)
            {
                if (fileSystemObject.ObjectType == XmlFileSystemObjectType.Disk)
                {
                    foreach (var diskPartition in model)
                    {
                        if (diskPartition?.Item?.DiskId == fileSystemObject.DiskId)
                        {
                            diskPartition.Selected = true;
                            break;
                        }
                    }
                }
                else if (fileSystemObject.ObjectType == XmlFileSystemObjectType.Region)
                {
                    foreach (var diskPartition in model)
                    {
                        if (diskPartition?.Item?.DiskId == fileSystemObject.DiskId && predefinedAndUserTargetObjects.Contains(diskPartition.Item))
                        {
                            diskPartition.Selected = true;
                        }
                    }
                }
            }

            UpdateDataGridMarkAllHeaders();
            Helper.EnableNextButton();
        }
        catch (Exception ex)
        {
            _ = FunctionNano.Helper.LogException(ex);
        }
    }

    /// <summary>
    /// Checks every row that is not USB, floppy or of unknown disk type. Unlike CheckAll_Click, it
    /// leaves TotalErase and the CheckAll/UncheckAll buttons as they are.
    /// </summary>
    internal void ReSelectAll()
    {
        try
        {
            if (model != null)
            {
                model.Selected = false;

                foreach (DiskPartition diskPartition in model)
                {
                    if (diskPartition != null && diskPartition.IsNotBusTypeUsb && diskPartition.IsNotDiskTypeFloppy &&
                        diskPartition.IsNotDiskTypeUnknown)
                    {
                        diskPartition.Selected = true;
                    }
                }

                Helper.EnableNextButton();
            }
        }
        catch (Exception ex)
        {
            _ = FunctionNano.Helper.LogException(ex);
        }
    }

    /// <summary>
    /// A checked drive is always reported. A checked partition is reported only when its parent
    /// disk is not also checked, so a whole disk is never listed alongside its own partitions. For
    /// example, disk 1 checked with p1 and p2 gives just disk 1; only p2 checked gives p2.
    /// </summary>
    public System.Collections.ObjectModel.Collection<XmlFileSystemObject> SelectedDrivesAndPartitions
    {
        get
        {
            System.Collections.ObjectModel.Collection<XmlFileSystemObject> xmlFileSystemObjectList = [];

            foreach (var diskPartition in model.Where(p => p.Selected == true))
            {
                XmlFileSystemObject? xfso = diskPartition.Item;

                if (xfso != null)
                {
                    if (diskPartition.IsDrive)
                    {
                        xmlFileSystemObjectList.Add(xfso);
                    }
                    else if (diskPartition.ParentDisk?.Selected != true)
                    {
                        xmlFileSystemObjectList.Add(xfso);
                    }
                }
            }

            return xmlFileSystemObjectList;
        }
    }

    /// <summary>
    /// Unlike SelectedDrivesAndPartitions, this lists checked Region rows even when their parent
    /// disk is checked too.
    /// </summary>
    public System.Collections.ObjectModel.Collection<XmlFileSystemObject> SelectedPartitions
    {
        get
        {
            System.Collections.ObjectModel.Collection<XmlFileSystemObject> xmlFileSystemObjectList = [];

            foreach (var xmlFileSystemObject in
                     from p in model where !p.IsDrive && p.Selected == true select p.Item)
            {
                if (xmlFileSystemObject?.ObjectType == XmlFileSystemObjectType.Region)
                {
                    xmlFileSystemObjectList.Add(xmlFileSystemObject);
                }
            }

            return xmlFileSystemObjectList;
        }
    }

    public bool IamDelDrives
    {
        get;
        private set;
    }

    /// <summary>
    /// Written from the worker thread in DoWork; the UI thread reads it only in the action that
    /// DoWork posts.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<XmlFileSystemObject>? partitions
    {
        get; private set;
    }

    /// <summary>
    /// The selection passed to the constructor, handed back to the owning page on refresh.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<XmlFileSystemObject>? SelectedDrives;

    /// <summary>
    /// Passed as the worker argument and cleared once a read has run.
    /// </summary>
    private bool forceReRead;

    public bool USBDrivesExist
    {
        get
        {
            return model.Any(p => !p.IsNotBusTypeUsb);
        }
    }

    public bool USBDrivesSelected
    {
        get
        {
            return model.Any(p => !p.IsNotBusTypeUsb && p.Selected == true);
        }
    }

    /// <summary>
    /// Changes only the row flags; it does not call UpdateButtons, so the Next button and IsDirty
    /// are not adjusted here.
    /// </summary>
    public void SelectUSBDrives(bool value)
    {
        if (model == null)
        {
            return;
        }

        foreach (var diskPartition in model.Where(p => !p.IsNotBusTypeUsb))
        {
            diskPartition.Selected = value;
        }
    }

    internal void RefreshMe()
    {
        Progressparent.Visibility = Visibility.Visible;
        chkShowUnpartitionedAreas.IsEnabled = false;
        CheckAll.IsEnabled = false;
        RefreshButton.IsEnabled = false;

        // With no caller selection, nothing reloads, so the controls disabled above stay disabled.
        if (SelectedDrives != null)
        {
            if (IamDelDrives)
            {
                DelDrivesPage.SelectedDrives = SelectedDrives;
                DelDrivesPage.DrivesPage?.reload();
            }
            else
            {
                DelFreeSpacePage.SelectedDrives = SelectedDrives;
                DelFreeSpacePage.FreeSpacePage?.reload();
            }
        }
    }

    /// <summary>
    /// Any call marks the main window dirty, even when the change leaves nothing checked; Next
    /// follows model.AnySelected.
    /// </summary>
    private void UpdateButtons()
    {
        if (MainWindow.main != null)
        {
            MainWindow.main.IsDirty = true;
        }

        if (model.AnySelected)
        {
            Helper.EnableNextButton();
        }
        else
        {
            Helper.DisableNextButton();
        }
    }

    /// <summary>
    /// For a disk, this unchecks its first matching drive row and then recurses into child
    /// partitions flagged as system drive or offline-only, so those are unchecked as well. Other
    /// checked children keep their state. Any other item unchecks the first row whose Item equals
    /// it.
    /// </summary>
    public void RemoveSelectedItems(XmlFileSystemObject item)
    {
        if (item.ObjectType == XmlFileSystemObjectType.Disk)
        {
            foreach (var drive in model.Where(p => p.IsDrive))
            {
                if (drive != null && item.DiskId == drive?.Item?.DiskId)
                {
                    drive!.Selected = false;
                    if (drive.Children != null)
                    {
                        foreach (DiskPartition diskPartition in drive.Children)
                        {
                            if ((diskPartition.Item?.IsSystemDrive ?? false) || (diskPartition.Item?.IsOnlyDestructableOffline ?? false))
                            {
                                RemoveSelectedItems(diskPartition!.Item!);
                            }
                        }
                    }

                    break;
                }
            }
        }
        else
        {
            foreach (var d in model)
            {
                if (d.Item == item)
                {
                    d.Selected = false;
                    break;
                }
            }
        }

        // Removing an eligible item means the full set is no longer checked, so erase-all is
        // dropped and CheckAll is offered again.
        if (item.BusType != XmlBusType.ebtBusTypeUsb && item.DiskType != XmlDiskType.FLOPPY && item.DiskType != XmlDiskType.Unknown)
        {
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            SettingClass.TotalErase = false;
        }

        // With nothing left checked, the dirty flag is cleared as well as Next being disabled.
        if (!model.AnySelected)
        {
            Helper.DisableNextButton();
            if (MainWindow.main != null)
            {
                MainWindow.main.IsDirty = false;
            }
        }
    }

    public void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        using (new WaitCursor())
        {
            RefreshMe();
        }
    }

    public void chkShowUnpartitionedAreas_Checked(object sender, RoutedEventArgs e)
    {
        // This guard turns programmatic assignments that already match the stored setting into
        // no-ops.
        if (chkShowUnpartitionedAreas.IsChecked == SettingClass.ShowUnpartitionedAreas)
        {
            return;
        }

        using (new WaitCursor())
        {
            SettingClass.ShowUnpartitionedAreas = true;
            RefreshMe();
        }
    }

    public void chkShowUnpartitionedAreas_Unchecked(object sender, RoutedEventArgs e)
    {
        if (chkShowUnpartitionedAreas.IsChecked == SettingClass.ShowUnpartitionedAreas)
        {
            return;
        }

        using (new WaitCursor())
        {
            SettingClass.ShowUnpartitionedAreas = false;
            RefreshMe();
        }
    }

    private void UncheckAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (var diskPartition in model)
        {
            diskPartition.Selected = false;
        }

        SettingClass.TotalErase = false;
        CheckAll.Visibility = Visibility.Visible;
        UncheckAll.Visibility = Visibility.Collapsed;

        UpdateButtons();
    }

    /// <summary>
    /// Takes nulls when replayed from Drivelist_Loaded. TotalErase becomes true only if at least
    /// one eligible row was checked. Exceptions are swallowed, and the buttons swap and
    /// UpdateButtons runs whatever happened.
    /// </summary>
    private void CheckAll_Click(object? sender, RoutedEventArgs? e)
    {
        try
        {
            var selectedSomething = false;

            foreach (var d
                     in model)
            {
                if (d != null && d.IsNotBusTypeUsb && d.IsNotDiskTypeFloppy && d.IsNotDiskTypeUnknown)
                {
                    d.Selected = true;
                    selectedSomething = true;
                }
            }

            if (selectedSomething)
            {
                SettingClass.TotalErase = true;
            }
        }
        catch
        {
        }

        CheckAll.Visibility = Visibility.Collapsed;
        UncheckAll.Visibility = Visibility.Visible;

        UpdateButtons();
    }

    private void DataGridRow_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is System.Windows.Controls.DataGrid dataGrid)
        {
            dataGrid.SelectedItem = null;
        }
    }

    /// <summary>
    /// A left press toggles the row under the pointer and marks the event handled, which keeps the
    /// grid's own selection logic from running. Any other button press is swallowed. A left press
    /// outside a row passes through.
    /// </summary>
    private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            if (GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(System.Windows.Controls.DataGridRow)) is System.Windows.Controls.DataGridRow dataGridRow)
            {
                dataGridRow.IsSelected = !dataGridRow.IsSelected;
                e.Handled = true;
            }
        }
        else
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// The walk starts at startObject itself, so it is returned when it already matches. It returns
    /// null when no ancestor in the visual tree is of the given type.
    /// </summary>
    public static DependencyObject? GetVisualParentByType(DependencyObject? startObject, Type type)
    {
        var parent = startObject;

        while (parent != null)
        {
            if (type.IsInstanceOfType(parent))
            {
                break;
            }
            parent = VisualTreeHelper.GetParent(parent);
        }

        return parent;
    }

    void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F5)
        {
            RefreshButton_Click(sender, e);
        }

        // Tab is consumed, so Tab does not move keyboard focus away from this control.
        if (e.Key == Key.Tab)
        {
            e.Handled = true;
        }
    }

    protected override System.Collections.IEnumerable GetFileObjectCollection(System.Collections.IEnumerable fileObjectCollection)
    {
        // Returns the collection unchanged.
        return fileObjectCollection;
    }

    private void DataGridRow_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
    }

    public override void UpdateDataContext()
    {
        // Buttons update only when the context enumerates DiskPartition rows; any other or missing
        // context is ignored.
        if (DataContext == null || DataContext is not IEnumerable<DiskPartition>)
        {
            return;
        }

        UpdateButtons();
    }

    protected bool FilterItem(object e)
    {
        return true;
    }

    private void DataGrid_MarkedHeader_Checked(object sender, RoutedEventArgs e)
    {
        base.MarkedHeader_Checked(sender, e);
        UpdateButtons();
    }

    private void DataGrid_MarkedHeader_Unchecked(object sender, RoutedEventArgs e)
    {
        base.MarkedHeader_Unchecked(sender, e);
        UpdateButtons();
    }

    /// <summary>
    /// Toggles the check on whichever row the grid holds as SelectedItem after the press handling
    /// above.
    /// </summary>
    private void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (DataGrid.SelectedItem is DiskPartition diskPartition)
        {
            diskPartition.Selected = !diskPartition.Selected;
            UpdateButtons();
        }
    }

    protected void DataGrid_SelectedCheckBox_Click(object sender, RoutedEventArgs e)
    {
        // Only acts when the grid has a DiskPartition as its selected item.
        if (DataGrid.SelectedItem is DiskPartition)
        {
            UpdateButtons();
            UpdateDataGridMarkAllHeaders();
        }
    }
}
