namespace SOLRIFENEndpoints.CoreServices.DTOs
{
    public interface IDtoHasCompany
    {
        /// <summary>
        /// Writable so that context-switching calls can target a different company.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// we need to override the company to allow for the context switching endpoints to work
        /// </summary>
        string CompanyId { get; set; } 
    }
}
