/*
 * Builds, on first use, a single shared task for erasing whole partitions and registers it in
 * BaseTask.AllTasks under a fixed guid. Both Instance and Create build and register the object,
 * and the inProgress flag stops a nested access during construction from building a second copy.
 * The task is enabled only for administrators. Drive letters passed in are mapped to drive objects
 * from ManagedMethods.GetDrivesAndRegions.
 */
using System;
using System.Collections.Generic;
using SafeEraseResources;

namespace FunctionNano
{
    public class DiskEraseTask : BaseTask
    {
        
        #region Singleton
        private static DiskEraseTask _instance = null;

        private static bool inProgress;

        public static DiskEraseTask Instance
        {
            get
            {
                // UpdateEnabledState reads Instance again; since _instance is already set by then,
                // that nested call returns it without building another, and it also resets
                // inProgress.
                if (_instance == null && !inProgress)
                {
                    inProgress = true;
                    _instance = new DiskEraseTask { Id = guid, Name = Strings.WipePartitionTaskName, NameForAnalyser = string.Empty, Description = Strings.WipePartitionTaskDescription, ShowWhatToDelete = true };
                    _instance.UpdateEnabledState();

                    BaseTask.AllTasks.Add(guid, _instance);


                }
                inProgress = false;
                return _instance;
            }
        }

        public static void Create()
        {
            // Does nothing once the singleton exists.
            if (_instance!= null || inProgress) return;
            inProgress = true;
            _instance = new DiskEraseTask { Id = guid, Name = Strings.WipePartitionTaskName, NameForAnalyser = string.Empty, Description = Strings.WipePartitionTaskDescription, ShowWhatToDelete = true };
            _instance.UpdateEnabledState();

            BaseTask.AllTasks.Add(guid, _instance);
            inProgress = false;
            return;
        }
        #endregion

        #region Overrides

        public override void UpdateEnabledState()
        {
            // Always applies to the singleton, whichever object the call is made on.
            Instance.Enabled = Helper.UserIsAdministrator;
        }

        public static Guid guid = new Guid(@"{24EE8C9D-2E7C-456f-8933-5777B6CB55CF}");

        /// <summary>
        /// Whether the total erase in the boot environment saves its report (TotalEraseDialog).
        /// </summary>
        public bool SaveTotalEraseReport { get; set; }

        private static XmlFileSystemObject GetObjectForEraseViaDriveLetter(string driveLetter)
        {
            if (String.IsNullOrEmpty(driveLetter)) return null;
            List<XmlFileSystemObject> drives = ManagedMethods.GetDrivesAndRegions(false, false, false, false);
            foreach (XmlFileSystemObject it in drives)
            {
                if (String.IsNullOrEmpty(it.ObjectMnemonicName) || it.ObjectMnemonicName.Length < 1) continue;
                // Only the first character is compared, ignoring case, so "c", "C:" and "c:\" all
                // match a drive named "C:"; the first match wins.
                if (it.ObjectMnemonicName[0].ToString().ToUpper() != driveLetter[0].ToString().ToUpper()) continue;
                return it;
            }
            return null;
        }

        public override void AddObjectNamesToSelectedObjects(string[] objectsToAdd)
        {
            foreach (string s in objectsToAdd)
            {
                XmlFileSystemObject fsObject = GetObjectForEraseViaDriveLetter(s);
                // Matches go into the singleton's list, and strings with no matching drive are
                // skipped.
                if (fsObject != null) _instance.UserSelectedFileSystemObjects.Add(fsObject);
            }
        }

        #endregion
    }
}
