using SOLRIFENEndpoints.Share;
using System;
using System.IO;
namespace SOLRIFEN.Drivers.Migrations
{
    /// <summary>
    /// The data that gets put into the data file.
    /// </summary>
    public class LockFileData
    {
        /// <summary>
        /// The timestamp of the last date we checked for migration events
        /// </summary>
        public DateTime LastCheckDateTime { get; set; }
    }
    /// <summary>
    /// The locking mechanism driver uses to make sure only one instance of the driver is up at a time.
    /// </summary>
    public class LockFile : DataFile<LockFileData>
    {
        /// <summary>
        /// Opens a file lock at the location using the provided filename.
        /// </summary>
        /// <param name="path">Where to lay down the lock</param>
        /// <param name="fileName">What filename to use for the lock</param>
        public LockFile(string path, string fileName) : base(Path.Combine(path, fileName), maxRetryAttemptsOnLoadFailure: 0, isApplicationLockFile: true) { }

        /// <summary>
        /// The last timestamp we recorded that the driver checked for migration events
        /// </summary>
        public DateTime LastCheck
        {
            get
            {
                // Reads from the shared data object, so the value reflects the last load or the
                // last UpdateLastCheck call.
                return Data.LastCheckDateTime;
            }
        }

        /// <summary>
        /// Updates the time we last checked for migration events with the current time.
        /// </summary>
        public void UpdateLastCheck()
        {
            // Stored as UTC, so comparisons against LastCheck must also use UTC rather than local
            // time.
            Data.LastCheckDateTime = DateTime.UtcNow;
            // Persists immediately so the timestamp survives a restart; without Save the update
            // lives only in memory.
            Save();
        }
    }
}
