using System;
using SafeEraseResources;

namespace FunctionNano
{
	/// <summary>
	/// Singleton task that moves the selected files and folders to TargetForFileMove and wipes the
	/// sources.
	/// </summary>
	[Serializable]
	public class SecureMoveTask : BaseTask
	{
		public static Guid guid = new Guid("{C8B5D6E1-3F27-4A90-B14E-6D2F8A0C7E53}");
		private static SecureMoveTask _instance;

		public static SecureMoveTask Instance
		{
			get
			{
				Create();
				return _instance;
			}
		}

		public static void Create()
		{
			if (_instance != null) return;
			_instance = new SecureMoveTask
			            	{
			            		Id = guid,
			            		Name = Strings.SecureMoveFiles,
			            		NameForAnalyser = string.Empty,
			            		Description = Strings.SecureMoveFiles,
			            		ShowWhatToDelete = true
			            	};
			AllTasks.Add(guid, _instance);
		}
	}
}
