namespace SOLRIFEN.Drivers.Migrations
{
    /// <summary>
    /// Interface for the driver to allow it to process and monitor for changes to files at the driver level
    /// </summary>
    interface IMigration
    {
        /// <summary>
        /// Returns false when the command could not be started or completed.
        /// </summary>
        bool ProcessCommand(string command, string value);
    }
}
