/*
 * Builds, on first access, the single task for the recycle bin, with no predefined entries,
 * parents it under DeleteWindowsAndAppFilesTask and registers it in AllTasks.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteRecyclerTask : BaseTask
	{
		public static Guid guid = new Guid("{6722EFC0-C4E8-431d-849C-B129B3C96DBC}");
		private static DeleteRecyclerTask _instance;

		public static DeleteRecyclerTask Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_instance = new DeleteRecyclerTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteRecyclerTaskName,
				            		NameForAnalyser = Strings.DeleteRecyclerTaskNameForAnalyser,
				            		Description = Strings.DeleteRecyclerTaskDescription,
				            		IsNotAvailibleInBlueCon = true,
				            		Parent = DeleteWindowsAndAppFilesTask.Instance
				            	};
				AllTasks.Add(guid, _instance);
				return _instance;
			}
		}

		/// <summary>
		/// Enabled is false exactly when Helper.AmIBlueCon() returns true. It is set on the shared
		/// Instance, not on this.
		/// </summary>
		public override void UpdateEnabledState()
		{
			Instance.Enabled = !Helper.AmIBlueCon();
		}
	}
}
