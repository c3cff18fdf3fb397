using System;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// The real clock and stopwatch.
  /// </summary>
  public class DateTimeUtils : IDateTimeUtils
  {
    public DateTime UtcNow => DateTime.UtcNow;

    public IStopwatch StartNewStopwatch()
    {
      return new StopWatchWrapper();
    }
  }
}
