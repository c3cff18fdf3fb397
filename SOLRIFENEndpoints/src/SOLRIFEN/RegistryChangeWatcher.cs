/*
 * Watches one registry key and its subtree on a background thread, raising Changed for each
 * notification and Error on failure. Start creates the thread once; the thread opens the key under
 * the chosen root, creating it if missing, gets the native key handle and loops on a blocking
 * RegNotifyChangeKeyValue call. Stop drops all subscribers, clears the thread reference and closes
 * the key, and the loop checks those fields each time a wait returns. The thread always calls Stop
 * when it ends, so handlers must be subscribed again before any restart.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

#nullable disable
namespace SOLRIFENEndpoints.SOLRIFEN
{
  public class RegistryChangeWatcher : IDisposable
  {
    private readonly string _registryPath;
    private readonly RegistryChangeWatcher.RegNotifyChange _filter;
    private Thread _monitorThread;
    private RegistryKey _monitorKey;
    private readonly RegistryChangeWatcher.RootHKey _rootKey;

    public event RegistryChangeWatcher.RegistryChangeHandler Changed;

    public event RegistryChangeWatcher.RegistryChangeHandler Error;

    [DllImport("Advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue")]
    private static extern int RegNotifyChangeKeyValue(
      IntPtr hKey,
      bool watchSubtree,
      RegistryChangeWatcher.RegNotifyChange notifyFilter,
      IntPtr hEvent,
      bool asyn);

    /// <summary>
    /// Without a filter, only value changes (LastSet) are reported.
    /// </summary>
    public RegistryChangeWatcher(
      RegistryChangeWatcher.RootHKey rootKey,
      string registryPath)
      : this(rootKey, registryPath, RegistryChangeWatcher.RegNotifyChange.LastSet)
    {
    }

    public RegistryChangeWatcher(
      RegistryChangeWatcher.RootHKey rootKey,
      string registryPath,
      RegistryChangeWatcher.RegNotifyChange filter)
    {
      this._registryPath = registryPath;
      this._filter = filter;
      this._rootKey = rootKey;
    }

    ~RegistryChangeWatcher() => this.Dispose(false);

    /// <summary>
    /// Finalizer and Dispose both end in Stop; only Dispose suppresses finalization.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
        GC.SuppressFinalize(this);
      this.Stop();
    }

    public void Dispose() => this.Dispose(true);

    public void Start()
    {
      lock (this)
      {
        // The lock covers only creation; an alive thread is left running, so repeated Start calls
        // run one thread.
        if (this._monitorThread == null)
          this._monitorThread = new Thread(new ThreadStart(this.MonitorThread))
          {
            IsBackground = true
          };
      }
      if (this._monitorThread.IsAlive)
        return;
      this._monitorThread.Start();
    }

    public bool Monitoring
    {
      get => this._monitorThread != null && this._monitorThread.IsAlive;
    }

    public void Stop()
    {
      lock (this)
      {
        this.Changed = null;
        this.Error = null;
        this._monitorThread = null;
      }
      if (this._monitorKey == null)
        return;
      // The key is closed under the lock shared with RegistryAccessor, and the null reference then
      // also ends the loop.
      lock (RegistryAccessor.KeyLock)
        this._monitorKey.Close();
      this._monitorKey = null;
    }

    private void MonitorThread()
    {
      try
      {
        IntPtr handle = IntPtr.Zero;
        lock (this)
        {
          RegistryKey registryKey;
          switch (this._rootKey)
          {
            case RegistryChangeWatcher.RootHKey.HKeyClassesRoot:
              registryKey = Registry.ClassesRoot;
              break;
            case RegistryChangeWatcher.RootHKey.HKeyCurrentConfig:
              registryKey = Registry.CurrentConfig;
              break;
            case RegistryChangeWatcher.RootHKey.HKeyCurrentUser:
              registryKey = Registry.CurrentUser;
              break;
            case RegistryChangeWatcher.RootHKey.HKeyLocalMachine:
              registryKey = Registry.LocalMachine;
              break;
            case RegistryChangeWatcher.RootHKey.HKeyUsers:
              registryKey = Registry.Users;
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
          this._monitorKey = registryKey.OpenSubKey(this._registryPath);
          if (this._monitorKey == null)
          {
            // The newly created key is closed and reopened through OpenSubKey, which opens it
            // read-only.
            RegistryKey subKey = registryKey.CreateSubKey(this._registryPath);
            if (subKey != null)
            {
              subKey.Close();
              this._monitorKey = registryKey.OpenSubKey(this._registryPath);
            }
          }
          if (this._monitorKey != null)
          {
            // The raw key handle for the native call is taken by reflection from the private hkey
            // field of RegistryKey and the handle field of its SafeHandle.
            object hkey = typeof (RegistryKey).InvokeMember("hkey", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, this._monitorKey, null);
            handle = (IntPtr) typeof (SafeHandle).InvokeMember("handle", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, hkey, null);
          }
        }
        // With no key or handle the thread just returns, and the finally block still runs Stop.
        if (handle == IntPtr.Zero)
          return;
        while (this._monitorThread != null && this._monitorKey != null)
        {
          // A zero event handle with asyn false blocks this thread until a change matching the
          // filter occurs anywhere in the subtree.
          int result = RegistryChangeWatcher.RegNotifyChangeKeyValue(handle, true, this._filter, IntPtr.Zero, false);
          // Stop may have run while the call was blocked, so the fields are checked again before
          // acting on the result.
          if (this._monitorThread == null || this._monitorKey == null)
            break;
          if (result == 0)
          {
            // With no subscriber, the change is ignored and the wait starts again. The handler is
            // read once, so a Stop on another thread between the check and the call does no harm.
            RegistryChangeWatcher.RegistryChangeHandler changed = this.Changed;
            if (changed == null)
              continue;
            RegistryChangeEventArgs e = new RegistryChangeEventArgs(this);
            changed(this, e);
            // A handler ends monitoring by setting Stop on the event arguments.
            if (e.Stop)
              break;
          }
          else
          {
            if (this.Error != null)
            {
              Win32Exception win32Exception = new Win32Exception(result);
              // The exception is never thrown, so a stack trace is stored into its private
              // _stackTrace field to show where it was created.
              typeof (Exception).InvokeMember("_stackTrace", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetField, null, win32Exception, new object[1]
              {
                new StackTrace(true)
              });
              this.Error(this, new RegistryChangeEventArgs(this)
              {
                Exception = win32Exception
              });
            }
            // Any nonzero result ends the loop, whether or not an Error handler exists.
            break;
          }
        }
      }
      catch (Exception ex)
      {
        // Failures, including an unknown root value, are reported through Error and never rethrown
        // from the thread.
        if (this.Error != null)
          this.Error(this, new RegistryChangeEventArgs(this)
          {
            Exception = ex
          });
      }
      finally
      {
        this.Stop();
      }
    }

    /// <summary>
    /// Values combine as bits, e.g. Name | LastSet is 5, watching renames and value writes
    /// together.
    /// </summary>
    [Flags]
    public enum RegNotifyChange : uint
    {
      Name = 1,
      Attributes = 2,
      LastSet = 4,
      Security = 8,
    }

    public enum RootHKey
    {
      HKeyClassesRoot,
      HKeyCurrentConfig,
      HKeyCurrentUser,
      HKeyLocalMachine,
      HKeyUsers,
    }

    public delegate void RegistryChangeHandler(object sender, RegistryChangeEventArgs e);
  }
}
