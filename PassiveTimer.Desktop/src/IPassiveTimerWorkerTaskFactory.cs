using System.Threading;

namespace PassiveTimer.Desktop
{
  public interface IPassiveTimerWorkerTaskFactory
  {
    /// <summary>
    /// Starts a worker that runs until the token is cancelled; sleepFrequency is the ms between its
    /// cycles, null for the default.
    /// </summary>
    PassiveTimerWorkerTask CreateWorkerTask(CancellationToken cancellationToken, int? sleepFrequency);
  }
}
