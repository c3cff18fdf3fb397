using System;
using System.Windows.Input;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Sets Mouse.OverrideCursor to WaitCursor for the lifetime of the object
    /// </summary>
    public class WaitCursor : IDisposable
    {
        /// <summary>
        ///  previous cursor value
        /// </summary>
        private Cursor _previousCursor;

        /// <summary>
        /// Constructor - This will set the cursor to a wait cursor until Dispose is called.
        /// </summary>
        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~WaitCursor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposer
        /// </summary>
        /// <param name="disposing">true if called from within the dispose method</param>
        private void Dispose(bool disposing)
        {
            // The cursor belongs to the UI thread, so the finalizer thread leaves it alone.
            if (disposing)
            {
                GC.SuppressFinalize(this);
                Mouse.OverrideCursor = _previousCursor;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
