/*
 * Migration kinds, each tagged with a Text attribute holding the string that identifies it.
 */
using SOLRIFENEndpoints.Utilities;

namespace SOLRIFENEndpoints.MigrationServices.DTOs
{
    public enum MigrationTypes
    {
        [Text("cs-data-sharing-desktop")]
        DatashareFromDesktop,
        [Text("cs-data-sharing-blue-moon")]
        DatashareFromSolbenor
    }
}
