/*
 * Builds, on first access, the single task for crash dumps. It reads the dump file and minidump
 * folder from the CrashControl registry key, adds the folder with its size and the dump file with
 * its length, and registers the task under DeleteWindowsAndAppFilesTask. Each step has its own try
 * block, so one failing entry doesn't stop the next.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteDumpsTask : BaseTask
	{
		public static Guid guid = new Guid("{A6494044-D4CB-4214-8DAE-7862C230143B}");
		private static DeleteDumpsTask _instance;

		public static DeleteDumpsTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteDumpsTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteDumpsTaskName,
				            		NameForAnalyser = Strings.DeleteDumpsTaskNameForAnalyser,
				            		Description = Strings.DeleteDumpsTaskName,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};
				// RegistryKey.ToString gives the key's name, so path reads
				// "HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\CrashControl".
				string path = string.Format("{0}\\{1}", Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\CrashControl");
				string minidumpFile = SettingClass.ReadFromRegistry(path, "DumpFile", false);
				string minidumpPath = SettingClass.ReadFromRegistry(path, "MinidumpDir", false);
				long fileSize = 0;
				try
				{
					fileSize = Helper.GetDirectorySize(minidumpPath);
					var xmlFileSystemObject = new XmlFileSystemObject(minidumpPath, XmlFileSystemObjectType.Folder, true, fileSize);
					_instance.PredefinedFileSystemObjects.Add(xmlFileSystemObject);
				}
				catch
				{
				}
				// Without a dump file its entry carries no size.
				fileSize = 0;
				try
				{
					if (File.Exists(minidumpFile))
						fileSize = new FileInfo(minidumpFile).Length;
				}
				catch
				{
				}
				try
				{
					// The dump file entry is added even when File.Exists was false, in which case
					// its size is 0.
					var xmlFileSystemObject = new XmlFileSystemObject(minidumpFile, XmlFileSystemObjectType.File, true, fileSize);
					_instance.PredefinedFileSystemObjects.Add(xmlFileSystemObject);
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
