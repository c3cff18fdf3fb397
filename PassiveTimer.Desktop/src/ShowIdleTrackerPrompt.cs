using System;
using System.Threading;
using System.Windows.Forms;
using SOLRIFENEndpoints;

namespace PassiveTimerUI
{
  /// <summary>
  /// Shows IdleTrackerPromptDialog; call it on an STA thread.
  /// </summary>
  public class ShowIdleTrackerPrompt : IShowIdleTrackerPrompt
  {
    public IdleTrackerPromptResult Show(string windowTitle, TimeSpan idleTime, IStopwatch stopwatch, int pauseBeforeShow)
    {
      Thread.Sleep(pauseBeforeShow);
      using(var dialog = new IdleTrackerPromptDialog(windowTitle, idleTime, stopwatch))
      {
        return new IdleTrackerPromptResult
               {
                 KeepLog = dialog.ShowDialog() == DialogResult.Yes,
                 LogDescription = dialog.LogDescription,
                 UseUntilUtc = dialog.UseUntilUtc
               };
      }
    }
  }
}
