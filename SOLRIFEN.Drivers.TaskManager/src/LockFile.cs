/*
 * Stores a last-check time in a data file at the joined path and name, with no retries if loading
 * fails; UpdateLastCheck stamps the current UTC time and saves straight away.
 */
using System;
using System.IO;

using SOLRIFENEndpoints.Share;

namespace SOLRIFEN.Drivers.TaskManager
{
    public class LockFileData
    {
        public DateTime LastCheckDateTime { get; set; }
    }

    public class LockFile : DataFile<LockFileData>
    {
        public LockFile(string path, string fileName)
            : base(Path.Combine(path, fileName), maxRetryAttemptsOnLoadFailure: 0, isApplicationLockFile: false)
        {
        }

        public DateTime LastCheck => Data.LastCheckDateTime;

        public void UpdateLastCheck()
        {
            Data.LastCheckDateTime = DateTime.UtcNow;
            Save();
        }
    }
}
