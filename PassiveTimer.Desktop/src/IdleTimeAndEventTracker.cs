using System;
using System.Configuration;
using System.Threading;
using SOLRIFENEndpoints;
using Microsoft.Win32;
using PassiveTimerUI;


namespace PassiveTimer.Desktop
{
  public class IdleTimeAndEventTracker : IIdleTimeAndEventTracker, IDisposable
  {
    readonly ILog _log;
    readonly IDateTimeUtils _dateTimeUtils;
    readonly IIdleTime _idleTime;
    readonly ISystemEvents _systemEvents;
    readonly IShowIdleTrackerPrompt _showIdleTrackerPrompt;
    readonly ILockedWorkstationInfo _lockedWorkstationInfo;
    readonly PassiveTimerIsRecording _passiveTimerIsRecording;

    /// <summary>
    /// Amount of time that the user has to be idle before we prompt
    /// </summary>
    public uint? IdleTimeThreshold { get; set; }
    public uint PreviousIdleTime { get; set; }

    public IdleTimeAndEventTracker(ILog log, IDateTimeUtils dateTimeUtils, IIdleTime idleTime, ISystemEvents systemEvents, IShowIdleTrackerPrompt showIdleTrackerPrompt, ILockedWorkstationInfo lockedWorkstationInfo, PassiveTimerIsRecording passiveTimerIsRecording)
    {
      _log = log;
      _dateTimeUtils = dateTimeUtils;
      _idleTime = idleTime;
      _systemEvents = systemEvents;
      _showIdleTrackerPrompt = showIdleTrackerPrompt;
      _lockedWorkstationInfo = lockedWorkstationInfo;
      _passiveTimerIsRecording = passiveTimerIsRecording;

      // This subscribes to a static event, so Dispose must run to unsubscribe.
      _systemEvents.SessionSwitch += SystemEvents_SessionSwitch;

      uint idleTimeThreshold;
      // A missing or invalid setting falls back to 600000 ms, which is 10 minutes.
      if(!uint.TryParse(ConfigurationManager.AppSettings["PassiveTimer.IdleTime"], out idleTimeThreshold))
        idleTimeThreshold = 600000;

      IdleTimeThreshold = idleTimeThreshold;
    }

    ~IdleTimeAndEventTracker()
    {
      Dispose(false);
    }

    private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      _log.WriteWithMethodName($"Event received: {e.Reason}");
      if(e.Reason == SessionSwitchReason.SessionLock)
        _lockedWorkstationInfo.Lock();
      else if(e.Reason == SessionSwitchReason.SessionUnlock)
        _lockedWorkstationInfo.Unlock();
    }

    public IdleTimeAndEventTrackerResults RunCycle(string windowTitle)
    {
      // Nothing is prompted while locked. The lock time is handled on the first cycle after
      // unlock.
      if(_lockedWorkstationInfo.IsCurrentlyLocked())
      { 
        return new IdleTimeAndEventTrackerResults
               {
                 IsWorkstationLocked = true
               };
      }

      var lockedTime = _lockedWorkstationInfo.GetLockedTime();
      if(lockedTime.HasValue)
      {
        _log.WriteWithMethodName("Adding Idle Time to Lock event time: " + PreviousIdleTime + "ms");
        // Idle time before the lock counts too: 120000 ms idle followed by 30 minutes locked gives
        // 32 minutes.
        lockedTime += TimeSpan.FromMilliseconds(PreviousIdleTime);
        PreviousIdleTime = 0; //Reset PreviousIdleTime so the back in 5 minutes path does not also execute.
        return ProcessIdleTime(null, lockedTime.Value, 250, true);  //Use 250 ms pause since we are not as concerned with double clicking the button
      }

      var idleTime = _idleTime.GetIdleTime();

      try
      {
        if(_passiveTimerIsRecording.ShowIdleAlertDialog)
        {
          _passiveTimerIsRecording.ShowIdleAlertDialog = false;
          return ProcessIdleTime(windowTitle, TimeSpan.FromMilliseconds(PreviousIdleTime));
        }

        //Check to see if activity started again after being idle longer than the threshold
        if(idleTime < PreviousIdleTime && PreviousIdleTime > IdleTimeThreshold)
        {
          _log.WriteWithMethodName("Idle Time reset after " + idleTime + "ms");
          return ProcessIdleTime(windowTitle, TimeSpan.FromMilliseconds(PreviousIdleTime));
        }
      }
      finally
      {
        // This runs on every path, so the next cycle compares against this sample.
        PreviousIdleTime = idleTime;
      }
      return new IdleTimeAndEventTrackerResults();
    }

