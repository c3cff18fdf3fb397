/*
 * Times through IStopwatch; timing starts when the wrapper is constructed, not on any call.
 */
using System;
using System.Diagnostics;

namespace SOLRIFENEndpoints
{
    public class StopWatchWrapper : IStopwatch
    {
        public TimeSpan Elapsed => _stopWatch.Elapsed;

        public void Stop()
        {
            _stopWatch.Stop();
        }

        private readonly Stopwatch _stopWatch = Stopwatch.StartNew();
    }
}
