using System;
using System.Runtime.InteropServices;

namespace PassiveTimer.Desktop
{
  public class IdleTime : IIdleTime
  {
    /// <summary>
    /// Milliseconds since the last keyboard or mouse input.
    /// </summary>
    public uint GetIdleTime()
    {
      var lastInputInfo = new LASTINPUTINFO();
      // cbSize must be set before the call.
      lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
      NativeMethods.GetLastInputInfo(ref lastInputInfo);
      // Unsigned subtraction stays correct across tick wrap: 100 minus 4294967200 gives 196 ms.
      return (uint)Environment.TickCount - lastInputInfo.dwTime;
    }


    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
      public uint cbSize;
      public uint dwTime;
    }

    private static class NativeMethods
    {
      [DllImport("user32.dll")]
      internal static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
  }
}
