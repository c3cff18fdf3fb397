using System;
using System.Globalization;
using System.Threading.Tasks;
using SOLRIFENEndpoints.SecurityServices;
using SOLRIFENEndpoints.SOLRIFEN;
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;

namespace SOLRIFENEndpoints
{
    /// <summary>
    /// The sign-in of the current Windows user. Token and user id are kept in the registry under
    /// RegistryAccessor.RootRegistryKey, so every process of the product shares one sign-in;
    /// Changed is raised on this process's changes and, through RegistryChangeWatcher, on another's.
    /// </summary>
    public class AuthorizationSingleton : IAuthorization
    {
        // Upper case: RegistryAccessor.ReadFromRegistry looks names up upper-cased.
        private const string TokenKey = "TOKEN";
        private const string UserIdKey = "CONTACTID";

        private readonly RegistryChangeWatcher _watcher = new RegistryChangeWatcher(RegistryChangeWatcher.RootHKey.HKeyCurrentUser, RegistryAccessor.RootRegistryKey);

        private AuthorizationSingleton()
        {
            _watcher.Changed += (sender, e) => OnChanged();
            _watcher.Start();
        }

        public static AuthorizationSingleton Instance { get; } = new AuthorizationSingleton();

        public event EventHandler Changed;

        public string AuthorizationToken => RegistryAccessor.ReadFromRegistry(TokenKey);

        public string UserId => RegistryAccessor.ReadFromRegistry(UserIdKey);

        public SecurityEndpointStatus SecurityEndpointStatus { get; private set; }

        public string UserDateTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

        public async Task CreateToken(ILoginModel login)
        {
            try
            {
                var result = await SecurityEndpoints.CreateSession(login);
                SecurityEndpointStatus = result.Key;
                if (result.Key == SecurityEndpointStatus.Success && !string.IsNullOrEmpty(result.Value))
                {
                    SetToken(result.Value);
                    // Kept for TokenTask, which signs in again with it every 20 minutes.
                    login.SaveToRegistry();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName("Creating a session failed: " + ex.Message);
                SecurityEndpointStatus = SecurityEndpointStatus.Failure;
            }

            DeleteToken();
        }

        public Task<bool> IsTokenValid(string linkedAcctID = null)
        {
            return Task.Run(() => !string.IsNullOrWhiteSpace(AuthorizationToken) && SecurityEndpoints.CurrentTokenIsValid());
        }

        public async Task<bool> CreateLinkedToken(string contactId, string linkedAccountId)
        {
            string token = await SecurityEndpoints.CreateLinkedSession(linkedAccountId);
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            SetToken(token);
            return true;
        }

        public void DeleteToken()
        {
            if (AuthorizationToken == null && UserId == null)
            {
                return;
            }

            RegistryAccessor.RemoveFromRegistry(TokenKey);
            RegistryAccessor.RemoveFromRegistry(UserIdKey);
            OnChanged();
        }

        private void SetToken(string token)
        {
            RegistryAccessor.WriteToRegistry(TokenKey, token);
            SessionManager.ClearSessionBindings();
            // The signed-in contact comes from the new session's bindings.
            string userId = SessionManager.SessionBindings?.ContactId;
            if (userId == null) RegistryAccessor.RemoveFromRegistry(UserIdKey);
            else RegistryAccessor.WriteToRegistry(UserIdKey, userId);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void OnChanged()
        {
            SessionManager.ClearSessionBindings();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
