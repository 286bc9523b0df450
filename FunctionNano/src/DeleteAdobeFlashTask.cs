/*
 * Builds, on first access, the single task that targets the Flash Player data folders under the
 * roaming application-data folder, hangs it under DeleteWindowsAndAppFilesTask and registers it in
 * AllTasks by its Guid. Later reads of Instance return the same object.
 */
using System;
using System.IO;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteAdobeFlashTask : BaseTask
	{
		public static Guid guid = new Guid("{422D4FFE-172D-4b66-839C-6665917E2F5B}");
		private static DeleteAdobeFlashTask _instance;

		public static DeleteAdobeFlashTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteAdobeFlashTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteFlashTempFilesTaskName,
				            		NameForAnalyser = Strings.DeleteFlashTempFilesTaskNameForAnalyser,
				            		Description = Strings.DeleteFlashTempFilesTaskDescription,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance,
				            	};
				// Both folders sit in one try block, so a failure measuring or wrapping the Adobe
				// folder also skips the Macromedia entry. The task is registered either way,
				// possibly with no entries.
				try
				{
					string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					string adobePath = Path.Combine(appData, @"Adobe\Flash Player");
					string macromediaPath = Path.Combine(appData, @"Macromedia\Flash Player");
					long dirSize = Helper.GetDirectorySize(adobePath);
					var adobeFolder = new XmlFileSystemObject(adobePath, XmlFileSystemObjectType.Folder, true, dirSize);
					_instance.PredefinedFileSystemObjects.Add(adobeFolder);
					dirSize = Helper.GetDirectorySize(macromediaPath);
					var macromediaFolder = new XmlFileSystemObject(macromediaPath, XmlFileSystemObjectType.Folder, true, dirSize);
					_instance.PredefinedFileSystemObjects.Add(macromediaFolder);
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
