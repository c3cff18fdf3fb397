/*
 * Fetches the print application's published version and installer from the print application
 * route. Both methods append a file name to SessionManager.Route(DocumentServicesPrintApplication)
 * and call a new HttpClientWrapper, blocking until the result arrives. A version that fails to
 * parse and a failed installer download both return null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using SOLRIFENEndpoints.Utilities;

namespace SOLRIFENEndpoints.SOLRIFEN
{
    public class PrintEndpoints
    {
        private const string VersionFilename = "version.txt";
        private const string PackageFilename = "solbenor_link_installer.{0}.msi"; //0=cultureinfo, ex.:en_us

        /// <summary>
        /// Returns null when the response has no content or the body does not parse as a Version.
        /// </summary>
        public static Version GetVersion()
        {
            string uri = String.Format("{0}/{1}", SessionManager.Route(RoutingTableTypes.DocumentServicesPrintApplication), VersionFilename);
            using (HttpResponseMessage response = new HttpClientWrapper().Get(uri))
            {
                if (response.Content == null)
                    return null;

                // .Result blocks the calling thread until the body has been read.
                string contents = response.Content.ReadAsStringAsync().Result;
                try
                {
                    return new Version(contents);
                }
                catch
                {
                    /*This endpoint could just return an Html page saying there is no destination
                     * resource, don't want to give an invalid version number.
                    */
                    return null;
                }
            }
        }

        /// <summary>
        /// For culture en-US the file name becomes solbenor_link_installer.en_us.msi: the hyphen
        /// turns into an underscore and the text is lowercased.
        /// </summary>
        public static string GetInstallerPackageFile(CultureInfo culture)
        {
            string uri = String.Format("{0}/{1}",
                                       SessionManager.Route(RoutingTableTypes.DocumentServicesPrintApplication),
                                       String.Format(PackageFilename, culture.ToString().Replace('-', '_').ToLower()))
                                       ;
            string filename = String.Empty;
            try
            {
                using (var stream = new HttpClientWrapper().GetStream(uri))
                {
                    // GetTempFileName creates an empty temporary file that OpenWrite then fills;
                    // on success the file is left on disk and its path is returned to the caller.
                    filename = Path.GetTempFileName();
                    using (var fileStream = File.OpenWrite(filename))
                    {
                        // Wait blocks until the copy finishes, so the file is complete before its
                        // path is returned; copy errors arrive wrapped in an AggregateException
                        // and land in the catch.
                        stream.CopyToAsync(fileStream).Wait();
                        return filename;
                    }
                }
            }
            catch
            {
                // Deletes a partly written temporary file, so a failed download leaves nothing
                // behind before null is returned.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                return null;
            }
        }
    }
}
