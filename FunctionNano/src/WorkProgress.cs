namespace FunctionNano
{
    /// <summary>
    /// WorkProgress ... Arbeitsergebnis eines WipeMasters
    /// </summary>
    internal class WorkProgress
    {
        /// <summary>
        /// WorkProgress ... Arbeitsergebnis eines WipeMasters
        /// </summary>
        internal WorkProgress(WorkState progressState)
        {
            ProgressState = progressState;
        }

        internal WorkProgress()
        {
            ProgressState = WorkState.None;
        }

        /// <summary>
        /// WorkProgress ... Arbeitsergebnis eines WipeMasters
        /// </summary>
        internal WorkProgress(BaseTask progressTask, WorkState progressState)
        {
            Task = progressTask;
            ProgressState = progressState;
        }


        /// <summary>
        /// The error count is set only by this constructor; the others leave it at zero.
        /// </summary>
        internal WorkProgress(BaseTask progressTask, WorkState progressState, int errorCountWhenFinished)
        {
            Task = progressTask;
            ProgressState = progressState;
            ErrorCountWhenFinished = errorCountWhenFinished;
        }

        /// <summary>
        /// Welcher Task wird anklickt
        /// </summary>
        internal BaseTask Task { get; set; }

        /// <summary>
        /// ErrorCountWhenFinished ... Wieviele Ordner/Dateien konnten nicht gelöscht werden 
        /// </summary>
        internal int ErrorCountWhenFinished { get; set; }

        /// <summary>
        /// Progress Status ... WorkState.Done or WorkState.Canceled
        /// </summary>
        internal WorkState ProgressState { get; set; }
    }
}
