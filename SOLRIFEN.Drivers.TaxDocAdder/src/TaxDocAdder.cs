/*
 * A COM-visible component that a host process creates by ProgId. Initialize stores the token and
 * address. ShowUI then opens the document window on its own STA thread with its own dispatcher
 * loop and blocks until that thread ends. When the window closes, its final TaxPrintData is
 * serialized and returned; without Initialize, the input comes back unchanged. An assembly
 * resolver loads dependencies from the component's folder, and Win32 calls raise the new window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Windows.Interop;
using System.Windows.Threading;

namespace SOLRIFEN.Drivers.TaxDocAdder
{
    [ComVisible(true)]
    public interface IUIComponent
    {
        bool Initialize(string token, string uri);
        string ShowUI(string data);
    }

    [ComVisible(true)]
    [Guid("CF8BD7DA-F0D5-44F8-B735-9EAB24E4FC7F")]
    [ProgId("SolbenorDocuments.Integration.TaxDocAdder")]
    public class TaxDocAdder : IUIComponent
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd,
            out uint lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AttachThreadInput(uint idAttach,
            uint idAttachTo, bool fAttach);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        /// <summary>
        /// Attaching input between the foreground window's thread and this window's thread lets
        /// BringWindowToTop take effect. The attachment is undone immediately afterwards.
        /// </summary>
        private void AllowFocus(IntPtr h)
        {
            uint procId;
            var foreId = GetWindowThreadProcessId(GetForegroundWindow(), out procId);
            var appId = GetWindowThreadProcessId(h, out procId);
            if (foreId != appId)
            {
                AttachThreadInput(foreId, appId, true);
                BringWindowToTop(h);
                AttachThreadInput(foreId, appId, false);
            }
            else BringWindowToTop(h);
        }

        private static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            string assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
            string assemblyFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
            return File.Exists(assemblyFile) ? Assembly.LoadFile(assemblyFile) : null;
        }

        private string UdsLongToken { get; set; }

        private Uri Uri { get; set; }

        private bool Initialized { get; set; }

        public bool Initialize(string token, string uri)
        {
            UdsLongToken = token;
            // A malformed or relative string throws here, before Initialized is set.
            Uri = new Uri(uri);
            Initialized = true;
            return Initialized;
        }

        public string ShowUI(string taxPrintJson)
        {
            if (!Initialized) return taxPrintJson;

            string ret = taxPrintJson;
            // Removed first, so repeated calls keep one registration.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(Resolver);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Resolver);

            // The window gets a dedicated STA thread, as WPF requires. Dispatcher.Run keeps that
            // thread processing messages until InvokeShutdown is called.
            var thr = new Thread(() =>
            {
                var df = new DocForm(UdsLongToken, Uri, taxPrintJson);
                df.Topmost = true;
                df.Show();
                AllowFocus(new WindowInteropHelper(df).Handle);
                // Closing stops this thread's dispatcher, which ends Dispatcher.Run and the
                // thread. It also stores the final data in ret, which the calling thread reads
                // after polling.
                df.Closed += (sender, e) =>
                {
                    df.Dispatcher.InvokeShutdown();
                    ret = JsonConvert.SerializeObject(df.TaxPrintData);
                };
                Dispatcher.Run();
            });
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
            // The caller is blocked here, and its return can lag the window's close by up to one
            // second.
            while (thr.IsAlive)
            {
                Thread.Sleep(1000);
            }

            return ret;
        }
    }
}
