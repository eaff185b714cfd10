using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The import and export of entries as the code reaches them.
    /// </summary>
    public static class ImportExportService
    {
        /// <summary>
        /// One XML element holding the value (see ExportXmlManager.GetXmlNode).
        /// </summary>
        public static string GetXmlNode(string name, string value)
        {
            return ExportXmlManager.GetXmlNode(name, value);
        }

        /// <summary>
        /// Writes the entries to an export file: their XML under a Connections root, the form an
        /// XML data source reads.
        /// </summary>
        public static void ExportToRDMFile(string fileName, Connection[] connections)
        {
            var serializer = new XmlSerializer(typeof(Connection[]), new XmlRootAttribute("Connections"));
            using (var stream = File.Create(fileName))
            {
                serializer.Serialize(stream, connections ?? new Connection[0]);
            }
        }
    }
}
