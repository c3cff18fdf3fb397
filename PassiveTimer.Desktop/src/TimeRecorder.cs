using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// Keeps the log of the current window, closes it into PassiveTimerFile.UnsavedData when the
  /// window changes, and every sleepFrequency ms sends the unsaved logs to core services.
  /// </summary>
  public class TimeRecorder : ITimeRecorder
  {
    // The data file is per user and a recorder of an earlier worker may still be sending.
    static readonly object FileLock = new object();

    readonly ICoreServicesApi _coreServicesApi;
    readonly ILog _log;
    readonly IPassiveTimerFileFactory _passiveTimerFileFactory;
    readonly IFavIconExtractor _favIconExtractor;
    readonly CancellationToken _cancellationToken;
    readonly int _sleepFrequency;

    ActiveWindowInfo _currentLog;
    DateTime? _useLogUntilUtc;

    public TimeRecorder(ICoreServicesApi coreServicesApi, ILog log, IPassiveTimerFileFactory passiveTimerFileFactory,
      IFavIconExtractor favIconExtractor, CancellationToken cancellationToken, int sleepFrequency)
    {
      _coreServicesApi = coreServicesApi;
      _log = log;
      _passiveTimerFileFactory = passiveTimerFileFactory;
      _favIconExtractor = favIconExtractor;
      _cancellationToken = cancellationToken;
      _sleepFrequency = sleepFrequency;
    }

    public Task Start()
    {
      return Task.Run(() =>
      {
        while(!_cancellationToken.WaitHandle.WaitOne(_sleepFrequency))
          SendUnsavedData();
      });
    }

    public void Record(ActiveWindowInfo activeWindow, DateTime utcNow, IdleTimeAndEventTracker.IdleTimeAndEventTrackerResults results)
    {
      // The lock's time is settled on the first cycle after unlock.
      if(results.IsWorkstationLocked)
        return;

      // The idle spell is at the end of the current log.
      if(results.TimeToSubtractFromCurrentLog.HasValue)
        CloseCurrentLog(utcNow.Subtract(results.TimeToSubtractFromCurrentLog.Value));

      if(results.LogToSave != null)
        Save(results.LogToSave);

      if(results.UseLogUntilUtc.HasValue)
        _useLogUntilUtc = results.UseLogUntilUtc;

      // Until then the time belongs to the log the user kept: the current one goes on, or the one
      // just saved already covers it.
      if(_useLogUntilUtc > utcNow)
      {
        if(_currentLog != null)
          _currentLog.EndTime = utcNow;
        return;
      }
      _useLogUntilUtc = null;

      if(_currentLog != null && activeWindow != null
         && _currentLog.ProcessWindowTitle == activeWindow.ProcessWindowTitle && _currentLog.ProcessPath == activeWindow.ProcessPath)
      {
        _currentLog.EndTime = utcNow;
        return;
      }

      CloseCurrentLog(utcNow);
      if(activeWindow != null)
      {
        activeWindow.StartTime = utcNow;
        activeWindow.EndTime = utcNow;
        activeWindow.OperatingSystem = Environment.OSVersion.VersionString;
        _currentLog = activeWindow;
      }
    }

    /// <summary>
    /// A log that would end before it started (all of it idle) is dropped.
    /// </summary>
    void CloseCurrentLog(DateTime endTimeUtc)
    {
      if(_currentLog == null)
        return;

      if(endTimeUtc > _currentLog.StartTime)
      {
        _currentLog.EndTime = endTimeUtc;
        Save(_currentLog);
      }
      _currentLog = null;
    }

    void Save(ActiveWindowInfo log)
    {
      lock(FileLock)
      {
        var file = _passiveTimerFileFactory.GetPassiveTimerFile();
        var unsavedData = file.UnsavedData;
        unsavedData.Add(log);
        file.UnsavedData = unsavedData;
      }
    }

    void SendUnsavedData()
    {
      List<ActiveWindowInfo> unsavedData;
      lock(FileLock)
        unsavedData = _passiveTimerFileFactory.GetPassiveTimerFile().UnsavedData;

      // Sent outside the lock, so the worker can keep closing logs meanwhile.
      var failed = unsavedData.Where(log => !TrySend(log)).ToList();

      lock(FileLock)
      {
        // Only this round takes logs out and Save only appends, so the first ones are those read
        // above; the failed ones stay for the next round.
        var file = _passiveTimerFileFactory.GetPassiveTimerFile();
        file.UnsavedData = failed.Concat(file.UnsavedData.Skip(unsavedData.Count)).ToList();
      }
    }

    bool TrySend(ActiveWindowInfo log)
    {
      try
      {
        if(log.Icon == null)
          log.Icon = GetIcon(log);
        _coreServicesApi.SaveActivity(log);
        return true;
      }
      catch(Exception ex)
      {
        _log.LogException(ex);
        return false;
      }
    }

    /// <summary>
    /// The site's icon when the log has an address, otherwise the program's; null when there is
    /// none or it could not be had.
    /// </summary>
    string GetIcon(ActiveWindowInfo log)
    {
      try
      {
        Image image = log.Url != null ? _favIconExtractor.GetFavIcon(new Uri(log.Url)) : IconExtractor.GetIconBitmap(log.ProcessPath);
        if(image == null)
          return null;

        ImageUtils.ResizeImage(ref image, 16, 16);
        using(image)
          return ImageUtils.ImageToBase64(image, ImageFormat.Png);
      }
      catch(Exception ex)
      {
        _log.LogException(ex);
        return null;
      }
    }
  }
}
