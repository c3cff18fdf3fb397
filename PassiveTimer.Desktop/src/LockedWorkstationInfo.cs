using System;
using System.Diagnostics;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// No stopwatch means no lock has been seen. A running one means the workstation is locked. A
  /// stopped one holds locked time that has not been consumed yet.
  /// </summary>
  public class LockedWorkstationInfo : ILockedWorkstationInfo
  {
    readonly object _lockedWorkstationStopwatchLock = new object();
    Stopwatch _lockedWorkstationStopWatch;

    public void Lock()
    {
      // A new lock replaces any stopwatch and drops locked time that was never read.
      lock(_lockedWorkstationStopwatchLock)
        _lockedWorkstationStopWatch = Stopwatch.StartNew();
    }

    public void Unlock()
    {
      lock(_lockedWorkstationStopwatchLock)
      {
        if(_lockedWorkstationStopWatch != null)
          _lockedWorkstationStopWatch.Stop();
      }
    }

    public bool IsCurrentlyLocked()
    {
      lock(_lockedWorkstationStopwatchLock)
        return _lockedWorkstationStopWatch != null && _lockedWorkstationStopWatch.IsRunning;
    }

    public TimeSpan? GetLockedTime()
    {
      lock(_lockedWorkstationStopwatchLock)
      {
        if(_lockedWorkstationStopWatch == null || _lockedWorkstationStopWatch.IsRunning)
          return null;

        return _lockedWorkstationStopWatch.Elapsed;
      }
    }

    public void ClearLockedTime()
    {
      lock(_lockedWorkstationStopwatchLock)
      {
        // Only a stopped stopwatch is cleared, so a lock that began after the time was read
        // survives.
        if(_lockedWorkstationStopWatch != null && !_lockedWorkstationStopWatch.IsRunning)
          _lockedWorkstationStopWatch = null;
      }
    }
  }
}
