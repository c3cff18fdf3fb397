using System;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  public interface IDateTimeUtils
  {
    DateTime UtcNow { get; }

    /// <summary>
    /// A stopwatch that is already running.
    /// </summary>
    IStopwatch StartNewStopwatch();
  }
}
