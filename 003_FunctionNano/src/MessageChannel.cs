using System.ServiceModel;

namespace FunctionNano
{
  public delegate void QuestionEvent(object sender, MessageChannel.QuestionEventArgs e);

  /// <summary>
  /// Progress phases of a work run; None is the default value.
  /// </summary>
  internal enum WorkState
  {
    None,
    WorkStarted,
    WorkFinished,
    CalculatingObjects,
    CalculatingTimeStarted,
    CalculatingTime,
    CalculatingTimeFinished,
    NewTask,
    TaskFinished,
    CancellationPending,
    ObjectsAreMissing
  };
}
