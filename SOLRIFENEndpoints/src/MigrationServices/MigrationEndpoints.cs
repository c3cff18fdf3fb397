namespace SOLRIFENEndpoints.MigrationServices
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using SOLRIFENEndpoints.MigrationServices.DTOs;

    /// <summary>
    /// Migration services: the events that hand staged uploads (or shared data) to the service.
    /// </summary>
    public class MigrationEndpoints : BlueMoonEndpoint
    {
        private const string EventsPath = "/api/migrations/v1/events";

        /// <summary>
        /// Creates a migration event; a failed request surfaces as HttpClientWrapperException.
        /// </summary>
        /// <param name="request">The event's type, company, item guid and payload.</param>
        public static Task CreateMigrationEvent(CreateMigrationEventRequest request)
        {
            string uri = SessionManager.Route(RoutingTableTypes.MigrationServices) + EventsPath;
            return new HttpClientWrapper().PostAsync<CreateMigrationEventRequest, MigrationEvent>(uri, request);
        }

        /// <summary>
        /// Gets the events created for an item guid.
        /// </summary>
        /// <param name="guid">The item guid the events were created with.</param>
        /// <param name="exclusions">True leaves the payload out of the answer.</param>
        public static IEnumerable<MigrationEvent> GetMigrationTypeEventsByGuid(string guid, bool exclusions)
        {
            string uri = SessionManager.Route(RoutingTableTypes.MigrationServices) + EventsPath + "?itemId=" + guid + (exclusions ? "&exclusions=payload" : "");
            return new HttpClientWrapper().Get<List<MigrationEvent>>(uri);
        }
    }
}
