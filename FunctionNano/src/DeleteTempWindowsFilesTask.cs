/*
 * Builds, on first access, the single task that targets the TEMP folders, adding the user's and
 * the machine's TEMP directories with their sizes. It parents the task under
 * DeleteWindowsAndAppFilesTask and registers it in AllTasks. inProgress guards construction
 * against re-entry, and Enabled follows Helper.AmIBlueCon() through UpdateEnabledState.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteTempWindowsFilesTask : BaseTask
	{
		public static Guid guid = new Guid("{2D10D36F-61EC-4250-B048-D30F404314BC}");
		private static DeleteTempWindowsFilesTask _instance;
		private static bool inProgress;

		public static DeleteTempWindowsFilesTask Instance
		{
			get
			{
				// A read while inProgress is true returns the current _instance, which is still
				// null until the initializer completes. The flag is cleared on every read.
				if (_instance == null && !inProgress)
				{
					inProgress = true;
					_instance = new DeleteTempWindowsFilesTask
					            	{
					            		Id = guid,
					            		Name = Strings.DeleteTempWindowsFilesTaskName,
					            		NameForAnalyser = Strings.DeleteTempWindowsFilesTaskNameForAnalyser,
					            		Description =
					            			Strings.DeleteTempWindowsFilesTaskDescription,
					            		IsNotAvailibleInBlueCon = true,
					            		Parent = DeleteWindowsAndAppFilesTask.Instance
					            	};
					// size takes each measured folder size as it is passed to the constructor.
					long size = 0;
					string tempFilesDirUser = string.Empty;
					// User and machine TEMP are read separately; each is added only if set, and a
					// failure in one still lets the other be added. Only Windows keeps user and
					// machine variables; elsewhere the process's TEMP stands for the user's.
					try
					{
						tempFilesDirUser = Environment.GetEnvironmentVariable("TEMP", OperatingSystem.IsWindows() ? EnvironmentVariableTarget.User : EnvironmentVariableTarget.Process);
						if (!string.IsNullOrEmpty(tempFilesDirUser))
							_instance.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(tempFilesDirUser,
							                                                                  XmlFileSystemObjectType.Folder, true,
							                                                                  size = Helper.GetDirectorySize(tempFilesDirUser)));
					}
					catch
					{
					}
					try
					{
						// The variable is reused for the machine value. If user and machine TEMP
						// name the same folder, it is added twice.
						tempFilesDirUser = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
						if (!string.IsNullOrEmpty(tempFilesDirUser))
							_instance.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(tempFilesDirUser,
							                                                                  XmlFileSystemObjectType.Folder, true,
							                                                                  size = Helper.GetDirectorySize(tempFilesDirUser)));
					}
					catch
					{
					}
					AllTasks.Add(guid, _instance);
				}
				inProgress = false;
				return _instance;
			}
		}

		/// <summary>
		/// Writes the shared Instance, so calling it on any object updates the singleton.
		/// </summary>
		public override void UpdateEnabledState()
		{
			Instance.Enabled = !Helper.AmIBlueCon();
		}
	}
}
