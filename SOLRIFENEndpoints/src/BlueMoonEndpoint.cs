using System.Configuration;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// Base of the endpoint classes: the address of the online service, from the appSettings key
    /// "Domain". Every other address comes from the session's routing table.
    /// </summary>
    public class BlueMoonEndpoint
    {
        public static string Domain { get; set; } = ConfigurationManager.AppSettings["Domain"];
    }
}
