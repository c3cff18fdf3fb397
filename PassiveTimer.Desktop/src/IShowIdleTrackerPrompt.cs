using System;
using SOLRIFENEndpoints;

namespace PassiveTimerUI
{
  public interface IShowIdleTrackerPrompt
  {
    /// <summary>
    /// Asks the user what the idle time was, after waiting pauseBeforeShow ms. The stopwatch runs
    /// while the prompt is open; windowTitle is offered as the description.
    /// </summary>
    IdleTrackerPromptResult Show(string windowTitle, TimeSpan idleTime, IStopwatch stopwatch, int pauseBeforeShow);
  }

  public class IdleTrackerPromptResult
  {
    /// <summary>
    /// False when the idle time is to be discarded.
    /// </summary>
    public bool KeepLog { get; set; }
    public string LogDescription { get; set; }

    /// <summary>
    /// The time the kept log runs until, when the user picked one.
    /// </summary>
    public DateTime? UseUntilUtc { get; set; }
  }
}
