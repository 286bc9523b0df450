/*
 * Builds, on first access, the single task that targets .chk files one folder below the system
 * drive's root, with their total size measured up front, and registers it in AllTasks under
 * DeleteWindowsAndAppFilesTask.
 */
using System;
using System.IO;
using System.Linq;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteCheckDiskFilesTask : BaseTask
	{
		public static Guid Guid = new Guid("{DD7185DC-26A5-49f3-9877-83F552E54B15}");
		private static DeleteCheckDiskFilesTask _instance;

		public static DeleteCheckDiskFilesTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteCheckDiskFilesTask
				            	{
				            		Id = Guid,
				            		Name = Strings.DeleteCheckDiskFilesTaskName,
				            		NameForAnalyser = Strings.DeleteCheckDiskFilesTaskNameForAnalyser,
				            		Description = Strings.DeleteCheckDiskFilesTaskName,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};
				// Stays 0 when the drive can't be listed. Default EnumerationOptions skip
				// inaccessible, hidden and system entries and don't recurse, so only files
				// directly inside each top-level folder count.
				long chkFilesSize = 0;
				try
				{
					// The path holds wildcards, so the fragments are added up folder by folder.
					foreach (string folder in Directory.GetDirectories(Environment.GetEnvironmentVariable("SystemDrive") + "\\"))
						chkFilesSize += new DirectoryInfo(folder).EnumerateFiles("*.chk", new EnumerationOptions()).Sum(chk => chk.Length);
				}
				catch
				{
				}

				try
				{
					string path = Environment.GetEnvironmentVariable("SystemDrive");
					// With SystemDrive "C:" the pattern becomes "C:\*\*.chk".
					var xmlFileSystemObject = new XmlFileSystemObject(path + @"\*\*.chk", XmlFileSystemObjectType.File, true,
					                                                  chkFilesSize);
					_instance.PredefinedFileSystemObjects.Add(xmlFileSystemObject);
				}
				catch
				{
				}
				AllTasks.Add(Guid, _instance);
				return _instance;
			}
		}
	}
}
