/*
 * Saves and reloads a delete list: one ActionSerializable per task marked for execution, holding
 * the task id, its selected file system objects, the erase method, a report flag, the total-erase
 * flag and a move target, written with BinaryFormatter. SaveDeleteList builds the list from
 * TasksToExecute and global settings, writes it to a temp file and hands it to
 * ServiceInterface.CopyTempfileToTarget. LoadDeleteListFromFile reads it back through a
 * type-restricting binder and re-attaches each action to its task in BaseTask.AllTasks. The static
 * _saveReport flag is cleared by FromFile and raised by deserialized actions, so SaveReport is
 * meaningful only after a load.
 */
using FunctionNative;
using SafeEraseResources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FunctionNano
{
    /// <summary>
    /// Serialized through GetObjectData and the (SerializationInfo, StreamingContext) constructor,
    /// which must use the same key names; a list written under other keys cannot be read.
    /// </summary>
    [Serializable]
    public class ActionSerializable : ISerializable
    {
        private readonly Guid _id;
        private readonly IEnumerable<XmlFileSystemObject> _objectsToDelete;
        private readonly string _method;
        /// <summary>
        /// Per-action report flag stored under the REPORT key; SaveDeleteList sets it from
        /// DiskEraseTask.SaveTotalEraseReport, and it is false for other task types.
        /// </summary>
        private readonly bool _pathToReport;
        // True when an action of the delete list loaded last asks for its report to be saved.
        private static bool _saveReport;
        private bool _totalErase;
        private readonly string _target;

        public ActionSerializable(
            Guid id,
            IEnumerable<XmlFileSystemObject> objectsToDelete,
            string method,
            bool pathToReport,
            bool totalErase,
            string target)
        {
            _id = id;
            _objectsToDelete = objectsToDelete;
            _method = method;
            _pathToReport = pathToReport;
            _totalErase = totalErase;
            _target = target;
        }

        /// <summary>
        /// Called by BinaryFormatter while reading; the stored object sequence must come back as a
        /// Collection&lt;XmlFileSystemObject&gt;, or the cast throws and FromFile treats the whole
        /// file as unreadable.
        /// </summary>
        public ActionSerializable(SerializationInfo info, StreamingContext ctxt)
        {
            _id = (Guid)info.GetValue("ID", typeof(Guid));
            _objectsToDelete = (Collection<XmlFileSystemObject>)info.GetValue("OBJECTSTODELETE", typeof(Collection<XmlFileSystemObject>));
            _method = (string)info.GetValue("METHOD", typeof(string));
            _pathToReport = (bool)info.GetValue("REPORT", typeof(bool));
            // ORs rather than assigns, so one action asking for a report is enough: actions with
            // REPORT false, true, false leave SaveReport true.
            _saveReport |= _pathToReport;
            _totalErase = (bool)info.GetValue("TOTALERASE", typeof(bool));
            _target = (string)info.GetValue("TARGET", typeof(string));
        }

        public Guid Id { get { return _id; } }
        public IEnumerable<XmlFileSystemObject> ObjectsToDelete { get { return _objectsToDelete; } }
        public string SelectedMethod { get { return _method; } }
        public static bool SaveReport { get { return _saveReport; } }
        public bool TotalErase { get { return _totalErase; } }
        public string TargetForFileMove { get { return _target; } }

        /// <summary>
        /// Returns whether TasksToExecute is non-empty after the loop, not how many actions this
        /// file contributed.
        /// </summary>
        public static bool LoadDeleteListFromFile(string path)
        {
            foreach (var action in FromFile(path))
            {
                Collection<XmlFileSystemObject> objects = XmlFileSystemObject.RetrieveExistingObjects(action.ObjectsToDelete);

                // An action is skipped when its id has no task in AllTasks, or when no objects
                // were resolved and the task is one of the four types that act on objects; a
                // DeleteFilesFoldersTask with zero objects is skipped, while a task of another
                // type with zero objects is still added.
                bool skip = true;
                if (BaseTask.AllTasks.ContainsKey(action.Id))
                {
                    skip = objects.Count == 0 &&
                           (BaseTask.AllTasks[action.Id] is DeleteFilesFoldersTask ||
                           BaseTask.AllTasks[action.Id] is FreeSpaceWipingTask ||
                           BaseTask.AllTasks[action.Id] is QUALERIO.Function.Task.TotalEraseTask ||
                           BaseTask.AllTasks[action.Id] is SecureMoveTask);
                }
                if (skip)
                {
                    // Here skip is true, so in debug builds this assert always fires; in release
                    // builds the action is just dropped.
                    Debug.Assert(!skip, "Objects not found for action " + action.Id);
                }
                else
                {
                    BaseTask.AllTasks[action.Id].UserSelectedFileSystemObjects = objects;
                    BaseTask.AllTasks[action.Id].TargetForFileMove = action.TargetForFileMove;
                    // The method and total-erase settings are global, so they are applied only
                    // when the task is newly added; a duplicate id does not overwrite them, and
                    // with several added actions the last one's values win.
                    bool added = TasksToExecute.Add(BaseTask.AllTasks[action.Id]);
                    if (added)
                    {
                        SettingClass.MethodForPE = action.SelectedMethod;
                        SettingClass.TotalErase = action.TotalErase;
                    }
                }
            }

            return TasksToExecute.Count > 0;
        }

        /// <summary>
        /// On any failure the error is logged, shown as an error question if a listener exists, and
        /// an empty list is returned, so the caller adds no tasks.
        /// </summary>
        private static IEnumerable<ActionSerializable> FromFile(string path)
        {
            var deleteActions = new List<ActionSerializable>();
            // Cleared before reading so a report request from an earlier load does not carry over.
            _saveReport = false;
            try
            {
                using (Stream stream = File.Open(path, FileMode.Open))
                {
                    var bformatter = new BinaryFormatter { Binder = new DeleteListBinder() };

                    deleteActions = (List<ActionSerializable>)bformatter.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                var message = string.Format(Strings.CouldNotLoadDeleteListFile, ex.Message);

                if (MessageChannel.QuestionEventListenersExist)
                {
                    MessageChannel.QuestionEventArgs eventArguments = new MessageChannel.QuestionEventArgs();

                    eventArguments.QuestionParameters.Caption = Strings.Error;
                    eventArguments.QuestionParameters.MessageText = message;
                    eventArguments.QuestionParameters.ButtonRightText = Strings.OK;
                    eventArguments.QuestionParameters.ButtonRightResult = Strings.OK;
                    eventArguments.QuestionParameters.MessageIcon = MessageChannel.EIcon.Error;
                    eventArguments.QuestionParameters.DefaultDialogResult = Strings.OK;

                    MessageChannel.SendQuestionEvent(eventArguments, true);
                }
            }

            return deleteActions;
        }

        /// <summary>
        /// Tries each fixed drive in GetDrives order, writing to the drive root, and stops at the
        /// first save that succeeds; non-fixed drives are ignored, and if every attempt fails
        /// nothing else happens.
        /// </summary>
        public static void SaveDeleteList()
        {
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo d in allDrives)
                {
                    if (d.DriveType != DriveType.Fixed) continue;
                    string path = d.Name + @"\PEDeleteList" + Constants.DeleteListExtention();
                    if (SaveDeleteList(path)) break;
                }


            }
            catch (Exception ex)
            {
                Helper.LogException(ex);

            }
        }

        /// <summary>
        /// An existing file at path is deleted first, so a save that fails afterwards leaves no
        /// list there.
        /// </summary>
        public static bool SaveDeleteList(string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);

                var deleteActions = new List<ActionSerializable>();

                foreach (BaseTask bt in TasksToExecute.MarkedForExecution)
                {
                    var ufo = bt.UserSelectedFileSystemObjects;
                    bool save = (bt as DiskEraseTask)?.SaveTotalEraseReport ?? false;
                    // Method and total-erase come from global settings, so every action in one
                    // list carries the same values.
                    var method = SettingClass.MethodForPE;
                    bool te = SettingClass.TotalErase;
                    var ac = new ActionSerializable(bt.Id, ufo, method, save, te, bt.TargetForFileMove);
                    deleteActions.Add(ac);
                }

                // Write the delete list to a temporary file
                var tempFile = Path.GetTempFileName();
                using Stream stream = File.Open(tempFile, FileMode.Create, FileAccess.ReadWrite);
                // No binder is needed when writing; the restriction applies only to reading.
                var bformatter = new BinaryFormatter();

                bformatter.Serialize(stream, deleteActions);
                stream.Close();

                // The result is true once the copy returns without throwing; any exception above
                // yields false after logging.
                ServiceInterface.CopyTempfileToTarget(tempFile, path);
                return true;
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Key names must match those read by the deserialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ID", _id);
            info.AddValue("OBJECTSTODELETE", _objectsToDelete);
            info.AddValue("METHOD", _method);
            info.AddValue("REPORT", _pathToReport);
            info.AddValue("TOTALERASE", _totalErase);
            info.AddValue("TARGET", _target);
        }

        /// <summary>
        /// Binds only the types that SaveDeleteList writes, so a delete list that names any other
        /// type is refused before an object of it is made.
        /// </summary>
        private sealed class DeleteListBinder : SerializationBinder
        {
            /// <summary>
            /// Every type that may appear in a saved list, including the object types and their
            /// enums; a type missing here makes such lists unreadable.
            /// </summary>
            private static readonly Type[] ListTypes =
            {
                typeof(List<ActionSerializable>), typeof(ActionSerializable), typeof(Guid),
                typeof(Collection<XmlFileSystemObject>), typeof(List<XmlFileSystemObject>), typeof(XmlFileSystemObject),
                typeof(XmlFileSystemObjectType), typeof(XmlDiskType), typeof(XmlBusType)
            };

            /// <summary>
            /// Matches on full type name only and ignores assemblyName; a stream naming, say,
            /// System.IO.FileInfo throws SerializationException, which FromFile catches and
            /// reports.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in ListTypes)
                {
                    if (type.FullName == typeName) return type;
                }
                throw new SerializationException("Type not allowed in a delete list: " + typeName);
            }
        }
    }
}
