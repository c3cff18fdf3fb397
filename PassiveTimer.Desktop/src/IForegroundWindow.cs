namespace PassiveTimer.Desktop
{
  public interface IForegroundWindow
  {
    /// <summary>
    /// The window the user works in (title and program); null when there is none.
    /// </summary>
    ActiveWindowInfo GetActiveWindow();
  }
}
