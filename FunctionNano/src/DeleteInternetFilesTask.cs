/*
 * Builds the single parent task whose children come from XmlPrograms.ToTaskList(), sets its
 * Enabled from Helper.AmIBlueCon() and registers it in AllTasks. Create also points every child's
 * Parent back at the instance, which the Instance getter alone does not do.
 */
using System;
using SafeEraseResources;

namespace FunctionNano
{
	[Serializable]
	public class DeleteInternetFilesTask : BaseTask
	{
		public static Guid guid = new Guid("{FF2DC595-D931-4ed0-B2D7-EDC736584816}");
		private static DeleteInternetFilesTask _instance;
		private static bool inProgress;

		public static DeleteInternetFilesTask Instance
		{
			get
			{
				if (_instance == null && !inProgress)
				{
					inProgress = true;
					_instance = new DeleteInternetFilesTask
					            	{
					            		Id = guid,
					            		Name = Strings.DeleteTempInternetFilesTaskName,
					            		NameForAnalyser = string.Empty,
					            		Description = Strings.DeleteTempInternetFilesTaskDescription,
					            		ChildTasks = XmlPrograms.ToTaskList(),
					            		IsNotAvailibleInBlueCon = true
					            	};
					// Runs after _instance is assigned, because UpdateEnabledState writes through
					// the static Instance rather than this.
					_instance.UpdateEnabledState();
					AllTasks.Add(guid, _instance);
				}

				inProgress = false;
				return _instance;
			}
		}

		public static void Create()
		{
			if (_instance == null && !inProgress)
			{
				inProgress = true;
				_instance = new DeleteInternetFilesTask
				            	{
				            		Id = guid,
				            		Name = Strings.DeleteTempInternetFilesTaskName,
				            		NameForAnalyser = string.Empty,
				            		Description = Strings.DeleteTempInternetFilesTaskDescription,
				            		ChildTasks = XmlPrograms.ToTaskList(),
				            		IsNotAvailibleInBlueCon = true
				            	};
				_instance.UpdateEnabledState();
				AllTasks.Add(guid, _instance);
				inProgress = false;
			}
			// Runs on every Create call, even when the instance already existed, so children are
			// re-parented each time.
			foreach (BaseTask baseTask in Instance.ChildTasks)
					baseTask.Parent = Instance;
		}

		/// <summary>
		/// Enabled is false exactly when Helper.AmIBlueCon() returns true.
		/// </summary>
		public override void UpdateEnabledState()
		{
			Instance.Enabled = !Helper.AmIBlueCon();
		}
	}
}
