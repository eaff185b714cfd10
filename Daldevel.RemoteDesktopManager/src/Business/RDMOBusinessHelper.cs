using System.Xml.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the data sources keep beside an entry to find it without reading it.
    /// </summary>
    public static class RDMOBusinessHelper
    {
        /// <summary>
        /// The entry's searchable fields as XML (the MetaData column of database data sources):
        /// name, folder, type and host.
        /// </summary>
        public static string GetMetaDataString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return new XElement("MetaData",
                new XElement("Name", connection.Name ?? string.Empty),
                new XElement("GroupName", connection.Group ?? string.Empty),
                new XElement("ConnectionType", connection.ConnectionType),
                new XElement("ConnectionSubType", connection.ConnectionSubType ?? string.Empty),
                new XElement("Host", connection.Host ?? string.Empty)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
