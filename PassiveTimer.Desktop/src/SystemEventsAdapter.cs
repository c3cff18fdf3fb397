using Microsoft.Win32;

namespace PassiveTimer.Desktop
{
  public class SystemEventsAdapter : ISystemEvents
  {
    /// <summary>
    /// Forwards to the static SystemEvents event, which keeps handlers alive until removed.
    /// </summary>
    public event SessionSwitchEventHandler SessionSwitch
    {
      add { SystemEvents.SessionSwitch += value; }
      remove { SystemEvents.SessionSwitch -= value; }
    }
  }
}
