/*
 * Pairs a file to save with the location to save it to.
 */
namespace SystemTray {
    public class SaveLocallyInfo { 
        public string FileToSave { get; set; }
        public string LocationToSaveFile { get; set; }

    }



}
