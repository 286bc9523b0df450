/*
 * Builds, on first access, the single task that targets the current user's FTP registry key,
 * registers it in AllTasks and parents it under DeleteWindowsAndAppFilesTask.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteFTPAccountsTask : BaseTask
	{
		public static Guid guid = new Guid("{B2B12E19-6D2B-4c65-B446-6B9F42AA42A8}");
		private static DeleteFTPAccountsTask _instance;

		public static DeleteFTPAccountsTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteFTPAccountsTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteFTPAccountsTaskName,
				            		NameForAnalyser = Strings.DeleteFTPAccountsTaskNameForAnalyser,
				            		Description = Strings.DeleteFTPAccountsTaskName,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};
				string path = @"HKEY_CURRENT_USER\Software\Microsoft\FTP\";
				// There is no try block here, so a throw from this constructor leaves _instance
				// set but the task not yet added to AllTasks.
				var xmlFileSystemObject = new XmlFileSystemObject(path, XmlFileSystemObjectType.RegistryKey, true);
				_instance.PredefinedFileSystemObjects.Add(xmlFileSystemObject);
				AllTasks.Add(guid, _instance);

				return _instance;
			}
		}
	}
}
