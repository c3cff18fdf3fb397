using System.Threading;
using SOLRIFENEndpoints;

namespace PassiveTimer.Desktop
{
  public class TimeRecorderFactory : ITimeRecorderFactory
  {
    private readonly ICoreServicesApi _coreServicesApi;
    private readonly ILog _log;
    private readonly IPassiveTimerFileFactory _passiveTimerFileFactory;
    private readonly IFavIconExtractor _favIconExtractor;

    public TimeRecorderFactory(ICoreServicesApi coreServicesApi, ILog log, IDateTimeUtils dateTimeUtils,
      IPassiveTimerFileFactory passiveTimerFileFactory, IFavIconExtractor favIconExtractor)
    {
      _coreServicesApi = coreServicesApi;
      _log = log;
      _passiveTimerFileFactory = passiveTimerFileFactory;
      _favIconExtractor = favIconExtractor;
    }

    /// <summary>
    /// Each call builds a separate recorder. The token and sleep frequency belong to that recorder,
    /// while the API, log, file factory and icon extractor are shared by every recorder made here.
    /// </summary>
    public ITimeRecorder CreateTimeRecorder(CancellationToken cancellationToken, int sleepFrequency)
    {
      return new TimeRecorder(_coreServicesApi, _log, _passiveTimerFileFactory, _favIconExtractor, cancellationToken, sleepFrequency);
    }
  }
}
