using Microsoft.Win32;

namespace PassiveTimer.Desktop
{
  public interface ISystemEvents
  {
    /// <summary>
    /// Raised when the workstation is locked or unlocked, among other session changes.
    /// </summary>
    event SessionSwitchEventHandler SessionSwitch;
  }
}
