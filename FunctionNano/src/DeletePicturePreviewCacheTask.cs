/*
 * Builds, on first access, the single task for Explorer's thumbnail and icon cache files.
 * AddPredefinedObject lists matching files in the local application-data Explorer folder and adds
 * each with its length to the instance's predefined entries. The task is parented under
 * DeleteWindowsAndAppFilesTask and registered in AllTasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeletePicturePreviewCacheTask : BaseTask
	{
		public static Guid guid = new Guid("{43CBED62-5958-427e-B0DA-3E731C248238}");
		private static DeletePicturePreviewCacheTask _instance;

		/// <summary>
		/// Writes into _instance, so it must run after Instance has assigned it. A file whose
		/// length can't be read is skipped, while a listing failure stops all further adds.
		/// </summary>
		public static void AddPredefinedObject(string fileFilter)
		{
			try
			{
				string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				const string relative = @"Microsoft\Windows\Explorer";
				string fullPath = Path.Combine(local, relative);
				IEnumerable<string> files = Directory.EnumerateFiles(fullPath, fileFilter);
				foreach (string file in files)
				{
					try
					{
						long size = new FileInfo(file).Length;
						_instance.PredefinedFileSystemObjects.Add(new XmlFileSystemObject(file, XmlFileSystemObjectType.File, size));
					}
					catch
					{
					}
				}
			}
			catch{}
		}

		public static DeletePicturePreviewCacheTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeletePicturePreviewCacheTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeletePicturePreviewCacheTaskName,
				            		NameForAnalyser = Strings.DeletePicturePreviewCacheTaskNameForAnalyser,
				            		Description = Strings.DeletePicturePreviewCacheTaskDescription,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};

				AddPredefinedObject("thumbcache_*.db");
				AddPredefinedObject("iconcache_*.db");
				AllTasks.Add(guid, _instance);
				return _instance;
			}
		}
	}
}
