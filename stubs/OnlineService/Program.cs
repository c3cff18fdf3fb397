// Stand-in for the SOLRIFEN online service (not product code): the command line that runs it.
using System;
using System.Threading;

namespace SOLRIFEN.Stubs
{
    public static class Program
    {
        /// <summary>
        /// args[0]: the loopback address to listen on (http://127.0.0.1:PORT/); args[1]: the data
        /// folder. Serves until stdin closes or Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SOLRIFEN.OnlineService.exe http://127.0.0.1:PORT/ DATAFOLDER");
                return 2;
            }

            using (var service = new OnlineService(args[0], args[1]))
            {
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
                service.Start();
                Console.WriteLine("SOLRIFEN online-service stand-in on " + service.Address + ", data in " + service.DataFolder);
                done.WaitOne();
            }

            return 0;
        }
    }
}
