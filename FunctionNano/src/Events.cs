/*
 * Declares handler signatures for engine progress and completion events and for analyser progress
 * and completion events.
 */
namespace FunctionNano
{
    public delegate void EngineFinished(object sender, Controller.EngineProgressEventArgs e);
    public delegate void EngineProgressMessage(object sender, Controller.EngineProgressEventArgs e);
    public delegate void AnalyserFinishedWorking(object sender, Analyser.AnalyserFinishedEventArgs e);
    public delegate void AnalyserReportingProgress(object sender, Analyser.AnalyserProgressEventArgs e);
}
