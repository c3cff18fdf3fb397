namespace SOLRIFENEndpoints.MigrationServices.DTOs
{
    /// <summary>
    /// Request body that creates a migration event.
    /// </summary>
    public class CreateMigrationEventRequest
    {
        /// <summary>
        /// For a migration, the upload manifest: one uploaded file name a line.
        /// </summary>
        public string Payload { get; set; }
        public string Type { get; set; }
        public string CompanyId { get; set; }
        /// <summary>
        /// The guid the event is looked up by.
        /// </summary>
        public string ItemId { get; set; }
    }
}
