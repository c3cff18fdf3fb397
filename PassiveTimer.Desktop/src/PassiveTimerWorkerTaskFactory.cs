using System.Threading;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  public class PassiveTimerWorkerTaskFactory : IPassiveTimerWorkerTaskFactory
  {
    const int DefaultSleepFrequency = 1000;
    const int SendFrequency = 60000;

    readonly ILog _log;
    readonly IDateTimeUtils _dateTimeUtils;
    readonly IForegroundWindow _foregroundWindow;
    readonly IIdleTimeAndEventTracker _idleTimeAndEventTracker;
    readonly ITimeRecorderFactory _timeRecorderFactory;
    readonly PassiveTimerIsRecording _passiveTimerIsRecording;

    public PassiveTimerWorkerTaskFactory(ILog log, IDateTimeUtils dateTimeUtils, IForegroundWindow foregroundWindow,
      IIdleTimeAndEventTracker idleTimeAndEventTracker, ITimeRecorderFactory timeRecorderFactory, PassiveTimerIsRecording passiveTimerIsRecording)
    {
      _log = log;
      _dateTimeUtils = dateTimeUtils;
      _foregroundWindow = foregroundWindow;
      _idleTimeAndEventTracker = idleTimeAndEventTracker;
      _timeRecorderFactory = timeRecorderFactory;
      _passiveTimerIsRecording = passiveTimerIsRecording;
    }

    /// <summary>
    /// Each worker gets its own recorder, which sends once a minute until the same token ends it.
    /// </summary>
    public PassiveTimerWorkerTask CreateWorkerTask(CancellationToken cancellationToken, int? sleepFrequency)
    {
      var timeRecorder = _timeRecorderFactory.CreateTimeRecorder(cancellationToken, SendFrequency);
      return new PassiveTimerWorkerTask(_log, _dateTimeUtils, _foregroundWindow, _idleTimeAndEventTracker, timeRecorder,
        _passiveTimerIsRecording, cancellationToken, sleepFrequency ?? DefaultSleepFrequency).Start();
    }
  }
}
