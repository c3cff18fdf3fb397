namespace SOLRIFENEndpoints.MigrationServices.DTOs
{
    /// <summary>
    /// A migration event as the service reports it: "new" until processed, then "processed",
    /// "localError" or "remoteError".
    /// </summary>
    public class MigrationEvent
    {
        public string Status { get; set; }
        public string StatusMessage { get; set; }
    }
}
