/*
 * A Json.NET object with no members, so it serializes as {}.
 */
using Newtonsoft.Json;

namespace SOLRIFENEndpoints.SOLRIFEN.DTOs
{
    [JsonObject]
    public sealed class EmptyEntity { }
}