    IdleTimeAndEventTrackerResults ProcessIdleTime(string windowTitle, TimeSpan idleTime, int pauseBeforeShow = 0, bool forceNewLog = false)
    {
      try
      {
        // When paused or with no threshold, nothing is prompted, but the finally block still
        // clears locked time.
        if(!_passiveTimerIsRecording.IsPaused && IdleTimeThreshold != null)
        {
          //If there is a time when we should not start recording until, adjust the idle time to only go back to that time.
          if (_passiveTimerIsRecording.DontRecordUntilUtc != null)
          {
            // Clip example: recording is allowed again from 10:00 and it is now 10:05, so 30
            // minutes of idle time becomes 5 minutes.
            var timeSpan = DateTime.UtcNow.Subtract(_passiveTimerIsRecording.DontRecordUntilUtc.Value);
            if(timeSpan < idleTime)
              idleTime = timeSpan;
          }

          var idleTimeStopwatch = _dateTimeUtils.StartNewStopwatch();
          var idleTrackerPromptResult = _showIdleTrackerPrompt.Show(windowTitle, idleTime, idleTimeStopwatch, pauseBeforeShow);

          idleTimeStopwatch.Stop();

          // The stopwatch runs while the prompt is open, so time spent answering also counts as
          // idle.
          idleTime = idleTime.Add(idleTimeStopwatch.Elapsed);
          // A prompt with no result or a declined log removes the idle time from the current log.
          if(idleTrackerPromptResult == null || !idleTrackerPromptResult.KeepLog)
          {
            return new IdleTimeAndEventTrackerResults
            {
              TimeToSubtractFromCurrentLog = idleTime
            };
          }

          // A description matching the current window keeps the current log instead of creating an
          // entry. The lock path always creates one.
          if(!forceNewLog && idleTrackerPromptResult.LogDescription == windowTitle)
          {
            Thread.Sleep(500);
            return new IdleTimeAndEventTrackerResults
            {
              UseLogUntilUtc = idleTrackerPromptResult.UseUntilUtc
            };
          }
          else
          {
            // The new entry reaches back from now by the full idle time, including the time spent
            // answering.
            var activeWindowInfo = new ActiveWindowInfo
            {
              StartTime = _dateTimeUtils.UtcNow.Subtract(idleTime),
              EndTime = idleTrackerPromptResult.UseUntilUtc ?? _dateTimeUtils.UtcNow,
              ProcessWindowTitle = idleTrackerPromptResult.LogDescription,
              OperatingSystem = Environment.OSVersion.VersionString
            };

            return new IdleTimeAndEventTrackerResults
            {
              TimeToSubtractFromCurrentLog = idleTime,
              LogToSave = activeWindowInfo,
              UseLogUntilUtc = idleTrackerPromptResult.UseUntilUtc
            };
          }
        }
        else
          return new IdleTimeAndEventTrackerResults();
      }
      finally
      {
        // Lock time is consumed on every path so it is not prompted for again.
        _lockedWorkstationInfo.ClearLockedTime();
      }
    }

    public struct IdleTimeAndEventTrackerResults
    {
      public TimeSpan? TimeToSubtractFromCurrentLog { get; set; }
      public ActiveWindowInfo LogToSave { get; set; }
      public DateTime? UseLogUntilUtc { get; set; }
      public bool IsWorkstationLocked { get; set; }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path unsubscribes from the event.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        _systemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
      }
    }
  }
}
