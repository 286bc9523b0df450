/*
 * Turns drive and file data into bindable WPF view-model collections, and looks up, enables or
 * hides named controls by walking the main window's visual tree. Helper starts each lookup with
 * GetVisualChildCollection, which flattens the tree depth-first and then raises ready.
 * IndexOfElement then gives a position that ElementAtOrDefault turns into an element, or null when
 * nothing matches. Each view model builds one ObservableCollection and registers it with
 * BindingOperations under a lock object; additions made in this file take that same lock. Rows and
 * disks are built from FunctionNano.XmlFileSystemObject items or engine progress data, and their
 * bound state changes through property setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QUALERIO;

#nullable enable
#pragma warning disable AsyncFixer04
#pragma warning disable CA1416 // windows only checks

namespace QUALERIO
{
    /// <summary>
    /// Static utilities for the shell window. Most members read MainWindow.main and return early or
    /// swallow exceptions when it is missing or lookups fail.
    /// </summary>
    internal class Helper
    {
        /// <summary>
        /// Raised with no arguments by OnReady, which runs after every visual-tree collection made
        /// through the object overload of GetVisualChildCollection.
        /// </summary>
        public static event ReadyEventHandler ready;

        public static void OnReady()
        {
            ready?.Invoke();
        }

        public static void SetTitleTB(string text) => SafeEraseGUI.UI.Controls.Main.ToolbarControl.SetTitle(text);

        /// <summary>
        /// FindElement searches the visual tree, so the minimize button is only found after the
        /// window's template has been applied. Any exception is swallowed, and the steps after the
        /// failing one are skipped.
        /// </summary>
        public static void LoadWindowButtonsAndTitle(Window window, bool isMinimizedVisible)
        {
            try
            {
                if (!isMinimizedVisible)
                {
                    if (FindElement("MinimizeButton", window) is System.Windows.Controls.Button btnMinimize)
                    {
                        btnMinimize.Visibility = Visibility.Hidden;
                    }
                }

                if (string.IsNullOrEmpty(window.Title))
                {
                    window.Title = SafeEraseResources.Config.Globals.ProductName;
                }

                // The icon is set on MainWindow.main, not on the window passed in, and only when
                // not running under PE.
                if (!FunctionNano.Helper.AmIPE() && MainWindow.main != null)
                {
                    var icon = new Uri("pack://application:,,,/QUALERIO_icon.ico", UriKind.RelativeOrAbsolute);
                    MainWindow.main.Icon = BitmapFrame.Create(icon);
                }
            }
            catch
            {
                // no(p)
            }
        }


        /// <summary>
        /// Returns a point based on the main window's position, offset by fixed amounts and by half
        /// the given window's size. It returns (0,0) when there is no main window or the
        /// calculation throws.
        /// </summary>
        public static System.Windows.Point GetPos(Window win)
        {
            var pos = new System.Windows.Point(0, 0);
            if (MainWindow.main == null)
                return pos;

            try
            {
                // A main window not yet placed (NaN) gives 0 for that axis instead of a centred
                // value.
                if (!double.IsNaN(MainWindow.main.Top))
                {
                    // Example: main Top 100 and win.Height 200 give X = 100 + 335 - 100 = 335.
                    pos.X = MainWindow.main.Top + 335 - win.Height / 2;
                }
                else
                {
                    pos.X = 0;
                }

                if (!double.IsNaN(MainWindow.main.Left))
                {
                    pos.Y = MainWindow.main.Left + 505 - win.Width / 2;
                }
                else
                {
                    pos.Y = 0;
                }

                return pos;
            }
            catch
            {
                // no(p)
            }

            return pos;
        }

        /// <summary>
        /// Walks the entire main-window visual tree on every call and enables the first element
        /// named NextButton, if that element is a Button.
        /// </summary>
        public static void EnableNextButton()
        {
            // finde button
            var all = GetVisualChildCollection<FrameworkElement>(MainWindow.main);
            if (all == null) return;
            // IndexOfElement returns -1 when no element matches, which gives null here.
            var element = all.ElementAtOrDefault(IndexOfElement("NextButton", all));
            if (element is System.Windows.Controls.Button btn)
            {
                btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same lookup as EnableNextButton, but it sets IsEnabled to false. A match that is not a
        /// Button is ignored.
        /// </summary>
        public static void DisableNextButton()
        {
            // finde button
            var all = GetVisualChildCollection<FrameworkElement>(MainWindow.main);
            if (all == null) return;
            var element = all.ElementAtOrDefault(IndexOfElement("NextButton", all));
            if (element is System.Windows.Controls.Button btn)
            {
                btn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the first element named TopPanel only if it is a Grid.
        /// </summary>
        public static void ShowTopPanel()
        {
            var all = GetVisualChildCollection<FrameworkElement>(MainWindow.main);
            if (all == null) return;
            var element = all.ElementAtOrDefault(IndexOfElement("TopPanel", all));
            if (element is Grid grid)
            {
                grid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Scales device-independent units by the DPI transform of the main window's presentation
        /// source. Example: at 144 DPI, M11 is 1.5, so unitX 100 gives pixelX 150. The cast to int
        /// truncates the fractional part.
        /// </summary>
        public static void TransformToPixels(double unitX, double unitY, out int pixelX, out int pixelY)
        {
            try
            {
                Visual? vTransform = null;

                if (MainWindow.main != null)
                {
                    vTransform = MainWindow.main;
                }

                Matrix matrix;

                // With no main window, or one that has no presentation source yet, a temporary
                // HwndSource supplies the transform and is disposed right after it is read.
                if ((vTransform is null ? null : PresentationSource.FromVisual(vTransform)) is not { } source)
                    using (var tempSource = new HwndSource(new HwndSourceParameters()))
                    {
                        matrix = tempSource.CompositionTarget.TransformToDevice;
                    }
                else
                    matrix = source.CompositionTarget.TransformToDevice;

                pixelX = (int)(matrix.M11 * unitX);
                pixelY = (int)(matrix.M22 * unitY);
            }
            catch
            {
                // On any failure both outputs become 96, whatever units were passed in.
                pixelX = 96;
                pixelY = 96;
            }
        }

        /// <summary>
        /// Returns the first descendant of parent with the given name in depth-first order, or
        /// null. Exceptions are logged and give null.
        /// </summary>
        public static FrameworkElement? FindElement(string Name, FrameworkElement parent)
        {
            try
            {
                var all = GetVisualChildCollection<FrameworkElement>(parent);
                // The -1 "not found" result gives null.
                return all == null ? null : all.ElementAtOrDefault(IndexOfElement(Name, all));
            }
            catch (Exception ex)
            {
                FunctionNano.Helper.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the position of the first element whose Name equals name in depth-first order,
        /// or -1 when the list is null or nothing matches.
        /// </summary>
        public static int IndexOfElement(string? name, List<FrameworkElement> AllElements)
        {
            if (AllElements == null)
                return -1;

            var counter = -1;
            foreach (var element in AllElements)
            {
                // The counter advances for every entry, null entries included, so the result lines
                // up with positions used by ElementAtOrDefault.
                counter++;
                if (name == element?.Name)
                    return counter;
            }

            return -1;
        }

        /// <summary>
        /// The list is created here, so the null check below is always true and each call raises
        /// ready. The list may be empty but is never null.
        /// </summary>
        public static List<T>? GetVisualChildCollection<T>(object parent) where T : DependencyObject
        {
            var visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);

            if (visualCollection != null)
            {
                OnReady();
            }

            return visualCollection;
        }

        /// <summary>
        /// Pre-order recursion: a matching child is added before its own descendants, and siblings
        /// follow their child-index order. Children that are not T are still descended into.
        /// </summary>
        public static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child != null)
                {
                    if (child is T match)
                    {
                        visualCollection.Add(match);
                    }

                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }

        /// <summary>
        /// Climbs one parent at a time and returns the nearest ancestor of type T, never child
        /// itself. It returns null after passing the root.
        /// </summary>
        public static T? FindVisualParent<T>(DependencyObject child)
where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return null;

            var parentT = parent as T;
            if (parentT != null)
            {
                return parentT;
            }
            else
            {
                return FindVisualParent<T>(parent);
            }
        }
    }
}

namespace QUALERIO
{
    /// <summary>
    /// Holds the no-op delegate used to wait on the dispatcher.
    /// </summary>
    public static class ExtensionMethods
    {
        public static Action EmptyDelegate = delegate ()
        {
            // no(p)
        };

        /// <summary>
        /// Invoking an empty delegate synchronously at Render priority returns only after the
        /// dispatcher has run pending work at that priority or higher, so earlier changes get laid
        /// out and drawn. Failures are ignored.
        /// </summary>
        public static void Refresh(this System.Windows.UIElement uiElement)
        {
            try
            {
                _ = uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            }
            catch
            {
                // no(p)
            }
        }
    }
}

namespace QUALERIO
{
    /// <summary>
    /// Exposes disks with their partitions for binding, plus commands that flip a disk's collapsed
    /// and selected flags.
    /// </summary>
    internal class DriveCollectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so it is shared by every instance and also by the nested Disk.AddData. Both the
        /// binding system and the code here lock on it.
        /// </summary>
        private static object _syncLock = new object();
        public ObservableCollection<Disk> Disks { get; set; }
        public ICommand ToggleDisk { get; set; }
        public ICommand SelectDisk { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public DriveCollectionViewModel()
        {
            Disks = new ObservableCollection<Disk>();

            // Both commands ignore a null parameter. Otherwise each toggles its flag, and the
            // setter raises PropertyChanged.
            ToggleDisk = new RelayCommand<Disk>(disk =>
            {
                if (disk != null)
                    disk.IsCollapsed = !disk.IsCollapsed;
            });

            SelectDisk = new RelayCommand<Disk>(disk =>
            {
                if (disk != null)
                    disk.IsSelectedByUser = !disk.IsSelectedByUser;
            });

            // Lets WPF read Disks while other threads add to it, as long as writers hold
            // _syncLock.
            BindingOperations.EnableCollectionSynchronization(Disks, _syncLock);
        }

        public void UpdateViewModel(ObservableCollection<FunctionNano.XmlFileSystemObject> items)
        {
            CreateCollections(items);
        }

        /// <summary>
        /// For each disk item, scans the whole list again and attaches every Region item with the
        /// same DiskId as a partition. Items that come before their disk are still found. Nothing
        /// is cleared first.
        /// </summary>
        private void CreateCollections(ObservableCollection<FunctionNano.XmlFileSystemObject> items)
        {
            foreach (var item in items)
            {
                // The boot entry and RAM disks are skipped before the type check, so an item with
                // either name is never listed, whatever its type.
                if (item.ObjectName == "X:\\(Boot)" || item.ObjectName.Contains("Microsoft Corporation RamDisk"))
                    continue; // skip them
                if (item.ObjectType != FunctionNano.XmlFileSystemObjectType.Disk)
                    continue; // skip those

                var disk = new Disk(item, new ObservableCollection<Partition>(), false);
                foreach (var p in items)
                {
                    var warning = false;
                    // A partition gets a warning only when CommentText is set and differs from
                    // SolidEraseSupported. A null comment gives no warning.
                    if (p.ObjectType == FunctionNano.XmlFileSystemObjectType.Region && p.DiskId == item.DiskId)
                    {
                        if (p.CommentText != null && p.CommentText != SafeEraseResources.Strings.SolidEraseSupported)
                            warning = true;
                        if (p.CommentText != null && p.CommentText == SafeEraseResources.Strings.SolidEraseSupported)
                            warning = false;

                        disk.AddData(new Partition() { Item = p, WarningImage = warning });
                    }
                }

                // Disk does not override Equals, so this compares references and a newly built
                // Disk is never found. Each call appends every disk again.
                if (!Disks.Contains(disk))
                {
                    lock (_syncLock)
                    {
                        Disks.Add(disk);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one disk item, its partitions and UI flags. Only IsCollapsed and IsSelectedByUser
        /// raise PropertyChanged.
        /// </summary>
        public class Disk : INotifyPropertyChanged
        {
            private bool _isCollapsed;
            private bool _isSelectedByUser;

            public Disk(FunctionNano.XmlFileSystemObject item, ObservableCollection<Partition> partitions, bool warningsource)
            {
                Partitions = partitions;
                Item = item;
                WarningImage = warningsource;
                IsCollapsed = false;
                IsSelectedByUser = false;
            }

            public FunctionNano.XmlFileSystemObject Item { get; set; }
            public bool WarningImage { get; set; }
            public ObservableCollection<Partition> Partitions { get; set; }

            /// <summary>
            /// Updated only by AddData and not announced through PropertyChanged, so it stays 0 if
            /// Partitions is changed directly.
            /// </summary>
            public int Count { get; private set; }
            public bool IsCollapsed
            {
                get
                {
                    return _isCollapsed;
                }
                set
                {
                    _isCollapsed = value;
                    OnPropertyChanged(nameof(IsCollapsed));
                }
            }

            public bool IsSelectedByUser
            {
                get
                {
                    return _isSelectedByUser;
                }
                set
                {
                    _isSelectedByUser = value;
                    OnPropertyChanged(nameof(IsSelectedByUser));
                }
            }

            /// <summary>
            /// True as soon as any partition item is disabled. It is recomputed on every read and
            /// never raises change notifications.
            /// </summary>
            public bool ObjectIsDisabled
            {
                get
                {
                    if (Partitions != null && Partitions.Count > 0)
                    {
                        foreach (var p in Partitions)
                        {
                            if (p.Item != null && p.Item.ObjectIsDisabled)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The Contains check uses Partition's reference equality, so only the same instance
            /// added twice is skipped.
            /// </summary>
            public void AddData(Partition item)
            {
                lock (_syncLock)
                {
                    if (!Partitions.Contains(item))
                        Partitions.Add(item);
                }

                Count = Partitions.Count;
            }

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// One bound partition row. IsShown starts true, and both flags notify on change.
        /// </summary>
        public class Partition : INotifyPropertyChanged
        {
            private bool _isSelectedByUser = false;
            private bool _isShown = true;

            public FunctionNano.XmlFileSystemObject Item { get; set; }
            public bool WarningImage { get; set; }

            public bool IsShown
            {
                get
                {
                    return _isShown;
                }
                set
                {
                    _isShown = value;
                    OnPropertyChanged(nameof(IsShown));
                }
            }

            public bool IsSelectedByUser
            {
                get
                {
                    return _isSelectedByUser;
                }
                set
                {
                    _isSelectedByUser = value;
                    OnPropertyChanged(nameof(IsSelectedByUser));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace QUALERIO
{
    /// <summary>
    /// Holds the files and folders the user picked, for a data grid. Each entry has its size
    /// formatted for display once, when it is added.
    /// </summary>
    internal class FilesCollectionViewModel
    {
        private static readonly object _syncLock = new object();
        public ObservableCollection<FileSystemObjectDataGridViewRow> Files { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public FilesCollectionViewModel()
        {
            Files = new ObservableCollection<FileSystemObjectDataGridViewRow>();
            BindingOperations.EnableCollectionSynchronization(Files, _syncLock);
        }

        /// <summary>
        /// Nonexistent paths are ignored. The row stores the file name and the directory of the
        /// full path that FileInfo resolves.
        /// </summary>
        public void AddFileToList(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            if (Files != null)
            {
                foreach (var p in Files)
                {
                    // A plain case-sensitive string compare: a row with path C:\Docs and name
                    // a.txt matches only the exact text C:\Docs\a.txt.
                    if (p.FileSystemObjectPath + "\\" + p.FileSystemObjectName == fileName)
                    {
                        return;
                    }
                }
            }

            var myInfo = new FileInfo(fileName);
            var objFile = new FunctionNano.XmlFileSystemObject
            {
                ObjectType = FunctionNano.XmlFileSystemObjectType.File,
                ObjectPath = myInfo.FullName,
            };
            string name = Path.GetFileName(objFile.ObjectPath);
            long size = myInfo.Length;
            string path = Path.GetDirectoryName(objFile.ObjectPath);

            var datagridItem = new FileSystemObjectDataGridViewRow(name, size, path, objFile.ObjectType);

            SetSize(datagridItem);
            Files?.Add(datagridItem);
        }

        public void AddFolderToList(string filePath)
        {
            if (!Directory.Exists(filePath))
                return;

            if (Files != null)
            {
                foreach (var p in Files)
                {
                    // A row whose full path is this folder means the folder is already listed;
                    // the name-and-parent check below also catches it when the path is spelled
                    // with a trailing separator.
                    if (p.FullName == filePath)
                    {
                        return;
                    }
                }
            }

            var myInfo = new DirectoryInfo(filePath);
            // A root folder has no parent, so it is not added.
            if (myInfo.Parent == null)
                return;

            var objDir = new FunctionNano.XmlFileSystemObject
            {
                ObjectType = FunctionNano.XmlFileSystemObjectType.Folder,
                ObjectPath = filePath,
            };
            var info = new DirectoryInfo(objDir.ObjectPath);

            var parentDir = string.Empty;
            if (info.Parent != null)
                parentDir = info.Parent.FullName;
            // Second duplicate check, matching folder name plus parent full path.
            if (Files?.Any(p => p.FileSystemObjectName == myInfo.Name && p.FileSystemObjectPath == parentDir) == true)
                return;

            long size = FunctionNano.Helper.GetDirectorySize(objDir.ObjectPath, false);
            var dirItem = new FileSystemObjectDataGridViewRow(myInfo.Name, size, parentDir, objDir.ObjectType);

            SetSize(dirItem);
            Files?.Add(dirItem);
        }

        /// <summary>
        /// Integer division picks the largest unit with a non-zero quotient. Example: 5,000,000
        /// bytes gives 0 GB but 4 MB, so ConvertSize is asked for MB and " MB" is appended. 1023
        /// bytes gives "1023 B".
        /// </summary>
        private void SetSize(FileSystemObjectDataGridViewRow item)
        {
            item.ReadableSize = (item.FileSystemObjectSize / 1024 / 1024 / 1024) != 0 ? FunctionNano.Helper.ConvertSize(item.FileSystemObjectSize, "GB") + " GB"
                    : ((item.FileSystemObjectSize / 1024 / 1024) != 0 ? FunctionNano.Helper.ConvertSize(item.FileSystemObjectSize, "MB") + " MB"
                    : ((item.FileSystemObjectSize / 1024) != 0 ? FunctionNano.Helper.ConvertSize(item.FileSystemObjectSize, "KB") + " KB" : item.FileSystemObjectSize + " B"));
        }
    }
}

namespace QUALERIO
{
    /// <summary>
    /// One data grid row for a picked file or folder. Values are fixed at construction except
    /// ReadableSize, and no change is announced.
    /// </summary>
    internal class FileSystemObjectDataGridViewRow
    {
        private ImageSource _IconPath;
        private bool _IconPathWasChecked;

        public FileSystemObjectDataGridViewRow(string filename, long filesize, string path, FunctionNano.XmlFileSystemObjectType objectType)
        {
            FileSystemObjectName = filename;
            FileSystemObjectSize = filesize;
            FileSystemObjectPath = path;
            ObjectType = objectType;
        }

        public string FileSystemObjectName { get; private set; }

        public string ReadableSize { get; set; }

        public string FileSystemObjectPath { get; private set; }

        public long FileSystemObjectSize { get; private set; }

        public FunctionNano.XmlFileSystemObjectType ObjectType { get; private set; }

        /// <summary>
        /// Path.Combine with a null path yields just the name.
        /// </summary>
        public string FullName
        {
            get
            {
                return Path.Combine(FileSystemObjectPath ?? string.Empty, FileSystemObjectName);
            }
        }

        /// <summary>
        /// Resolves the icon once, on first read, and caches it with a flag, so even a null result
        /// for a type other than File or Folder is not looked up again. A failed lookup falls back
        /// to the default file or folder icon.
        /// </summary>
        public ImageSource IconPath
        {
            get
            {
                if (!_IconPathWasChecked)
                {
                    if (ObjectType == FunctionNano.XmlFileSystemObjectType.File)
                    {
                        _IconPath = OOSoftware.Shared.Lib.UI.Support.Icons.IconHelper.FindIconForFilename(FullName, OOSoftware.Shared.Lib.UI.Support.Icons.IconReader.IconSize.Small);
                        if (_IconPath == null)
                            _IconPath = OOSoftware.Shared.Lib.UI.Support.Icons.IconHelper.GetDefaultFileIcon();
                    }
                    else if (ObjectType == FunctionNano.XmlFileSystemObjectType.Folder)
                    {
                        _IconPath = OOSoftware.Shared.Lib.UI.Support.Icons.IconHelper.FindIconForFolder(FullName, OOSoftware.Shared.Lib.UI.Support.Icons.IconReader.IconSize.Small, false);

                        if (_IconPath == null)
                            _IconPath = OOSoftware.Shared.Lib.UI.Support.Icons.IconHelper.GetDefaultFolderIcon();
                    }

                    _IconPathWasChecked = true;
                }

                return _IconPath;
            }
        }
    }
}

namespace QUALERIO
{
    /// <summary>
    /// Collects log rows for the data grid. Consecutive or repeated messages are dropped unless
    /// total erase is on outside PE and BlueCon.
    /// </summary>
    internal class LogDataGridViewModel : INotifyPropertyChanged
    {
        private static object _syncLock = new object();
        public ObservableCollection<LogDataGridViewRow> LogMessages { get; set; }

        public LogDataGridViewModel()
        {
            LogMessages = new ObservableCollection<LogDataGridViewRow>();

            BindingOperations.EnableCollectionSynchronization(LogMessages, _syncLock);
        }

        public void AddRow(string message)
        {
            lock (_syncLock)
            {
                LogMessages.Add(new LogDataGridViewRow(true, message));
            }
        }

        /// <summary>
        /// Adds at most one row per progress report, and only when the report carries a log
        /// message. Any exception is swallowed.
        /// </summary>
        public void UpdateLogDatagridRow(FunctionNano.Controller.EngineProgressEventArgs.EngineProgress progress)
        {
            // add message only once when arrived
            try
            {
                if (!string.IsNullOrEmpty(progress.DataGridLogMessage))
                {
                    // For free-space wiping, the report with exactly 1000 errors adds a single
                    // TooManyErrors row instead of its own message. Later failing reports are
                    // dropped, while successful ones still go through.
                    if (progress.ErrorCount > 1000 && progress.Task is FunctionNano.FreeSpaceWipingTask && !progress.Result)
                    {
                        return;
                    }
                    else if (progress.ErrorCount == 1000 && progress.Task is FunctionNano.FreeSpaceWipingTask)
                    {
                        lock (_syncLock)
                        {
                            LogMessages.Add(new LogDataGridViewRow(false, SafeEraseResources.Strings.TooManyErrors));
                        }

                        return;
                    }

                    var actMessage = new LogDataGridViewRow(progress.Result, progress.DataGridLogMessage);
                    var messageCount = LogMessages.Count;
                    // Duplicates are filtered only when the list is non-empty and total erase is
                    // off, or when running under PE or BlueCon.
                    if (messageCount > 0 && (!FunctionNano.SettingClass.TotalErase || FunctionNano.Helper.AmIPE() || FunctionNano.Helper.AmIBlueCon()))
                    {
                        // Compares against the last three rows, and Math.Max clamps the indexes:
                        // with two rows they become 0, 0 and 1. The substring test against the
                        // last row ignores Result, so "Done" is dropped after "Done: C:" whether
                        // it failed or not.
                        if (
                            (LogMessages[Math.Max(0, messageCount - 3)].Message == actMessage.Message && LogMessages[Math.Max(0, messageCount - 3)].Result == actMessage.Result) ||
                            (LogMessages[Math.Max(0, messageCount - 2)].Message == actMessage.Message && LogMessages[Math.Max(0, messageCount - 2)].Result == actMessage.Result) ||
                            (LogMessages[Math.Max(0, messageCount - 1)].Message == actMessage.Message && LogMessages[Math.Max(0, messageCount - 1)].Result == actMessage.Result) ||
                            (LogMessages[Math.Max(0, messageCount - 1)].Message.Contains(actMessage.Message) || actMessage.Message.Contains(LogMessages[Math.Max(0, messageCount - 1)].Message))
                        )
                            return;
                    }

                    lock (_syncLock)
                    {
                        LogMessages.Add(actMessage);
                    }
                }
            }
            catch
            {
                // no(p)
            }
        }

        /// <summary>
        /// Unlike the progress overload, this one checks the whole history for an identical message
        /// and result before adding, under the same condition.
        /// </summary>
        public void UpdateLogDatagridRow(string DataGridLogMessage, bool result)
        {
            try
            {
                if (string.IsNullOrEmpty(DataGridLogMessage))
                {
                    return;
                }

                var actMessage = new LogDataGridViewRow(result, DataGridLogMessage);
                foreach (var lastMessage in LogMessages)
                {
                    if ((!FunctionNano.SettingClass.TotalErase || FunctionNano.Helper.AmIPE() || FunctionNano.Helper.AmIBlueCon()) && lastMessage.Message == actMessage.Message && lastMessage.Result == actMessage.Result)
                        return;
                }

                lock (_syncLock)
                {
                    LogMessages.Add(actMessage);
                }
            }
            catch
            {
                // no(p)
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public class LogDataGridViewRow : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Date is the local time of construction. ImgSource is the text OK or Error, taken
            /// from result. Later property changes raise no notification.
            /// </summary>
            public LogDataGridViewRow(bool result, string message)
            {
                Result = result;
                Message = message;
                Date = DateTime.Now;
                ImgSource = result == true ? "OK" : "Error";
            }

            public string Message { get; set; }

            public DateTime Date { get; set; }

            public string ImgSource { get; set; }

            public bool Result { get; set; }

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
