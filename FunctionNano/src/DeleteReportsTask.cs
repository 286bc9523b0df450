/*
 * Holds the single task that deletes reports, built once by either Instance or Create with an
 * inProgress guard against re-entry and registered in AllTasks. It uses the files-and-folders name
 * and description strings and has no predefined entries. DeleteReportList hands the actual
 * deletion to the report object.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteReportsTask : BaseTask
	{
		public static Guid guid = new Guid("{A4E6E53B-563C-407a-B9F6-19077BA6F28A}");

		private static DeleteReportsTask _instance;
		private static bool inProgress;

		public static DeleteReportsTask Instance
		{
			get
			{
				// During construction inProgress is set and _instance is still null, so a
				// re-entrant read returns null.
				if (_instance != null || inProgress) return _instance;
				inProgress = true;
				_instance = new DeleteReportsTask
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
				return _instance;
			}
		}

		public static void Create()
		{
			if (_instance != null || inProgress) return;
			inProgress = true;
			_instance = new DeleteReportsTask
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

		public bool DeleteReportList(XmlReportLite fileNamesOfReportsToDelete)
		{
			// Returns SecureDeleteReport's result; a null argument throws.
			if (!fileNamesOfReportsToDelete.SecureDeleteReport()) return false;
			return true;
		}
	}
}
