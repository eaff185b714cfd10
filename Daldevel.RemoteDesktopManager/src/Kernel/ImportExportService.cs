using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The import and export of entries, through the registered IImportExportService.
    /// </summary>
    public static class ImportExportService
    {
        private static IImportExportService Service => ServiceLocator.Get<IImportExportService>();

        public static string GetXmlNode(string name, string value)
        {
            return Service.GetXmlNode(name, value);
        }

        /// <summary>
        /// Writes the entries as they are stored (credentials and folders kept) to an export file.
        /// </summary>
        public static void ExportToRDMFile(string fileName, Connection[] connections)
        {
            Service.ExportToRDMFile(fileName, connections, true, false, false);
        }

        /// <summary>
        /// Writes the entries to an HTML page (HtmlExportManager), without their passwords.
        /// </summary>
        public static void ExportConnectionToHtmlFile(string fileName, Connection[] connections)
        {
            Service.ExportConnectionToHtmlFile(connections, fileName, null);
        }

        public static void ExportDataSource(string fileName, BaseConnectionDataSource dataSource)
        {
            Service.ExportDataSource(fileName, dataSource);
        }

        public static BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            return Service.ImportDataSource(fileName);
        }

        /// <summary>
        /// The entries of the export file saved to the current data source under currentGroup.
        /// </summary>
        public static Connection[] ImportFromRDMFile(string currentGroup, string fileName)
        {
            return Service.ImportFromRDMFile(currentGroup, fileName).Connections;
        }
    }
}
