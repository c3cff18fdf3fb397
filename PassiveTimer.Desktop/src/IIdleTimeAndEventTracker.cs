namespace PassiveTimer.Desktop
{
  public interface IIdleTimeAndEventTracker
  {
    /// <summary>
    /// One sample of idle time and session events; asks the user about an idle spell or a lock
    /// that has just ended.
    /// </summary>
    IdleTimeAndEventTracker.IdleTimeAndEventTrackerResults RunCycle(string windowTitle);
  }
}
