// Stand-in for the SOLRIFEN online service (not product code): the print application's files
// that the tray program's updater reads (PrintEndpoints), kept in the data folder's
// PrintApplication folder: version.txt and the installer packages
// solbenor_link_installer.<culture>.msi.
using System.IO;

namespace SOLRIFEN.Stubs
{
    public partial class OnlineService
    {
        private const string PrintApplicationFolder = "PrintApplication";

        private void MapPrint()
        {
            // The routing table maps DocumentServicesPrintApplication to Address, so the files are
            // at the root.
            Map("GET", "/version.txt", request => PrintApplicationFile(request, "version.txt", "text/plain; charset=utf-8"));
            Map("GET", "/(?<file>solbenor_link_installer\\.[a-z_]*\\.msi)", request => PrintApplicationFile(request, request["file"], "application/x-msi"));
        }

        private Response PrintApplicationFile(Request request, string fileName, string contentType)
        {
            if (UserOf(request) == null)
            {
                return new Response(401);
            }

            string path = Path.Combine(DataFolder, PrintApplicationFolder, fileName);
            return File.Exists(path) ? Response.Bytes(File.ReadAllBytes(path), contentType) : new Response(404);
        }
    }
}
