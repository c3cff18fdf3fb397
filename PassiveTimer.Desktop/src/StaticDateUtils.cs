using System;

namespace PassiveTimerUI
{
  public static class StaticDateUtils
  {
    /// <summary>
    /// The start of the hour after the given time, of the same kind: 10:40 gives 11:00, and 10:00
    /// gives 11:00 as well.
    /// </summary>
    public static DateTime GetNextHour(DateTime dateTime)
    {
      return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0, dateTime.Kind).AddHours(1);
    }
  }
}
