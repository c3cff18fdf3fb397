using System;

namespace PassiveTimer.Desktop
{
  public class PassiveTimerIsRecording
  {
    private readonly IDateTimeUtils dateTimeUtils;

    private object lockObject = new object();
    private DateTime? dontRecordUntilUtc;

    public PassiveTimerIsRecording(IDateTimeUtils dateTimeUtils)
    {
      this.dateTimeUtils = dateTimeUtils;
    }

    /// <summary>
    /// Assign null to clear it. A past value no longer pauses, but the tracker still uses it to
    /// clip idle time.
    /// </summary>
    public DateTime? DontRecordUntilUtc
    {
      get
      {
        lock(lockObject)
        {
          return dontRecordUntilUtc;
        }
      }
      set
      {
        lock(lockObject)
        {
          dontRecordUntilUtc = value;
        }
      }
    }

    public bool IsPaused
    {
      get
      {
        lock(lockObject)
        {
          // Paused up to and including DontRecordUntilUtc. With no value set, never paused.
          return dontRecordUntilUtc.HasValue && dontRecordUntilUtc.Value >= dateTimeUtils.UtcNow;
        }
      }
    }

    public bool IsTimeMonitorEnabled { get; set; }

    public bool ShowIdleAlertDialog { get; set; }
  }
}
