/*
 * Stores each user's document list as one JSON file named after the user id, in that user's folder
 * under the application data path. SetFilename must be called first: it fills the shared static
 * file name, user id and folder, and creates an empty file when none exists. ReadList and
 * WriteList rebuild the folder path from that state on every call and wrap the list with a version
 * number. Both swallow every exception, and reading then returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SOLRIFENEndpoints;
using Newtonsoft.Json;

namespace SystemTray.HelperClasses;
public static class SOLRIFENContentHandler
{
    /// <summary>
    /// Written into every saved file; a file with any other version passes through
    /// UpdateToCurrentVersion, which returns it as is.
    /// </summary>
    private static int _currentVersion = 1;
    private static string _fileName;
    private static string curPath;
    private static string _userId;

    public static List<SOLRIFENDocument> ReadList()
    {
        var solrifenContent = new SolrifenContent();
        try
        {
            initDirectory();
            string path = Path.Combine(curPath, _fileName);
            if (!File.Exists(path))
            {
                return new List<SOLRIFENDocument>();
            }

            using (StreamReader sr = new StreamReader(path))
            {
                var content = sr.ReadToEnd();
                solrifenContent = JsonConvert.DeserializeObject<SolrifenContent>(content);
                if (solrifenContent != null && solrifenContent.Version != _currentVersion)
                {
                    solrifenContent = UpdateToCurrentVersion(solrifenContent);
                }
            }

            // The empty file made by SetFilename deserializes to null, which yields an empty list
            // here.
            return solrifenContent != null ? solrifenContent.Documents : new List<SOLRIFENDocument>();
        }
        catch (Exception e)
        {
            return new List<SOLRIFENDocument>();
        }
    }

    public static void WriteList(List<SOLRIFENDocument> documents)
    {
        try
        {
            initDirectory();
            using (var sw = new StreamWriter(Path.Combine(curPath, _fileName)))
            {
                var solrifenContent = new SolrifenContent {Documents = documents, Version = _currentVersion};
                var serializedData = JsonConvert.SerializeObject(solrifenContent);
                sw.WriteLine(serializedData);
            }
        }
        catch (Exception e)
        {}
    }

    private static void initDirectory()
    {
        curPath = System.IO.Path.Combine(UserPreferencesFile.UserApplicationDataPath, _userId);
    }

    public static void SetFilename(string currentUserId)
    {
        _fileName = currentUserId + ".json";
        _userId = currentUserId;
        initDirectory();
        string path = Path.Combine(curPath, _fileName);
        if (File.Exists(path))
        {
            return;
        }
        // File.Create does not make directories, so the user's folder must already exist; nothing
        // here catches the error.
        using (var fs = File.Create(path))
        { }
    }

    private static SolrifenContent UpdateToCurrentVersion(SolrifenContent content)
    {
        return content;
    }
}

class SolrifenContent
{
    public int Version { get; set; }

    public List<SOLRIFENDocument> Documents;
}
