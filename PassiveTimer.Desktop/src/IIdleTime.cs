namespace PassiveTimer.Desktop
{
  public interface IIdleTime
  {
    /// <summary>
    /// Milliseconds since the last keyboard or mouse input.
    /// </summary>
    uint GetIdleTime();
  }
}
