using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.Share;

namespace PassiveTimer.Desktop
{
  internal class PassiveTimerFileData
  {
    public string UnsavedData { get; set; } //GZip and Base64 string
  }

  internal class PassiveTimerFile : DataFile<PassiveTimerFileData>, IPassiveTimerFile
  {
    private const string FileName = "PassiveTimer.dat";
    public static string DataFilePath
    {
      get { return Path.Combine(UserApplicationDataPath, FileName); }
    }

    public PassiveTimerFile()
      : base(DataFilePath, 1, false)
    {
      //By default, this does not load the file, so we need to do that.
      if(!IsOpen)
        IsOpen = true;
    }

    public static string UserApplicationDataPath
    {
      get
      {
        // The configured path may contain %USERNAME%, which is replaced by the current Windows
        // user name.
        var path = ConfigurationManager.AppSettings["UserDocumentsLocation"] ?? string.Format("{0}\\Minerex Calleria\\Solbenor", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        path = path.Replace("%USERNAME%", Environment.UserName);

        if(Directory.Exists(path) == false)
        {
          try
          {
            // A failure is only logged. The path is still returned, so later file access may fail.
            Directory.CreateDirectory(path);
          }
          catch (Exception ex)
          {
            Log.Instance.WriteWithMethodName($"Failed to create directory: {path}, exception: {ex.Message}");
          }
        }

        return path;
      }
    }

    /// <summary>
    /// Each read builds a new list, so changes persist only by assigning the list back, which saves
    /// at once.
    /// </summary>
    public List<ActiveWindowInfo> UnsavedData
    {
      get
      {
        try
        {
          // Any decoding or decryption failure, such as data protected for another user, yields an
          // empty list.
          return CompressedSerializerUtils.DeserializeProtected<List<ActiveWindowInfo>>(Data.UnsavedData) ?? new List<ActiveWindowInfo>();
        }
        catch(Exception)
        {
          return new List<ActiveWindowInfo>();
        }
      }
      set
      {
        Data.UnsavedData = CompressedSerializerUtils.SerializeProtected(value);
        Save();
      }
    }
  }
}
