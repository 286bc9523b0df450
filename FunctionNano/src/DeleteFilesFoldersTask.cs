/*
 * Holds the single task for files and folders the user picks, with no predefined entries. Instance
 * and Create both build it once, guarded by inProgress against re-entry, and register it in
 * AllTasks. Picked paths go through AddObjectNamesToSelectedObjects, which can first expand
 * folders via DirectoryHelper. Each path is then recorded with its measured size in the shared
 * instance's UserSelectedFileSystemObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteFilesFoldersTask : BaseTask
	{
		public static Guid guid = new Guid("{690F2915-263C-4f05-8C1A-9BA28C1B29C8}");

		private static DeleteFilesFoldersTask _instance;
		private static bool inProgress;

		public static DeleteFilesFoldersTask Instance
		{
			get
			{
				// A re-entrant read while inProgress is set skips construction and returns
				// whatever _instance holds, which is null until the initializer completes.
				if (_instance == null && !inProgress)
				{
					inProgress = true;
					_instance = new DeleteFilesFoldersTask
					            	{
					            		Id = guid,
					            		Name = Strings.DeleteFilesFoldersTaskName,
					            		NameForAnalyser = string.Empty,
					            		Description =
					            			Strings.DeleteFilesFoldersTaskDescription,
					            		ShowWhatToDelete = true
					            	};
					AllTasks.Add(guid, _instance);
				}
				inProgress = false;
				return _instance;
			}
		}

		public static void Create()
		{
			if (_instance != null || inProgress) return;
			inProgress = true;
			_instance = new DeleteFilesFoldersTask
			            	{
			            		Id = guid,
			            		Name = Strings.DeleteFilesFoldersTaskName,
			            		NameForAnalyser = string.Empty,
			            		Description =
			            			Strings.DeleteFilesFoldersTaskDescription,
			            		ShowWhatToDelete = true
			            	};
			AllTasks.Add(guid, _instance);
			inProgress = false;
		}

		public void AddObjectNamesToSelectedObjects(string[] objectsToAdd, bool checkReparsePoints)
		{
			// Files pass through unchanged. Existing folders are replaced by the paths
			// DirectoryHelper resolves, or kept whole if resolving throws. Paths that are neither
			// are dropped.
			if (checkReparsePoints)
			{
				var newList = new List<string>();
				foreach (string s in objectsToAdd)
				{
					if (File.Exists(s))
						newList.Add(s);
					else if (Directory.Exists(s))
					{
						try
						{
							XmlFileSystemObject[] resolvedObjects = DirectoryHelper.ResolveDirectoryToXmlFileSystemObjects(new DirectoryInfo(s));
							foreach (XmlFileSystemObject fileSystemObject in resolvedObjects) newList.Add(fileSystemObject.ObjectPath);

						}
						catch (Exception)
						{
							newList.Add(s);
						}
					}
				}
				objectsToAdd = newList.ToArray();
			}
			AddObjectNamesToSelectedObjects(objectsToAdd);
		}

		/// <summary>
		/// Any path that is not an existing file is recorded as a folder, even one that doesn't
		/// exist. Entries go to _instance, not this, so calls on another object still fill the
		/// singleton.
		/// </summary>
		public override void AddObjectNamesToSelectedObjects(string[] objectsToAdd)
		{

			foreach (string s in objectsToAdd)
			{
				if (File.Exists(s))
				{
					var fileToAdd = new XmlFileSystemObject
					                	{
					                		ObjectType = XmlFileSystemObjectType.File,
					                		ObjectPath = s,
					                		Size = new FileInfo(s).Length
					                	};
					_instance.UserSelectedFileSystemObjects.Add(fileToAdd);
				}
				else
				{
					var directoryToAdd = new XmlFileSystemObject
					                     	{
					                     		ObjectType = XmlFileSystemObjectType.Folder,
					                     		ObjectPath = s,
					                     		Size = Helper.GetDirectorySize(s)
					                     	};
					_instance.UserSelectedFileSystemObjects.Add(directoryToAdd);
				}
			}
		}
	}
}
