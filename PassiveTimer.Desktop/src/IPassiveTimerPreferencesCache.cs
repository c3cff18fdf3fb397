namespace PassiveTimer.Desktop
{
  public interface IPassiveTimerPreferencesCache
  {
    /// <summary>
    /// Whether the activity timer should run for the signed-in user on this machine.
    /// </summary>
    bool IsActivityLogEnabled { get; }
  }
}
