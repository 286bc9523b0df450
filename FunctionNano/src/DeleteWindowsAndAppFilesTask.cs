/*
 * Builds the single top-level task that groups the Windows and application cleanup tasks as
 * children, sets its Enabled from Helper.AmIBlueCon() and registers it in AllTasks. Instance and
 * Create share the same construction, guarded by inProgress. Each child's own Instance getter sets
 * Parent to this task, which works only because _instance is assigned before the children are
 * created.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteWindowsAndAppFilesTask : BaseTask
	{
		public static Guid guid = new Guid("{874DE696-A5EE-45bd-8538-70C9D2DA3520}");
		private static DeleteWindowsAndAppFilesTask _instance;
		private static bool inProgress;

		public static DeleteWindowsAndAppFilesTask Instance
		{
			get
			{
				if (_instance == null && !inProgress)
				{
					inProgress = true;
					_instance = new DeleteWindowsAndAppFilesTask
					{
						Name = Strings.DeleteWindowsAndAppFilesTaskName,
						NameForAnalyser = string.Empty,
						Description = Strings.DeleteWindowsAndAppFilesTaskDescription,
						Id = guid,
						IsNotAvailibleInBlueCon = true,
					};
					// Instance is already non-null here, so UpdateEnabledState's call to Instance
					// returns this object instead of building another.
					_instance.UpdateEnabledState();

					// Children are listed in the order added. Each child's getter reads
					// DeleteWindowsAndAppFilesTask.Instance, gets this object, and registers
					// itself in AllTasks before the parent does.
					_instance.ChildTasks.Add(DeleteTempWindowsFilesTask.Instance);
					_instance.ChildTasks.Add(DeleteLastOpenedFilesTask.Instance);

					_instance.ChildTasks.Add(DeletePicturePreviewCacheTask.Instance);
					_instance.ChildTasks.Add(DeleteRecyclerTask.Instance);
					_instance.ChildTasks.Add(DeleteAdobeFlashTask.Instance);
					_instance.ChildTasks.Add(DeleteDumpsTask.Instance);
					_instance.ChildTasks.Add(DeleteCheckDiskFilesTask.Instance);
					_instance.ChildTasks.Add(DeleteFTPAccountsTask.Instance);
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
			_instance = new DeleteWindowsAndAppFilesTask
				            	{
									Name = Strings.DeleteWindowsAndAppFilesTaskName,
									NameForAnalyser = string.Empty,
									Description = Strings.DeleteWindowsAndAppFilesTaskDescription,
									Id = guid,
									IsNotAvailibleInBlueCon = true
								};
			_instance.UpdateEnabledState();

			// Uses the same order and registration as the Instance getter.
			_instance.ChildTasks.Add(DeleteTempWindowsFilesTask.Instance);
			_instance.ChildTasks.Add(DeleteLastOpenedFilesTask.Instance);

			_instance.ChildTasks.Add(DeletePicturePreviewCacheTask.Instance);
			_instance.ChildTasks.Add(DeleteRecyclerTask.Instance);
			_instance.ChildTasks.Add(DeleteAdobeFlashTask.Instance);
			_instance.ChildTasks.Add(DeleteDumpsTask.Instance);
			_instance.ChildTasks.Add(DeleteCheckDiskFilesTask.Instance);
			_instance.ChildTasks.Add(DeleteFTPAccountsTask.Instance);
			AllTasks.Add(guid, _instance);
			inProgress = false;
		}

		public override void UpdateEnabledState()
		{
			Instance.Enabled = !Helper.AmIBlueCon();
		}
	}
}
