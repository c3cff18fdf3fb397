using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// Posts activity logs to core services, for the company of the current session.
  /// </summary>
  public class CoreServicesApi : ICoreServicesApi
  {
    public void SaveActivity(ActiveWindowInfo activeWindowInfo)
    {
      string uri = string.Format("{0}/v2/companies/{1}/activities", SessionManager.Route(RoutingTableTypes.CoreServices), SessionManager.SessionBindings.CompanyId);
      // A status other than success throws HttpClientWrapperException.
      new HttpClientWrapper().PostAsync<ActiveWindowInfo, ActiveWindowInfo>(uri, activeWindowInfo).GetAwaiter().GetResult();
    }
  }
}
