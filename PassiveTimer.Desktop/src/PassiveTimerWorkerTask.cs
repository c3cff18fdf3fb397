using System;
using System.Threading;
using System.Threading.Tasks;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// One run of the activity timer: every sleepFrequency ms until its token is cancelled it reads
  /// the foreground window, runs the idle tracker's cycle and feeds the recorder. It has its own
  /// STA thread, as the idle prompt is a Windows Forms dialog.
  /// </summary>
  public class PassiveTimerWorkerTask
  {
    readonly ILog _log;
    readonly IDateTimeUtils _dateTimeUtils;
    readonly IForegroundWindow _foregroundWindow;
    readonly IIdleTimeAndEventTracker _idleTimeAndEventTracker;
    readonly ITimeRecorder _timeRecorder;
    readonly PassiveTimerIsRecording _passiveTimerIsRecording;
    readonly CancellationToken _cancellationToken;
    readonly int _sleepFrequency;
    readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();

    public PassiveTimerWorkerTask(ILog log, IDateTimeUtils dateTimeUtils, IForegroundWindow foregroundWindow,
      IIdleTimeAndEventTracker idleTimeAndEventTracker, ITimeRecorder timeRecorder, PassiveTimerIsRecording passiveTimerIsRecording,
      CancellationToken cancellationToken, int sleepFrequency)
    {
      _log = log;
      _dateTimeUtils = dateTimeUtils;
      _foregroundWindow = foregroundWindow;
      _idleTimeAndEventTracker = idleTimeAndEventTracker;
      _timeRecorder = timeRecorder;
      _passiveTimerIsRecording = passiveTimerIsRecording;
      _cancellationToken = cancellationToken;
      _sleepFrequency = sleepFrequency;
    }

    /// <summary>
    /// Completes when the worker has ended.
    /// </summary>
    public Task Task => _completion.Task;

    public PassiveTimerWorkerTask Start()
    {
      var thread = new Thread(Run) { IsBackground = true, Name = "Solbenor Passive Timer Worker" };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      return this;
    }

    void Run()
    {
      _passiveTimerIsRecording.IsTimeMonitorEnabled = true;
      _timeRecorder.Start();
      while(!_cancellationToken.IsCancellationRequested)
      {
        try
        {
          RunCycle();
        }
        catch(Exception ex)
        {
          // One failed cycle does not end the worker.
          _log.LogException(ex);
        }
        _cancellationToken.WaitHandle.WaitOne(_sleepFrequency);
      }

      try
      {
        // The open log is closed, so it is kept in the file for the next send.
        _timeRecorder.Record(null, _dateTimeUtils.UtcNow, new IdleTimeAndEventTracker.IdleTimeAndEventTrackerResults());
      }
      catch(Exception ex)
      {
        _log.LogException(ex);
      }
      _passiveTimerIsRecording.IsTimeMonitorEnabled = false;
      _completion.SetResult(true);
    }

    internal void RunCycle()
    {
      var activeWindow = _foregroundWindow.GetActiveWindow();
      var results = _idleTimeAndEventTracker.RunCycle(activeWindow?.ProcessWindowTitle);
      // Taken after the cycle, which may have waited for the user's answer to the idle prompt.
      var utcNow = _dateTimeUtils.UtcNow;

      // While paused nothing is recorded, and the log open when the pause began ends here.
      if(_passiveTimerIsRecording.IsPaused)
        _timeRecorder.Record(null, utcNow, new IdleTimeAndEventTracker.IdleTimeAndEventTrackerResults());
      else
        _timeRecorder.Record(activeWindow, utcNow, results);
    }
  }
}
