using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Export files of entries: the entries' XML under a Connections root (the form an XML data
    /// source reads), read back by the import; and the CSV, HTML, XML and RDP exports.
    /// </summary>
    public class DefaultImportExportService : IImportExportService
    {
        /// <summary>
        /// Built from the type itself: the pregenerated serializers assembly that
        /// DataSourceExporter names is not part of this program, and this constructor does not
        /// look for it.
        /// </summary>
        private static readonly XmlSerializer dataSourceSerializer = new XmlSerializer(typeof(DataSourceExporter), new XmlRootAttribute(nameof(DataSourceExporter)));

        private static readonly XmlSerializer connectionsSerializer = new XmlSerializer(typeof(Connection[]), new XmlRootAttribute("Connections"));

        public void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false)
        {
            if (!ignoreIfEmpty || !string.IsNullOrEmpty(value))
            {
                xml.AppendLine(this.GetXmlNode(name, value));
            }
        }

        /// <summary>
        /// The names of the entries whose host is the computer or the IP address, comma
        /// separated; empty when there are none.
        /// </summary>
        public string ExistList(string computer, string ip)
        {
            var hosts = new[] { computer, ip }.Where(h => !string.IsNullOrEmpty(h));
            return string.Join(", ", ConnectionService.Connections.Where(c => hosts.Contains(ConnectionTypeManager.GetHost(c), StringComparer.OrdinalIgnoreCase)).Select(c => c.Name));
        }

        /// <summary>
        /// One row per entry: name, folder, type, then the columns of its type. Without a
        /// password the file is plain text and holds no passwords; with one it holds them and is
        /// encrypted with it.
        /// </summary>
        public void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password)
        {
            var withPassword = !string.IsNullOrEmpty(password) && !SecurityManager.RevealPasswordDisabled;
            var rows = connections.Select(c =>
            {
                var descriptor = ConnectionTypeManager.Find(c);
                var columns = descriptor?.GetCsvColumns(c) ?? new string[0];
                var values = descriptor?.GetCsvValues(c, withPassword) ?? new string[0];
                var row = new Dictionary<string, string> { ["Name"] = c.Name, ["Group"] = c.Group, ["Type"] = ConnectionTypeManager.GetTypeName(c) };
                for (var i = 0; i < columns.Length && i < values.Length; i++)
                {
                    row[columns[i]] = values[i];
                }

                return row;
            }).ToList();
            var header = rows.SelectMany(r => r.Keys).Distinct().ToArray();
            var csv = new Csv();
            csv.AddRow(header);
            rows.ForEach(r => csv.AddRow(header.Select(h => r.TryGetValue(h, out var v) ? v : string.Empty).ToArray()));
            WriteExport(fileName, csv.ToString(), password);
        }

        /// <summary>
        /// The HTML export page; with a password its protected values (passwords included) are
        /// encrypted with it, and the page asks for it to show them.
        /// </summary>
        public void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password)
        {
            var parameters = new HtmlExportParameters { IncludeConnectionPassword = !string.IsNullOrEmpty(password), Password = string.IsNullOrEmpty(password) ? null : password.ToSecureString() };
            File.WriteAllText(fileName, HtmlExportService.Export(connections.ToList(), Path.GetFileNameWithoutExtension(fileName), parameters), Encoding.UTF8);
        }

        /// <summary>
        /// Each entry as its type writes it (ConnectionTypeDescriptor.ExportToXml) under a
        /// Connections root; with a password the file is encrypted with it.
        /// </summary>
        public void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password)
        {
            var xml = new StringBuilder("<Connections>").AppendLine();
            foreach (var connection in connections)
            {
                xml.Append(ConnectionTypeManager.Find(connection)?.ExportToXml(connection));
            }

            WriteExport(fileName, xml.Append("</Connections>").ToString(), password);
        }

        /// <summary>
        /// Writes the data source's settings (not its entries) to a file that ImportDataSource
        /// reads back, e.g. to set up the same data source on another computer.
        /// </summary>
        public void ExportDataSource(string fileName, BaseConnectionDataSource dataSource)
        {
            var exporter = new DataSourceExporter();
            exporter.DataSourceList.Add(dataSource);
            using (var stream = File.Create(fileName))
            {
                dataSourceSerializer.Serialize(stream, exporter);
            }
        }

        /// <summary>
        /// Writes the entries' XML. Copies are written: without credentials each loses them,
        /// with removeAllGroups each is put at the root; inludeRelated adds the credential
        /// entries they link to; a master key encrypts the file (ReadConnectionsFromRDMFile then
        /// asks for it); logExport writes the export to the application log.
        /// </summary>
        public void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool inludeRelated, SecureString masterKey = null, bool removeAllGroups = false)
        {
            var list = (connections ?? new Connection[0]).ToList();
            if (inludeRelated)
            {
                list.AddRange(ConnectionService.Connections.Where(c => !list.Contains(c) && list.Any(e => string.Equals(e.CredentialConnectionID, c.ID.ToString(), StringComparison.OrdinalIgnoreCase))));
            }

            var copies = list.Select(c => c.Clone()).ToArray();
            foreach (var copy in copies)
            {
                if (!includeCredentials)
                {
                    copy.ClearCredential();
                }

                if (removeAllGroups)
                {
                    copy.Group = string.Empty;
                }
            }

            using (var stream = new MemoryStream())
            {
                connectionsSerializer.Serialize(stream, copies);
                WriteExport(fileName, Encoding.UTF8.GetString(stream.ToArray()), masterKey?.FromSecureString());
            }

            if (logExport)
            {
                LogManager.LogInfo($"{copies.Length} entries exported to {fileName}");
            }
        }

        public void ExportToRDPFile(Connection connection, string fileName, OpenConnectionMode openConnectionMode)
        {
            File.WriteAllText(fileName, this.WriteToRDP(connection, openConnectionMode));
        }

        public string GetXmlNode(string name, string value)
        {
            return ExportXmlManager.GetXmlNode(name, value);
        }

        /// <summary>
        /// The data sources of a file written by ExportDataSource; they are not added to the list
        /// of data sources.
        /// </summary>
        public BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var exporter = (DataSourceExporter)dataSourceSerializer.Deserialize(stream);
                return exporter.DataSources;
            }
        }

        public ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null)
        {
            return this.ImportFromRDMFile(currentGroup, this.ReadConnectionsFromRDMFile(fileName), true, parameters);
        }

        /// <summary>
        /// Adds the entries to the current data source as new entries (each gets a new ID, so an
        /// entry imported twice is two entries), placed under currentGroup when one is given (an
        /// entry's own folder is kept beneath it). The result holds the entries saved (an entry
        /// the data source did not save, e.g. a read-only one, is left out).
        /// </summary>
        public ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null)
        {
            var dataSource = ConnectionService.DataSource;
            if (callBeforeImportFromFile)
            {
                connections = dataSource.BeforeImportFromFile(connections);
            }

            var imported = new List<Connection>();
            foreach (var connection in connections)
            {
                connection.ID = Guid.NewGuid();
                connection.DataSourceID = dataSource.ID;
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    connection.Group = string.IsNullOrEmpty(connection.Group) ? currentGroup : currentGroup + "\\" + connection.Group;
                }

                MigrationConnectionManager.MigrateConnection(null, connection);
                if (dataSource.SaveConnection(connection).HasValue)
                {
                    imported.Add(connection);
                }
            }

            return new ImportResult { Connections = imported.ToArray() };
        }

        /// <summary>
        /// Imports the export files (.rdm, .xml) into currentGroup and adds an RDP entry linked to
        /// each .rdp file; unless silent, the user confirms each file first.
        /// </summary>
        public void ImportOrLinkFiles(IEnumerable<string> fileNames, bool silent, string currentGroup)
        {
            foreach (var fileName in fileNames)
            {
                if (!silent && !UIService.ShowConfirmationMessage(string.Format(MsgResources.ImportTheFileX, fileName), true, MessageBoxIcon.Question))
                {
                    continue;
                }

                if (string.Equals(Path.GetExtension(fileName), ".rdp", StringComparison.OrdinalIgnoreCase))
                {
                    var link = new Connection { ID = Guid.NewGuid(), Name = Path.GetFileNameWithoutExtension(fileName), ConnectionType = ConnectionType.RDPConfigured, Group = currentGroup, RDPFileName = fileName };
                    ConnectionService.DataSource.SaveConnection(link);
                }
                else
                {
                    this.ImportFromRDMFile(currentGroup, fileName);
                }
            }
        }

        /// <summary>
        /// The entries of a file written by ExportToRDMFile (or an XML data source's file); an
        /// encrypted one is opened with the master key the user gives. An empty array when the
        /// file holds none.
        /// </summary>
        public Connection[] ReadConnectionsFromRDMFile(string fileName)
        {
            var text = File.ReadAllText(fileName);
            if (!text.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                text = EncryptionManager.DecryptBasic(text, UIService.ShowAskMasterKey() ?? string.Empty);
            }

            using (var reader = new StringReader(text))
            {
                return connectionsSerializer.Deserialize(reader) as Connection[] ?? new Connection[0];
            }
        }

        /// <summary>
        /// The .rdp file of the entry: its host and port, user name and domain, console session
        /// and size; embedded it opens in a window, else full screen.
        /// </summary>
        public string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var rdp = new StringBuilder();
            rdp.AppendLine("full address:s:" + ConnectionTypeManager.GetHostWithPort(connection));
            rdp.AppendLine("username:s:" + ConnectionTypeManager.GetHostUserName(connection));
            rdp.AppendLine("domain:s:" + ConnectionTypeManager.GetHostDomain(connection));
            rdp.AppendLine("administrative session:i:" + (connection.Console ? 1 : 0));
            rdp.AppendLine("screen mode id:i:" + (openConnectionMode == OpenConnectionMode.Embedded ? 1 : 2));
            rdp.AppendLine("desktopwidth:i:" + connection.RdpScreenWidth);
            rdp.AppendLine("desktopheight:i:" + connection.RdpScreenHeight);
            return rdp.ToString();
        }

        private static void WriteExport(string fileName, string text, string password)
        {
            File.WriteAllText(fileName, string.IsNullOrEmpty(password) ? text : EncryptionManager.EncryptBasic(text, password), new UTF8Encoding(false));
        }
    }
}
