using System;
using System.Threading;
using System.Threading.Tasks;

namespace PassiveTimer.Desktop
{
  public interface ITimeRecorder
  {
    /// <summary>
    /// Starts the send rounds; the task ends when the recorder's token is cancelled, after the round
    /// in progress.
    /// </summary>
    Task Start();

    /// <summary>
    /// Feeds one cycle: the foreground window (null when nothing is to be recorded) at utcNow and
    /// what the tracker returned for that cycle.
    /// </summary>
    void Record(ActiveWindowInfo activeWindow, DateTime utcNow, IdleTimeAndEventTracker.IdleTimeAndEventTrackerResults results);
  }

  public interface ITimeRecorderFactory
  {
    ITimeRecorder CreateTimeRecorder(CancellationToken cancellationToken, int sleepFrequency);
  }
}
