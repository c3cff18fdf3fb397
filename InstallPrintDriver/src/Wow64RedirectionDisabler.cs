/*
 * Disposable scope that switches off WOW64 file system redirection, letting a 32-bit process on
 * 64-bit Windows reach the real System32 folder. The constructor disables redirection and keeps
 * the previous value; Dispose restores it. The finalizer also restores it if Dispose was never
 * called. The redirection setting is per thread, so disposal belongs on the creating thread.
 */
namespace InstallPrintDriver
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    class Wow64RedirectionDisabler : IDisposable
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref System.IntPtr ptr);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(System.IntPtr ptr);

        bool bDisabled;
        /// <summary>
        /// Opaque value returned by the disable call, which must be passed back unchanged to
        /// revert.
        /// </summary>
        IntPtr oldValue;

        public Wow64RedirectionDisabler()
        {
            bDisabled = false;
            oldValue = IntPtr.Zero;
            // Runs only on a 64-bit OS; bDisabled records success so that a revert happens only
            // after a successful disable.
            if (Environment.Is64BitOperatingSystem)
                bDisabled = Wow64DisableWow64FsRedirection(ref oldValue);
        }

        public void Dispose()
        {
            if (bDisabled)
            {
                Wow64RevertWow64FsRedirection(oldValue);
                bDisabled = false;
            }

            // Redirection is already restored, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        ~Wow64RedirectionDisabler()
        {
            if (bDisabled)
                Wow64RevertWow64FsRedirection(oldValue);
        }
    }
}
