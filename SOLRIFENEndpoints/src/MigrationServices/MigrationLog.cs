namespace SOLRIFENEndpoints.MigrationServices
{
    /// <summary>
    /// The status log kept in a staged migration folder ("&lt;folder name&gt;Log.txt"), written and
    /// read with JavaScriptSerializer: the event's guid and its last known status.
    /// </summary>
    public class MigrationLog
    {
        public string Guid { get; set; }
        public string Status { get; set; }
        public string Status_Message { get; set; }
    }
}
