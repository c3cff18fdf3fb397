using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace PassiveTimer.Desktop
{
  public class ForegroundWindow : IForegroundWindow
  {
    public ActiveWindowInfo GetActiveWindow()
    {
      var handle = NativeMethods.GetForegroundWindow();
      if(handle == IntPtr.Zero)
        return null;

      var title = new StringBuilder(NativeMethods.GetWindowTextLength(handle) + 1);
      NativeMethods.GetWindowText(handle, title, title.Capacity);
      NativeMethods.GetWindowThreadProcessId(handle, out var processId);

      string processPath = null;
      try
      {
        using(var process = Process.GetProcessById((int)processId))
          processPath = process.MainModule.FileName;
      }
      catch(Exception ex)
      {
        // An elevated program's module cannot be read; the log then goes without its program.
        Trace.TraceError(ex.ToString());
      }

      return new ActiveWindowInfo
             {
               ProcessWindowTitle = title.ToString(),
               ProcessPath = processPath
             };
    }

    private static class NativeMethods
    {
      [DllImport("user32.dll")]
      internal static extern IntPtr GetForegroundWindow();

      [DllImport("user32.dll", CharSet = CharSet.Unicode)]
      internal static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

      [DllImport("user32.dll", CharSet = CharSet.Unicode)]
      internal static extern int GetWindowTextLength(IntPtr hWnd);

      [DllImport("user32.dll")]
      internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    }
  }
}
