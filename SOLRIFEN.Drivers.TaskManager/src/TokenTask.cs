/*
 * Runs a background loop, started by the constructor, that refreshes the shared authorization
 * token from the login stored in the registry every 20 minutes. It logs whether each attempt
 * produced a token. Cancellation wakes the wait at once.
 */
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.Login;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRIFEN.Drivers.TaskManager
{
    public class TokenTask : IWorker
    {
        /// <summary>
        /// 20 × 60 × 1,000 = 1,200,000 ms between attempts.
        /// </summary>
        private const int UpdateTokenFrequency = 20*60*1000;

        private System.Threading.Tasks.Task _theTask { get; set; }

        private CancellationToken CancelToken { get; set; }

        public bool IsAlive { get; private set; }



        public string TaskName { get; private set; }
        public TokenTask(CancellationToken token)
        {
            TaskName = "Token Generator";
            CancelToken = token;
            _theTask = System.Threading.Tasks.Task.Run(() => { DoWork(); }, CancelToken);
        }

        public void DoWork()
        {
            while (!CancelToken.IsCancellationRequested)
            {
                var login = LoginModel.CreateFromRegistry();
                // With a blank username or password no token is requested, but the loop still
                // waits the full interval.
                if (!string.IsNullOrWhiteSpace(login.Username) && !string.IsNullOrWhiteSpace(login.Password))
                {
                    // Wait throws OperationCanceledException if the token is cancelled during the
                    // request, which ends the loop.
                    AuthorizationSingleton.Instance.CreateToken(login).Wait(CancelToken);

                    if (AuthorizationSingleton.Instance.AuthorizationToken == null)
                    {
                        Log.Instance.Write("TOKEN TASK: New token generated FAILED.");
                    }
                    else
                    {
                        Log.Instance.Write("TOKEN TASK: New token generated - next token will be generated in 20 minutes");
                    }

                }


                if (CancelToken.IsCancellationRequested == false)
                {
                    CancelToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(UpdateTokenFrequency));
                }
            }
        }
    }
}
