/*
 * The object handed to page script as taxPrintInterface. The page calls notify with JSON to
 * replace the window's data, which closes the window on confirm or cancel, or calls CloseWindow to
 * close directly. The host pushes data the other way through SendToBrowser.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SOLRIFEN.Drivers.TaxDocAdder
{
    /// <summary>
    /// Together with ComVisible, this exposes the public methods so that WebView2 can call them
    /// from script.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class TaxPrintBrowserInterop
    {
        private readonly IDocForm _mExternalWpf;
        private readonly IWebView2 _mExternalBrowser;
        
        public TaxPrintBrowserInterop(IDocForm w, IWebView2 browser)
        {
            _mExternalWpf = w;
            _mExternalBrowser = browser;
        }

        public void notify(string jsonTaxPrintData)
        {
            _mExternalWpf.TaxPrintData = JsonConvert.DeserializeObject<TaxPrintData>(jsonTaxPrintData);

            // Only the cancel and ok events, matched case-insensitively, end the dialog; any other
            // event just stores the data.
            if (_mExternalWpf.TaxPrintData.EventName.Equals("printConfirmationCancel", System.StringComparison.OrdinalIgnoreCase) ||
                _mExternalWpf.TaxPrintData.EventName.Equals("printConfirmationOk", System.StringComparison.OrdinalIgnoreCase))
            {
                _mExternalWpf.DisposeBrowserAndClose();
            }
        }

        public async void SendToBrowser(TaxPrintData taxPrintData)
        {
            string jsonTaxPrintData = JsonConvert.SerializeObject(taxPrintData);
            // Serializing a second time turns the JSON into a quoted JavaScript string, so
            // {"event":"x"} becomes "{\"event\":\"x\"}" and receiveFromHost gets text.
            await _mExternalBrowser.ExecuteScriptAsync($"window.receiveFromHost({JsonConvert.SerializeObject(jsonTaxPrintData)})");
            // sending wijmo.Control.invalidateAll() to fix wijmo grids not updating values.
            await _mExternalBrowser.ExecuteScriptAsync($"wijmo.Control.invalidateAll();");
        }

        public void CloseWindow()
        {
            _mExternalWpf.DisposeBrowserAndClose();
        }
    }
}
