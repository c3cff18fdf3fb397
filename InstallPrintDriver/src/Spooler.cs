/*
 * Stops and starts the Windows print spooler service through ServiceController, logging each call
 * and its outcome. StopService and StartService act only when the service is not already in the
 * target state, wait up to MaxWaitTime_, and then report success by checking the status. Any
 * exception is logged and turned into false. ResetService chains them, running the start only
 * after a successful stop.
 */
namespace InstallPrintDriver
{
    using System;
    using System.ServiceProcess;

    public class Spooler
    {
        private static string Spooler_ = "Spooler";
        /// <summary>
        /// One minute. WaitForStatus throws on timeout, so that case is caught and reported as
        /// false.
        /// </summary>
        private static TimeSpan MaxWaitTime_ = new TimeSpan(0, 1, 0);

        public static bool StopService()
        {
            Log.Instance.WriteWithMethodName("Start");

            try
            {
                using (ServiceController sc = new ServiceController(Spooler_))
                {
                    // An already stopped spooler skips Stop, so the call still counts as a success
                    // instead of failing.
                    if (ServiceControllerStatus.Stopped != sc.Status)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, MaxWaitTime_);
                    }

                    Log.Instance.WriteWithMethodName(string.Format("SpoolerService stopped: {0}", ServiceControllerStatus.Stopped == sc.Status));
                    // WaitForStatus refreshes the status while it polls, so this reads the state
                    // after waiting rather than the state before Stop.
                    return ServiceControllerStatus.Stopped == sc.Status;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName(string.Format("Exception: {0}", ex.ToString()));
                return false;
            }
        }

        public static bool StartService()
        {
            Log.Instance.WriteWithMethodName("Start");

            try
            {
                using (ServiceController sc = new ServiceController(Spooler_))
                {
                    // As in StopService, a spooler that is already running skips Start and is
                    // reported as started.
                    if (ServiceControllerStatus.Running != sc.Status)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, MaxWaitTime_);
                    }

                    Log.Instance.WriteWithMethodName(string.Format("SpoolerService started: {0}", ServiceControllerStatus.Running == sc.Status));
                    return ServiceControllerStatus.Running == sc.Status;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteWithMethodName(string.Format("Exception: {0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Start is skipped when stop fails, which can leave the spooler stopped. Returns false on
        /// any failure and never throws.
        /// </summary>
        public static bool ResetService()
        {
            Log.Instance.WriteWithMethodName("Resetting spooler service");
            bool isSpoolerStopped = StopService();

            if (!isSpoolerStopped)
                return false;
            return StartService();
        }
    }
}
