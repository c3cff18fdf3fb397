/*
 * Read-only company and contact ids bound to the current session.
 */
namespace SOLRIFENEndpoints.SecurityServices.DTOs
{
    public interface ISessionBindings
    {
        string CompanyId { get; }
        string ContactId { get; }
    }
}
