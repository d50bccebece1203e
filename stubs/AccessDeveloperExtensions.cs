// Stand-in für die Access Developer Extensions (AccessDE), die hier nicht laufen können.
// Stands in for the Access Developer Extensions add-in, which cannot run on this machine.
using System.IO;
using System.Xml.Linq;

namespace AccessDE
{
    public class AccessDeveloperExtensions
    {
        /// <summary>
        /// Erstellt das Installationspaket im Zielordner der Einstellungen.
        /// (Das Paket enthält hier nur die Einstellungsdatei.)
        /// </summary>
        public void CreateInstallPackage(string settingsPath)
        {
            XElement settings = XElement.Load(settingsPath);
            string destinationFolder = settings.Element("OutputOptions").Element("DestinationFolder").Value;
            Directory.CreateDirectory(destinationFolder);
            File.Copy(settingsPath, Path.Combine(destinationFolder, Path.GetFileName(settingsPath)), true);
        }
    }
}
