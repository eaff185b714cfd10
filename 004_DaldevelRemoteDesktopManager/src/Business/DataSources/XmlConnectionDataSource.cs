using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source that keeps its entries in one XML file.
    /// </summary>
    public class XmlConnectionDataSource : IConnectionDataSource
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Connection[]), new XmlRootAttribute("Connections"));

        public XmlConnectionDataSource()
        {
            this.ID = Guid.NewGuid();
        }

        public string FileName { get; set; }

        public Guid ID { get; set; }

        public bool IsDataSourceSettingsSupported => false;

        public bool IsEnterpriseDataSource => false;

        public bool IsOffline => false;

        public bool IsReadOnly { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Kept in the data source's definition, with the list of data sources.
        /// </summary>
        public DataSourceUserSettings UserSettings { get; set; } = new DataSourceUserSettings();

        /// <summary>
        /// An XML file keeps the user's settings in the data source's definition: nothing more to
        /// write here.
        /// </summary>
        public void SaveUserSettings()
        {
        }

        /// <summary>
        /// The file has no users of its own.
        /// </summary>
        public SecuritySubDataSource Security { get; } = new SecuritySubDataSource();

        /// <summary>
        /// An XML file is not shared with other users: it keeps no states.
        /// </summary>
        public StateSubDataSource State { get; } = new StateSubDataSource();

        public bool DeleteConnection(Connection connection)
        {
            var connections = this.GetConnections().ToList();
            var removed = connections.RemoveAll(c => c.ID == connection.ID) > 0;
            if (removed)
            {
                this.Write(connections);
            }

            return removed;
        }

        /// <summary>
        /// The entries of the file; none while the file does not exist.
        /// </summary>
        public Connection[] GetConnections()
        {
            if (!File.Exists(this.FileName))
            {
                return new Connection[0];
            }

            using (var stream = File.OpenRead(this.FileName))
            {
                return (Connection[])serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Adds the entry, or replaces the one with its ID.
        /// </summary>
        public bool? SaveConnection(Connection connection)
        {
            if (this.IsReadOnly)
            {
                return false;
            }

            var connections = this.GetConnections().ToList();
            var index = connections.FindIndex(c => c.ID == connection.ID);
            if (index < 0)
            {
                connections.Add(connection);
            }
            else
            {
                connections[index] = connection;
            }

            this.Write(connections);
            return true;
        }

        public override string ToString()
        {
            return this.Name;
        }

        private void Write(List<Connection> connections)
        {
            var temporary = this.FileName + ".tmp";
            using (var stream = File.Create(temporary))
            {
                serializer.Serialize(stream, connections.ToArray());
            }

            if (File.Exists(this.FileName))
            {
                File.Delete(this.FileName);
            }

            File.Move(temporary, this.FileName);
        }
    }
}
