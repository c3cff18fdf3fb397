using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// Sets appSettings keys in the build folder's TaskUIApp.exe.config, which the TaskUIApp
    /// processes a test starts read (e.g. Domain = the stand-in's address, UserDocumentsLocation =
    /// a temporary folder); Dispose puts the file back as it was.
    /// </summary>
    public sealed class TaskUIAppConfig : IDisposable
    {
        private static readonly string FilePath = Path.Combine(TaskUIAppRunner.BuildFolder, "TaskUIApp.exe.config");
        private readonly string _original = File.ReadAllText(FilePath);

        public TaskUIAppConfig(params (string Key, string Value)[] settings)
        {
            var config = XDocument.Parse(_original);
            var appSettings = config.Root.Element("appSettings");
            foreach (var setting in settings)
            {
                var add = appSettings.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == setting.Key);
                if (add == null)
                {
                    appSettings.Add(add = new XElement("add", new XAttribute("key", setting.Key)));
                }
                add.SetAttributeValue("value", setting.Value);
            }
            config.Save(FilePath);
        }

        public void Dispose()
        {
            File.WriteAllText(FilePath, _original);
        }
    }
}
