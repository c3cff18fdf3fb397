namespace SOLRIFENEndpoints
{
    /// <summary>
    /// A local file to upload into a folder or project with DocumentsEndpoints: File is its local
    /// path, Name the name it is stored under. Folder and Drawer carry the print job's values.
    /// </summary>
    public class Document
    {
        public string Name { get; set; }
        public string Folder { get; set; }
        public string File { get; set; }
        public string Drawer { get; set; }
    }
}
