/*
 * JSON-mapped types exchanged with the web page: a print request carrying an event name, a rename
 * flag and a list of per-document settings. The request also includes the window contract that the
 * browser bridge uses to replace that data and to close the dialog.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SOLRIFEN.Drivers.TaxDocAdder
{
    [JsonObject]
    public class DocumentPrintConfiguration
    {
        [JsonProperty(PropertyName = "selected")]
        public bool Selected { get; set; }

        [JsonProperty(PropertyName = "clientCode")]
        public string ClientCode { get; set; }

        [JsonProperty(PropertyName = "documentName")]
        public string DocumentName { get; set; }

        [JsonProperty(PropertyName = "destinationFolder")]
        public string DestinationFolder { get; set; }
    }

    [JsonObject]
    public class TaxPrintData
    {
        /// <summary>
        /// DocForm fills a blank value with the initialize event. The bridge closes the window when
        /// this holds the cancel or ok event name.
        /// </summary>
        [JsonProperty(PropertyName = "event")]
        public string EventName { get; set; }
        [JsonProperty(PropertyName = "renameDuplicates")]
        public bool RenameDuplicates { get; set; }
        [JsonProperty(PropertyName = "documents")]
        public List<DocumentPrintConfiguration> Documents { get; set; }
    }

    public interface IDocForm
    {
        void Close();
        void DisposeBrowserAndClose();
        TaxPrintData TaxPrintData { get; set; }
    }
}
