/*
 * Declares import and export of connections. The CSV, HTML and XML exports each take a password.
 * RDP output is either written to a file or returned as a string. Data sources can be exported and
 * imported, and the RDM imports return an ImportResult.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImportExportService : IService
    {
        /// <summary>
        /// Writes into the caller's StringBuilder, while GetXmlNode returns a string for the same
        /// name and value pair; ignoreIfEmpty defaults to false.
        /// </summary>
        void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false);

        string ExistList(string computer, string ip);

        void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password);

        void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password);

        void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password);

        void ExportDataSource(string fileName, BaseConnectionDataSource dataSource);

        /// <summary>
        /// masterKey is a SecureString that defaults to null and removeAllGroups defaults to false,
        /// so only the first five arguments are required.
        /// </summary>
        void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool inludeRelated, SecureString masterKey = null, bool removeAllGroups = false);

        void ExportToRDPFile(Connection connection, string fileName, OpenConnectionMode openConnectionMode);

        string GetXmlNode(string name, string value);

        BaseConnectionDataSource[] ImportDataSource(string fileName);

        ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null);

        /// <summary>
        /// This overload takes Connection objects that are already loaded instead of a file name,
        /// and callBeforeImportFromFile defaults to true.
        /// </summary>
        ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null);

        void ImportOrLinkFiles(IEnumerable<string> fileNames, bool silent, string currentGroup);

        Connection[] ReadConnectionsFromRDMFile(string fileName);

        string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode);
    }
}
