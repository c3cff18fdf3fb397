/*
 * Event data for a RegistryChangeWatcher: the watcher raising it, an optional exception, and a
 * Stop flag that handlers can set.
 */
using System;

namespace SOLRIFENEndpoints.SOLRIFEN
{
    public class RegistryChangeEventArgs : EventArgs
    {
        public RegistryChangeEventArgs(RegistryChangeWatcher watcher)
        {
            this.Watcher = watcher;
        }

        public RegistryChangeWatcher Watcher { get; private set; }
        public Exception Exception { get; set; }
        public bool Stop { get; set; }
    }
}
