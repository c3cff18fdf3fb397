using System;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// One activity log: a span of time (UTC) spent in one window, or described by the user after an
  /// idle spell.
  /// </summary>
  public class ActiveWindowInfo
  {
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string ProcessWindowTitle { get; set; }
    public string OperatingSystem { get; set; }

    /// <summary>
    /// The program that owns the window; null when it could not be read.
    /// </summary>
    public string ProcessPath { get; set; }

    /// <summary>
    /// The address the window shows, when it is known; its site's icon is then used instead of the
    /// program's.
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// 16x16 PNG, Base64; filled when the log is sent.
    /// </summary>
    public string Icon { get; set; }
  }
}
