using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// Parses the file path to determine the largest icon associated with a file, if present, and 
  /// return the icon privately.
  /// 
  /// This only supports local file paths - it cannot handle a UNC path or a network attached resource.
  /// </summary>
  public static class IconExtractor
  {
    /// <summary>
    /// Returns null for null, unparsable or UNC paths, for missing local files, and for extraction
    /// errors.
    /// </summary>
    public static Icon GetIcon(string filePath)
    {
      if(filePath == null)
        return null;

      Uri uri;
      try
      {
        // Uri rejects relative paths, so they are retried as full paths against the current
        // directory.
        uri = new Uri(filePath);
      }
      catch(UriFormatException)
      {
        filePath = Path.GetFullPath(filePath);
        try
        {
          uri = new Uri(filePath);
        }
        catch(UriFormatException ex)
        {
          Trace.TraceError(ex.ToString());
          return null;
        }
      }
        
      if(uri.IsUnc)
        return null;

      // The existence check uses the expanded path when the retry ran.
      if (uri.IsFile && !File.Exists(filePath))
      {
        return null;
      }

      try
      {
        return Icon.ExtractAssociatedIcon(filePath);
      }
      catch(System.ArgumentException ex)
      {
        Trace.TraceError(ex.ToString());
        return null;
      }
      catch(System.IO.FileNotFoundException ex)
      {
        Trace.TraceError(ex.ToString());
        return null;
      }
    }

    public static Bitmap GetIconBitmap(string filePath)
    {
      using (var icon = GetIcon(filePath))
      {
        // Null when no icon is found.
        return icon == null ? null : icon.ToBitmap();
      }
    }
  }
}
