namespace SOLRIFENEndpoints
{
    /// <summary>
    /// A background worker of the tray program.
    /// </summary>
    public interface IWorker
    {
        void DoWork();

        bool IsAlive { get; }

        string TaskName { get; }
    }
}
