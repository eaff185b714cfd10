using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// One entry row read from a database: the stored text (Value), then the XML once its
    /// security provider has read it back (Data), then the entry (Connection).
    /// </summary>
    public class DatabaseConnectionInformation : IDisposable
    {
        public int AttachmentCount { get; set; }

        public int AttachmentPrivateCount { get; set; }

        public Connection Connection { get; private set; }

        public Guid ConnectionID { get; set; }

        public string Data { get; private set; }

        public int HandbookCount { get; set; }

        public Guid? SecurityGroup { get; set; }

        public ISecurityProvider SecurityProvider { get; set; }

        public int TodoOpenCount { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Reads back every row, on several threads unless the options turn that off, and gives
        /// the entries that could be read; a row that fails is left without its Connection (and
        /// logged) so that one bad row does not stop the others.
        /// </summary>
        public static Connection[] DecryptAndDeserializeData(DatabaseConnectionDataSource dataSource, List<DatabaseConnectionInformation> items)
        {
            if (items == null || items.Count == 0)
            {
                return new Connection[0];
            }

            Action<DatabaseConnectionInformation> read = item =>
            {
                try
                {
                    item.DecryptData(dataSource);
                    item.DeserializeData(false);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug($"Entry {item.ConnectionID} could not be read: {ex.Message}", DebugLevel.Data);
                }
            };

            if (OptionManager.Options.DisableMultiThreadLoading)
            {
                items.ForEach(read);
            }
            else
            {
                Parallel.ForEach(items, read);
            }

            return items.Where(i => i.Connection != null).Select(i => i.Connection).ToArray();
        }

        /// <summary>
        /// Data becomes the entry's XML, read back from Value by the row's security provider (the
        /// data source's when the row has none); empty when that fails.
        /// </summary>
        public void DecryptData(DatabaseConnectionDataSource dataSource)
        {
            var provider = this.SecurityProvider ?? dataSource.SecurityProvider;
            try
            {
                this.Data = provider.Decrypt(dataSource, this.ConnectionID, this.Value);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"Entry {this.ConnectionID} could not be decrypted: {ex.Message}", DebugLevel.Data);
                this.Data = null;
            }
        }

        /// <summary>
        /// Connection becomes the entry read from Data; null when Data is empty or not an entry.
        /// </summary>
        public void DeserializeData(bool transformData)
        {
            this.Connection = null;
            if (string.IsNullOrEmpty(this.Data))
            {
                return;
            }

            try
            {
                var connection = SerializationManager.LoadObjectFromString<Connection>(this.Data, transformData);
                if (connection != null && connection.ID == Guid.Empty)
                {
                    connection.ID = this.ConnectionID;
                }

                this.Connection = connection;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"Entry {this.ConnectionID} could not be read: {ex.Message}", DebugLevel.Data);
            }
        }

        /// <summary>
        /// Lets go of the texts once the entry has been read.
        /// </summary>
        public void Dispose()
        {
            this.Value = null;
            this.Data = null;
            this.SecurityProvider = null;
        }
    }
}
