using System.Collections.Generic;

namespace FunctionNano
{
    /// <summary>
    /// All members forward to EngineTask, so it must be assigned before any of them is used. The
    /// selection is stored on the task, not on this object.
    /// </summary>
    public abstract class NavigationBase
    {
        public BaseTask EngineTask;

        /// <summary>
        /// Contains all user selected FileSystemObjects in this navigation session
        /// </summary>
        public ICollection<XmlFileSystemObject> UserSelectedFileSystemObjects { get { return EngineTask.UserSelectedFileSystemObjects; } }


        /// <summary>
        /// Number of User selected FileSystemObjects in this navigation session
        /// </summary>
        public int UserSelectedItemCount { get { return EngineTask.UserSelectedFileSystemObjects.Count; } }

        public void ClearUserSelectedItems()
        {
            EngineTask.UserSelectedFileSystemObjects.Clear();
        }

        public void AddUserSelectedFileSystemObject(XmlFileSystemObject myObject)
        {
            EngineTask.UserSelectedFileSystemObjects.Add(myObject);
        }
    }
}
