namespace FunctionNano
{
    /// <summary>
    /// The page for files and folders; its selection is that of the DeleteFilesFoldersTask.
    /// </summary>
    public class DeleteFilesFolders : NavigationBase
    {
        public static DeleteFilesFolders Instance { get; } = new DeleteFilesFolders { EngineTask = DeleteFilesFoldersTask.Instance };
    }

    /// <summary>
    /// The page for drives and partitions; its selection is that of the DiskEraseTask.
    /// </summary>
    public class DiskErase : NavigationBase
    {
        public static DiskErase Instance { get; } = new DiskErase { EngineTask = DiskEraseTask.Instance };

        public new DiskEraseTask EngineTask
        {
            get => (DiskEraseTask)base.EngineTask;
            private init => base.EngineTask = value;
        }
    }

    /// <summary>
    /// The page for browser data; the browsers' tasks are the children of the DeleteInternetFilesTask.
    /// </summary>
    public class DeleteInternetFiles : NavigationBase
    {
        public static DeleteInternetFiles Instance { get; } = new DeleteInternetFiles { EngineTask = DeleteInternetFilesTask.Instance };
    }

    /// <summary>
    /// The page for Windows and program traces; their tasks are the children of the
    /// DeleteWindowsAndAppFilesTask.
    /// </summary>
    public class DeleteWindowsAndAppFiles : NavigationBase
    {
        public static DeleteWindowsAndAppFiles Instance { get; } = new DeleteWindowsAndAppFiles { EngineTask = DeleteWindowsAndAppFilesTask.Instance };
    }
}
