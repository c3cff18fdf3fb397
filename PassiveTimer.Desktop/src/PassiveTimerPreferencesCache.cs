using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  public class PassiveTimerPreferencesCache : IPassiveTimerPreferencesCache
  {
    private readonly IMachinePreferencesFileFactory _machinePreferencesFileFactory;
    private readonly IAuthorizationFactory _authorizationFactory;
    private readonly ISessionManager _sessionManager;
    private readonly ILog _log;

    private int _userPrefCounter;
    private bool? _isActivityLogEnabled;
    private string _userId;

    public PassiveTimerPreferencesCache(
      ILog log,
      IMachinePreferencesFileFactory machinePreferencesFileFactory,
      IAuthorizationFactory authorizationFactory,
      ISessionManager sessionManager)
    {
      _machinePreferencesFileFactory = machinePreferencesFileFactory;
      _authorizationFactory = authorizationFactory;
      _sessionManager = sessionManager;
      _log = log;
    }

    public virtual bool IsActivityLogEnabled
    {
      get
      {
        var currentUserPrefCounter = UserPreferencesFile.ChangedCounter;
        // Recompute on a user change, on the first read, or when the preferences counter moves.
        // DidLoggedInUserChange runs on every read and records the user, so it must not be called
        // anywhere else.
        if(DidLoggedInUserChange() || !_isActivityLogEnabled.HasValue || currentUserPrefCounter != _userPrefCounter)
        {
          _userPrefCounter = currentUserPrefCounter;
          _log.WriteWithMethodName("Refreshing User Preferences file:" + _userPrefCounter);

          // Without session bindings the permission check is skipped and only the machine
          // preference decides.
          bool enableActivityLog = _sessionManager.GetSessionBindings() == null
                                 || _sessionManager.IsFeatureResourcePermissionGranted("TimeAndBilling",
                                                                                    ResourcePermissionTypes.AutoTimer);

          enableActivityLog = enableActivityLog && GetPreferences().EnableActivityLog;
          _isActivityLogEnabled = enableActivityLog;
        }
        return _isActivityLogEnabled.Value;
      }
    }

    private bool DidLoggedInUserChange()
    {
      var loggedInUserId = _authorizationFactory.GetAuthorization().UserId;
      // The comparison is returned before the new id is stored. The first call with a non-null id
      // reports a change.
      try
      {
        return _userId != loggedInUserId;
      }
      finally
      {
        _userId = loggedInUserId;
      }
    }

    private IMachinePreferencesFile GetPreferences()
    {
      return _machinePreferencesFileFactory.GetPreferencesFile();
    }
  }
}
