using System;
using SafeEraseResources;

namespace FunctionNano
{
	/// <summary>
	/// Singleton task that wipes the free space of the selected regions; what is wiped there is
	/// chosen by Parameter.
	/// </summary>
	[Serializable]
	public class FreeSpaceWipingTask : BaseTask
	{
		public static Guid guid = new Guid("{5F0C3E2A-8D41-4B7E-9C36-2A1D7E4B9F10}");
		private static FreeSpaceWipingTask _instance;

		/// <summary>
		/// The three parts of a free space wipe; they start as the settings say.
		/// </summary>
		public class FreeSpaceWipingParameter
		{
			public bool EraseFreeSpace { get; set; } = SettingClass.EraseFreeSpace;
			public bool EraseClusterTips { get; set; } = SettingClass.EraseClusterTips;
			public bool EraseMFTRecords { get; set; } = SettingClass.EraseMFT;
		}

		public static FreeSpaceWipingParameter Parameter { get; set; } = new FreeSpaceWipingParameter();

		public static FreeSpaceWipingTask Instance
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
			_instance = new FreeSpaceWipingTask
			            	{
			            		Id = guid,
			            		Name = Strings.Del_free_space,
			            		NameForAnalyser = string.Empty,
			            		Description = Strings.DescFreeSpace,
			            		ShowWhatToDelete = true
			            	};
			_instance.UpdateEnabledState();
			AllTasks.Add(guid, _instance);
		}

		public override void UpdateEnabledState()
		{
			// Wiping free space needs raw access to the volume.
			Instance.Enabled = Helper.UserIsAdministrator;
		}
	}
}
