/*
 * A WPF window that hosts a WebView2 page for confirming tax document printing. The constructor
 * parses the incoming JSON and keeps the token and address. Once the window has loaded, the
 * browser gets a user data folder, a host object for page script and an auth cookie, and then
 * navigates. After each completed navigation the current TaxPrintData is pushed to the page. The
 * page's replies replace that data through the bridge, and the caller reads it after the window
 * closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using SOLRIFENEndpoints;
using SOLRIFEN.Drivers.TaxDocAdder.Properties;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace SOLRIFEN.Drivers.TaxDocAdder
{
    public partial class DocForm : Window, IDocForm
    {
        /// <summary>
        /// Cookie name under which the token is handed to the page's host.
        /// </summary>
        private const string AuthCookieKey = "UDSLongToken";
        #region Properties

        public TaxPrintData TaxPrintData { get; set; }

        public static readonly DependencyProperty WindowTitleProperty =
            DependencyProperty.Register(nameof(WindowTitle), typeof(string), typeof(DocForm),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Set only after navigation starts, so a second load skips rebuilding the environment, the
        /// host object and the cookie.
        /// </summary>
        private bool webView2Initialized;
        private readonly TaxPrintBrowserInterop _interop;

        public string WindowTitle
        {
            get => (string)GetValue(WindowTitleProperty);
            set => SetValue(WindowTitleProperty, value);
        }
        private string UdsLongToken { get; set; }
        private Uri Uri { get; set; }
        #endregion

        #region Constructor

        public DocForm(string token, Uri uri, string taxPrintJson)
        {
            TaxPrintData = JsonConvert.DeserializeObject<TaxPrintData>(taxPrintJson);

            // A blank or missing event name falls back to the initialize event, so the first push
            // to the page is always named.
            if (string.IsNullOrWhiteSpace(TaxPrintData.EventName))
                TaxPrintData.EventName = "printConfirmationInitialize";

            UdsLongToken = token;
            Uri = uri;

            InitializeComponent();
            // Exposes the id of the constructing thread to bindings. ShowUI builds the window on
            // its own STA thread, so this is that thread's id.
            DataContext = new
            {
                SOLRIFENMainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId
            };
            WindowTitle = Properties.Resources.Title;

            // Created after InitializeComponent, because Browser, the WebView2 control, exists
            // only from that point.
            _interop = new TaxPrintBrowserInterop(this, Browser);
        }

        #endregion

        #region Methods

        private async void InitializeWebviewerAsync()
        {
            if (webView2Initialized) return;

            // If the control is not yet loaded and visible, setup is skipped and the flag stays
            // false.
            if (!Browser.IsLoaded || !Browser.IsVisible) return;

            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The data folder sits beside the assembly, so C:\App\bin gives C:\App\bin\WebView2.
            string userDataFolder = $"{baseDir}\\WebView2";

            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await Browser.EnsureCoreWebView2Async(env);

            var solrifenUserPreferences = new UserPreferencesFile();

            if (solrifenUserPreferences.ShowPrintAppDevTools)
            {
                Browser.CoreWebView2.OpenDevToolsWindow();
            }

            // Attached before the first Navigate so that the initial page load triggers the data
            // push.
            Browser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

            // The injected script runs before page scripts in every document. It lets the page
            // call window.taxPrintInterface methods synchronously instead of through the async
            // proxy.
            Browser.CoreWebView2.AddHostObjectToScript("taxPrintInterface", _interop);
            await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                @"window.taxPrintInterface = window.chrome.webview.hostObjects.sync.taxPrintInterface"
            );

            // The cookie is scoped to the target host with the default path. It is marked secure,
            // so it is sent only over HTTPS.
            var cookie = Browser.CoreWebView2.CookieManager.CreateCookie(AuthCookieKey, UdsLongToken, Uri.Host, null);
            cookie.IsSecure = true;
            Browser.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
            Browser.CoreWebView2.Navigate(Uri.ToString());
            webView2Initialized = true;
        }

        /// <summary>
        /// Fires after every navigation, reloads included, so the page gets the current
        /// TaxPrintData each time.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _interop.SendToBrowser(TaxPrintData);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeWebviewerAsync();
        }

        public void DisposeBrowserAndClose()
        {
            // Runs on the window's dispatcher so callers on other threads can close it. The
            // browser is disposed before the window closes.
            Dispatcher.Invoke(() =>
            {
                Browser.Dispose();
                Close();
            });
        }

        /// <summary>
        /// Explicit interface member that forwards to Window.Close.
        /// </summary>
        void IDocForm.Close()
        {
            Close();
        }

        public void GetTaxPrintDataFromBrowser(string jsonTaxPrintData)
        {
            TaxPrintData = JsonConvert.DeserializeObject(jsonTaxPrintData) as TaxPrintData;
        }

        public void SetTaxPrintDataToBrowser(TaxPrintData taxPrintData)
        {
            TaxPrintData = taxPrintData;
        }

        #endregion
    }
}
