using System.Threading.Tasks;

namespace SOLRIFENEndpoints
{
    public interface IAuthorization
    {
        string AuthorizationToken { get; }
        string UserId { get; }
        /// <param name="linkedAcctID"> This ID is used to verify the token for a linked account.  Null is default </param>
        Task<bool> IsTokenValid(string linkedAcctID = null);
        void DeleteToken();
    }

    /// <summary>
    /// Supplies the current authorization, so callers do not hold on to a token.
    /// </summary>
    public interface IAuthorizationFactory
    {
        IAuthorization GetAuthorization();
    }
}
