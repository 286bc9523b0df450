/*
 * Builds, on first access, the single task that targets the user's Recent folder with its size,
 * parents it under DeleteWindowsAndAppFilesTask and registers it in AllTasks.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteLastOpenedFilesTask : BaseTask
	{
		public static Guid guid = new Guid("{F7E6964F-4030-4eec-A251-5B30C4413F15}");

		private static DeleteLastOpenedFilesTask _instance;

		public static DeleteLastOpenedFilesTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteLastOpenedFilesTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteLastOpenedFilesTaskName,
				            		NameForAnalyser = Strings.DeleteLastOpenedFilesTaskNameForAnalyser,
				            		Description = Strings.DeleteLastOpenedFilesTaskDescription,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};
				// If the folder path or its size can't be read, the task is still registered but
				// without any entry.
				try
				{
					string path = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
					// Measured once, when Instance is first read.
					long dirSize = Helper.GetDirectorySize(path);
					var xmlPath = new XmlFileSystemObject(path, XmlFileSystemObjectType.Folder, true, dirSize);
					_instance.PredefinedFileSystemObjects.Add(xmlPath);
				}
				catch
				{
				}
				AllTasks.Add(guid, _instance);
				return _instance;
			}
		}
	}
}
