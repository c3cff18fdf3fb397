using System;

namespace PassiveTimer.Desktop
{
  public interface ILockedWorkstationInfo
  {
    void Lock();
    void Unlock();
    bool IsCurrentlyLocked();

    /// <summary>
    /// How long the last lock lasted, once it has ended and until ClearLockedTime; otherwise null.
    /// </summary>
    TimeSpan? GetLockedTime();
    void ClearLockedTime();
  }
}
