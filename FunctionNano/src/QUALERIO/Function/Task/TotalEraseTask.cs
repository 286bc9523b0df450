/*
 * Provides a single shared task registered under a fixed GUID. The Instance getter builds it
 * lazily, sets whether it is enabled and adds it to AllTasks. UpdateEnabledState enables it from
 * admin rights, policy and trial status, or from AmIBlueCon alone.
 */
using System;
using FunctionNano;
using SafeEraseResources;
namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Cleans up all possible kinds of drive spots.
    /// </summary>
    [Serializable]
    public class TotalEraseTask : BaseTask
    {
        public static Guid guid = new Guid("{12BE9B8E-6106-4e83-B173-1565D1F2D457}");

        private static TotalEraseTask _instance;
        /// <summary>
        /// Set while the task is being built, so a nested read of Instance during construction does
        /// not build a second task.
        /// </summary>
        private static bool inProgress;
        public static TotalEraseTask Instance {
            get {
                if (_instance == null && !inProgress) {
                    inProgress = true;
                    _instance = new TotalEraseTask {
                        Id = guid,
                        IsNotAvailibleInTrialPhase = true,
                        Name = Strings.TotalEraseTaskName,
                        NameForAnalyser = string.Empty,
                        Description = Strings.TotalEraseTaskDescription
                    };
                    // _instance is already assigned here, so reading Instance inside
                    // UpdateEnabledState returns this object.
                    _instance.UpdateEnabledState();
                    AllTasks.Add(guid, _instance);
                }
                inProgress = false;
                return _instance;
            }
        }

        /// <summary>
        /// Check if everything is ready for task execution
        /// If false - task will be disabled autmatically
        /// </summary>
        public override void UpdateEnabledState()
        {
            // Sets the shared instance rather than this. AmIBlueCon alone enables the task, even
            // for a trial or non-admin user.
            Instance.Enabled = ((Helper.UserIsAdministrator &&
                                       SettingClass.Policy_Allow_TotalErase &&
                                       !Constants.RegistrationData.pbIsTrial) ||
                                      Helper.AmIBlueCon());
        }
    }
}
