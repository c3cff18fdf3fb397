using System.Collections.Generic;

namespace PassiveTimer.Desktop
{
  public interface IPassiveTimerFile
  {
    /// <summary>
    /// The closed logs not yet sent to core services.
    /// </summary>
    List<ActiveWindowInfo> UnsavedData { get; set; }
  }

  public interface IPassiveTimerFileFactory
  {
    IPassiveTimerFile GetPassiveTimerFile();
  }
}
