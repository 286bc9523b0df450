using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace FunctionNano
{
    /// <summary>
    /// Base of every erase task. Each task is a singleton that registers itself in AllTasks under
    /// its fixed Guid; what it erases is the union of its predefined and its user selected objects.
    /// </summary>
    [Serializable]
    public class BaseTask
    {
        /// <summary>
        /// Marks browser tasks whose data the analysis leaves out (XmlTask.IgnoreId holds the number).
        /// </summary>
        public enum IgnoreID
        {
            None = 0,
            PasswordAndFormularFiles = 1,
            Favorites = 2
        }

        /// <summary>
        /// Every task created so far, by its Id.
        /// </summary>
        public static Dictionary<Guid, BaseTask> AllTasks = new Dictionary<Guid, BaseTask>();

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string NameForAnalyser { get; set; }
        public string Description { get; set; }
        public string ProgramName { get; set; }
        public BaseTask Parent { get; set; }
        public List<BaseTask> ChildTasks { get; set; } = new List<BaseTask>();
        public bool Enabled { get; set; } = true;
        public bool IsNotAvailibleInBlueCon { get; set; }
        public bool IsNotAvailibleInTrialPhase { get; set; }
        public bool ShowWhatToDelete { get; set; }
        public IgnoreID IgnoreId { get; set; }
        public string TargetForFileMove { get; set; }
        public bool InstalledProgramMajorVersionIsSupported { get; set; } = true;
        public bool ProgramIsInstalled { get; set; } = true;
        public string DisplayProgramVersion { get; set; }

        /// <summary>
        /// The program's file that lists its profiles (the Firefox profiles.ini), used to resolve
        /// the profile placeholders of ProgramSpecific.
        /// </summary>
        public string AdditionalConfigFile { get; set; }

        public Collection<XmlFileSystemObject> PredefinedFileSystemObjects { get; } = new Collection<XmlFileSystemObject>();
        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects { get; set; } = new Collection<XmlFileSystemObject>();
        public List<XmlSqLiteToModifyObject> SqLiteModifikationObjects { get; set; } = new List<XmlSqLiteToModifyObject>();

        public IEnumerable<XmlFileSystemObject> PredefinedAndUserTargetObjects => PredefinedFileSystemObjects.Concat(UserSelectedFileSystemObjects);

        /// <summary>
        /// Sets Enabled from what the task needs; tasks without needs stay enabled.
        /// </summary>
        public virtual void UpdateEnabledState()
        {
        }

        /// <summary>
        /// Adds each existing file as a file and everything else as a folder.
        /// </summary>
        public virtual void AddObjectNamesToSelectedObjects(string[] objectsToAdd)
        {
            foreach (string path in objectsToAdd)
            {
                UserSelectedFileSystemObjects.Add(File.Exists(path)
                    ? new XmlFileSystemObject(path, XmlFileSystemObjectType.File, new FileInfo(path).Length)
                    : new XmlFileSystemObject(path, XmlFileSystemObjectType.Folder, Helper.GetDirectorySize(path)));
            }
        }

        /// <summary>
        /// The predefined and user selected objects that exist now, their paths expanded (known
        /// folder tags and the Firefox profile placeholders, one object per profile).
        /// </summary>
        public List<XmlFileSystemObject> ResolveTargetObjects()
        {
            var resolved = new List<XmlFileSystemObject>();
            foreach (XmlFileSystemObject obj in PredefinedAndUserTargetObjects)
            {
                if (obj.ObjectType != XmlFileSystemObjectType.File && obj.ObjectType != XmlFileSystemObjectType.Folder || string.IsNullOrEmpty(obj.ObjectPath))
                {
                    resolved.Add(obj);
                    continue;
                }
                foreach (string path in XmlPrograms.ResolvePath(obj.ObjectPath, AdditionalConfigFile))
                {
                    if (path == obj.ObjectPath)
                    {
                        resolved.Add(obj);
                        continue;
                    }
                    resolved.Add(new XmlFileSystemObject(path, obj.ObjectType, obj.DoNotDeleteRoot, obj.Size) { IsReparsePoint = obj.IsReparsePoint });
                }
            }
            return new List<XmlFileSystemObject>(XmlFileSystemObject.RetrieveExistingObjects(resolved));
        }
    }
}
