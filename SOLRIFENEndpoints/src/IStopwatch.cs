/*
 * Minimal stopwatch abstraction: read Elapsed, or call Stop to end timing.
 */
using System;

namespace SOLRIFENEndpoints
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }
        void Stop();
    }
}
