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
    [Serializable]
    public class ActionSerializable : ISerializable
    {
        private readonly Guid _id;
        private readonly IEnumerable<XmlFileSystemObject> _objectsToDelete;
        private readonly string _method;
        private static bool _pathToReport;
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

        public ActionSerializable(SerializationInfo info, StreamingContext ctxt)
        {
            _id = (Guid)info.GetValue("ID", typeof(Guid));
            _objectsToDelete = (Collection<XmlFileSystemObject>)info.GetValue("OBJECTSTODELETE", typeof(Collection<XmlFileSystemObject>));
            _method = (string)info.GetValue("METHOD", typeof(string));
            _pathToReport = (bool)info.GetValue("REPORT", typeof(bool));
            _totalErase = (bool)info.GetValue("TOTALERASE", typeof(bool));
            _target = (string)info.GetValue("TARGET", typeof(string));
        }

        public Guid Id { get { return _id; } }
        public IEnumerable<XmlFileSystemObject> ObjectsToDelete { get { return _objectsToDelete; } }
        public string SelectedMethod { get { return _method; } }
        public static bool SaveReport { get { return _pathToReport; } }
        public bool TotalErase { get { return _totalErase; } }
        public string TargetForFileMove { get { return _target; } }

        public static bool LoadDeleteListFromFile(string path)
        {
            foreach (var action in FromFile(path))
            {
                Collection<XmlFileSystemObject> objects = XmlFileSystemObject.RetrieveExistingObjects(action.ObjectsToDelete);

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
                    Debug.Assert(!skip, "Objects not found for action " + action.Id);
                }
                else
                {
                    BaseTask.AllTasks[action.Id].UserSelectedFileSystemObjects = objects;
                    BaseTask.AllTasks[action.Id].TargetForFileMove = action.TargetForFileMove;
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

        private static IEnumerable<ActionSerializable> FromFile(string path)
        {
            var deleteActions = new List<ActionSerializable>();
            try
            {
                using (Stream stream = File.Open(path, FileMode.Open))
                {
                    var bformatter = new BinaryFormatter();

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
                    var method = SettingClass.MethodForPE;
                    bool te = SettingClass.TotalErase;
                    var ac = new ActionSerializable(bt.Id, ufo, method, save, te, bt.TargetForFileMove);
                    deleteActions.Add(ac);
                }

                // Write the delete list to a temporary file
                var tempFile = Path.GetTempFileName();
                using Stream stream = File.Open(tempFile, FileMode.Create, FileAccess.ReadWrite);
                var bformatter = new BinaryFormatter();

                bformatter.Serialize(stream, deleteActions);
                stream.Close();

                ServiceInterface.CopyTempfileToTarget(tempFile, path);
                return true;
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return false;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ID", _id);
            info.AddValue("OBJECTSTODELETE", _objectsToDelete);
            info.AddValue("METHOD", _method);
            info.AddValue("REPORT", _pathToReport);
            info.AddValue("TOTALERASE", _totalErase);
            info.AddValue("TARGET", _target);
        }
    }
}
