using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The import and export of entries as the code reaches them.
    /// </summary>
    public static class ImportExportService
    {
        /// <summary>
        /// Built from the type itself: the pregenerated serializers assembly that
        /// DataSourceExporter names is not part of this program, and this constructor does not
        /// look for it.
        /// </summary>
        private static readonly XmlSerializer dataSourceSerializer = new XmlSerializer(typeof(DataSourceExporter), new XmlRootAttribute(nameof(DataSourceExporter)));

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

        /// <summary>
        /// Writes the data source's settings (not its entries) to a file that ImportDataSource
        /// reads back, e.g. to set up the same data source on another computer.
        /// </summary>
        public static void ExportDataSource(string fileName, BaseConnectionDataSource dataSource)
        {
            var exporter = new DataSourceExporter();
            exporter.DataSourceList.Add(dataSource);
            using (var stream = File.Create(fileName))
            {
                dataSourceSerializer.Serialize(stream, exporter);
            }
        }

        /// <summary>
        /// The data sources of a file written by ExportDataSource; they are not added to the list
        /// of data sources.
        /// </summary>
        public static BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var exporter = (DataSourceExporter)dataSourceSerializer.Deserialize(stream);
                return exporter.DataSources;
            }
        }

        /// <summary>
        /// Reads the entries of an export file written by ExportToRDMFile (or an XML data source's
        /// file); an empty array when the file holds none.
        /// </summary>
        public static Connection[] ReadConnectionsFromRDMFile(string fileName)
        {
            var serializer = new XmlSerializer(typeof(Connection[]), new XmlRootAttribute("Connections"));
            using (var stream = File.OpenRead(fileName))
            {
                return serializer.Deserialize(stream) as Connection[] ?? new Connection[0];
            }
        }

        /// <summary>
        /// Adds the entries of an export file to the current data source as new entries (each gets
        /// a new ID, so an entry imported twice is two entries), placed under currentGroup when
        /// one is given (an entry's own folder is kept beneath it). Returns the entries saved (an entry the data source
        /// did not save, e.g. a read-only one, is left out).
        /// </summary>
        public static Connection[] ImportFromRDMFile(string currentGroup, string fileName)
        {
            var imported = new System.Collections.Generic.List<Connection>();
            foreach (var connection in ReadConnectionsFromRDMFile(fileName))
            {
                connection.ID = System.Guid.NewGuid();
                connection.DataSourceID = ConnectionService.DataSource.ID;
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    connection.Group = string.IsNullOrEmpty(connection.Group) ? currentGroup : currentGroup + "\\" + connection.Group;
                }

                if (ConnectionService.DataSource.SaveConnection(connection).HasValue)
                {
                    imported.Add(connection);
                }
            }

            return imported.ToArray();
        }
    }
}
