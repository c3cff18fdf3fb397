using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SOLRIFEN.Drivers.Share
    {
    public class ActCtx : System.IDisposable
        {
        IntPtr _actCtx;
        IntPtr _cookie = IntPtr.Zero;

        #region Constructor
        public ActCtx(string dll)
            {
            UnsafeNativeMethods.ACTCTX context = new UnsafeNativeMethods.ACTCTX();
            context.cbSize = Marshal.SizeOf(typeof(UnsafeNativeMethods.ACTCTX));
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            context.lpSource = Path.Combine(string.IsNullOrWhiteSpace(path) ? string.Empty : path, dll);
            context.dwFlags = UnsafeNativeMethods.ACTCTX_FLAG_RESOURCE_NAME_VALID;
            // 2 is the resource ID Windows uses for a library's embedded manifest.
            context.lpResourceName = 2;

            _actCtx = UnsafeNativeMethods.CreateActCtx(ref context);
            // CreateActCtx returns -1 on failure. The class also uses -1 to mean no context is
            // held.
            if (new IntPtr(-1) == _actCtx)
                {
                // failed to create an activation context, so nothing to clean up
                return;
                }

            if (!UnsafeNativeMethods.ActivateActCtx(_actCtx, out _cookie))
                {
                // failed to activate the context, so clean up and return
                UnsafeNativeMethods.ReleaseActCtx(_actCtx);
                // Marks the context as released so Dispose does not release it a second time.
                _actCtx = new IntPtr(-1);
                }
            }
        #endregion

        #region Destructor
        ~ActCtx()
            {
            // call the virtual Dispose method
            // passing false so as not to double free
            // managed resources
            Dispose(false);
            }
        #endregion

        #region IDisposable Members
        public void Dispose()
            {
            // dispose of managed resources by passing true
            // then instruct the GC to not bother calling the destructor
            Dispose(true);
            GC.SuppressFinalize(this);
            }

        protected virtual void Dispose(bool disposing)
            {
            // free unmanaged resources
            if (disposing && _cookie != IntPtr.Zero)
                {
                // Deactivate before releasing, since the context must not be freed while still
                // active. The cookie is tied to the thread that activated it, so the finalizer
                // thread leaves it alone.
                UnsafeNativeMethods.DeactivateActCtx(0, _cookie);
                }
            if (_actCtx != new IntPtr(-1))
                {
                UnsafeNativeMethods.ReleaseActCtx(_actCtx);
                }
            // Resetting both fields makes later Dispose calls do nothing.
            _cookie = IntPtr.Zero;
            _actCtx = new IntPtr(-1);
            }
        #endregion

        }
    }
