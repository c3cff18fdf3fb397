namespace PassiveTimer.Desktop
{
  public interface ICoreServicesApi
  {
    /// <summary>
    /// Sends one closed log; throws when it was not accepted.
    /// </summary>
    void SaveActivity(ActiveWindowInfo activeWindowInfo);
  }
}
