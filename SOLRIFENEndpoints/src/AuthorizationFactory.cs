namespace SOLRIFENEndpoints
{
    public class AuthorizationFactory : IAuthorizationFactory
    {
        public IAuthorization GetAuthorization()
        {
            return AuthorizationSingleton.Instance;
        }
    }
}
