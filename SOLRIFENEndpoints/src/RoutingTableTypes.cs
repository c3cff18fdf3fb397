/*
 * Keys for the routing table; PrintEndpoints passes DocumentServicesPrintApplication to
 * SessionManager.Route to get the base address it builds on.
 */
namespace SOLRIFENEndpoints
{
    public enum RoutingTableTypes
    {
        DocumentServices,
        CoreServices,
        Root,
        DocumentServicesPrintApplication,
        DocumentsIntegrationApplication,
        MigrationServices,
        PrintApp,
        StaticFiles,
        Accounts,
        SOLRIFENDocuments,
        BASEURL,
        SolbenorEndpoints,
    }
}
