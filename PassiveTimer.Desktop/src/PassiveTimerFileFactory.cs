namespace PassiveTimer.Desktop
{
  public class PassiveTimerFileFactory : IPassiveTimerFileFactory
  {
    /// <summary>
    /// Returns a new instance on every call, and each one opens the data file.
    /// </summary>
    public IPassiveTimerFile GetPassiveTimerFile()
    {
      return new PassiveTimerFile();
    }
  }
}
