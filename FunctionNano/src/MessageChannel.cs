using System;
using System.ServiceModel;
using System.Threading;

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

  /// <summary>
  /// Carries questions from the engine threads to the GUI and the answers and stop or pause
  /// requests back. A question sent with wait blocks its thread until SendAnswer is called.
  /// </summary>
  public static class MessageChannel
  {
    public enum EIcon
    {
      Info,
      Question,
      Error,
      Warning
    }

    /// <summary>
    /// The texts, results and shortcut keys of up to three buttons; an empty text hides a
    /// button.
    /// </summary>
    public class QuestionParameter
    {
      public string Caption { get; set; }
      public string MessageText { get; set; }
      public string SecondMessageText { get; set; }
      public string ButtonLeftText { get; set; } = string.Empty;
      public string ButtonLeftResult { get; set; } = string.Empty;
      public char ButtonLeftResultChar { get; set; }
      public string ButtonMiddleText { get; set; } = string.Empty;
      public string ButtonMiddleResult { get; set; } = string.Empty;
      public char ButtonMiddleResultChar { get; set; }
      public string ButtonRightText { get; set; } = string.Empty;
      public string ButtonRightResult { get; set; } = string.Empty;
      public char ButtonRightResultChar { get; set; }
      public EIcon MessageIcon { get; set; }
      public string DefaultDialogResult { get; set; }
      public bool ShowRememberchk { get; set; }
    }

    public class QuestionEventArgs : EventArgs
    {
      public QuestionEventArgs()
      {
        QuestionParameters = new QuestionParameter();
      }

      public QuestionEventArgs(QuestionParameter parameter)
      {
        QuestionParameters = parameter;
      }

      public QuestionParameter QuestionParameters { get; set; }
    }

    public class PathNessaryEventArgs : EventArgs
    {
    }

    public static event QuestionEvent QuestionEvent;

    public static bool QuestionEventListenersExist => QuestionEvent != null;

    /// <summary>
    /// The result of the button pressed on the last question.
    /// </summary>
    public static string PressedButtonResult { get; set; }

    /// <summary>
    /// Raised when a new path is needed; the handler sets PathResult and then WaitHandle.
    /// </summary>
    public static EventHandler<PathNessaryEventArgs> PathNessaryEvent;

    public static string PathResult { get; set; }

    public static EventWaitHandle WaitHandle = new ManualResetEvent(false);

    public static bool StopProcessingRequested { get; set; }

    public static bool ImmediateStopRequested { get; set; }

    /// <summary>
    /// Asks the listeners; with wait the calling thread blocks until SendAnswer is called.
    /// Without listeners the question's default result stands.
    /// </summary>
    public static void SendQuestionEvent(QuestionEventArgs args, bool wait)
    {
      PressedButtonResult = args.QuestionParameters.DefaultDialogResult;
      QuestionEvent handler = QuestionEvent;
      if (handler == null) return;
      WaitHandle.Reset();
      handler(null, args);
      if (wait) WaitHandle.WaitOne();
    }

    public static void SendAnswer(string result)
    {
      PressedButtonResult = result;
      WaitHandle.Set();
    }

    /// <summary>
    /// Holds the engine at its next callback until SendContinueEngine.
    /// </summary>
    public static void SendPauseEngine()
    {
      AgentFunctions.PauseEngine();
    }

    public static void SendContinueEngine()
    {
      AgentFunctions.ContinueEngine();
    }

    /// <summary>
    /// True while the engine is paused.
    /// </summary>
    public static bool CheckIfWaitForContinue()
    {
      return AgentFunctions._pauseEngine;
    }
  }
}
