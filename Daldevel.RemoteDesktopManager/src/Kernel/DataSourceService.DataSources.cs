using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The list of data sources and the current one, kept in the data sources file of the
    /// settings folder (FileService.DataSourcesFileName). The first start gets the local data
    /// source, the XML file Connections.xml in the settings folder.
    /// </summary>
    public static partial class DataSourceService
    {
        /// <summary>
        /// The name of the data source the first start makes.
        /// </summary>
        public const string LocalDataSourceName = "Local Data Source";

        private static readonly object fileLock = new object();

        /// <summary>
        /// The file the list was read from, where it is saved; null before LoadDataSources.
        /// </summary>
        private static string dataSourcesFileName;

        private static XmlSerializer serializer;

        /// <summary>
        /// The data sources, in the order the user sees them.
        /// </summary>
        public static SortableBindingList<BaseConnectionDataSource> DataSourceList { get; private set; } = new SortableBindingList<BaseConnectionDataSource>();

        /// <summary>
        /// Whether the current data source is open and its entries can be read.
        /// </summary>
        public static bool IsReady => DataSource != null && DataSource.IsReady;

        /// <summary>
        /// The kinds of data source the file may hold: every concrete data source class of the
        /// program.
        /// </summary>
        private static Type[] KnownDataSourceTypes => TypeDiscovery.GetCreatableTypes(typeof(BaseConnectionDataSource)).OrderBy(t => t.FullName).ToArray();

        private static XmlSerializer Serializer => serializer ?? (serializer = new XmlSerializer(typeof(DataSourceConfiguration), KnownDataSourceTypes));

        /// <summary>
        /// Adds the data source to the list and saves the list.
        /// </summary>
        public static void AddDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null || DataSourceList.Contains(dataSource))
            {
                return;
            }

            DataSourceList.Add(dataSource);
            SaveDataSources();
        }

        /// <summary>
        /// Makes the data source the current one: it is opened (Initialize, Login, its second
        /// factor, and its database upgraded when needed), its settings, security provider and
        /// user security are loaded, and its entries read; its personal vault is joined where it
        /// offers one. False when it could not be opened (the user was told why); it is the
        /// current one all the same, not ready and without entries.
        /// </summary>
        public static bool ChangeDataSource(BaseConnectionDataSource dataSource)
        {
            DataSource?.BeforeUnselect();
            DataSource = dataSource;
            CurrentSessionState = new DataSourceSessionState();
            DataSourceSettings = new DataSourceSettings();
            RepositoryManager.RepositoryID = dataSource?.RepositoryID ?? string.Empty;
            RepositoryManager.RepositoryName = string.Empty;

            var opened = dataSource != null && Open(dataSource);
            ConnectionService.IsReady = opened;
            PrivateDataSource = opened && dataSource.Security.IsPrivateVaultDatabaseSupported ? new PrivateVaultConnectionDataSource(dataSource) : null;
            if (opened)
            {
                SecurityProviderManager.LoadProvider(DataSourceSettings);
                SecurityManager.LoadSecurity(dataSource);
                dataSource.AfterSelect();
            }

            // A data source that could not be opened has told the user why once; it shows no
            // entry rather than failing (and telling) again.
            if (opened)
            {
                ConnectionService.RefreshConnections();
                if (MigrationConnectionManager.MigrateDataSource(dataSource, ConnectionService.Connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.ConnectionRoot), ConnectionService.Connections))
                {
                    ConnectionService.RefreshConnections();
                }
            }
            else
            {
                ConnectionService.ClearConnections();
            }

            SaveDataSources();
            return opened;
        }

        /// <summary>
        /// A new XML data source for the user's private vault, kept beside the settings.
        /// </summary>
        public static BaseConnectionDataSource CreatePrivateVaultXmlDataSource()
        {
            return new XmlConnectionDataSource
            {
                Name = "Private Vault",
                FileName = Path.Combine(FileService.ApplicationDataDirectory, "PrivateVault.xml")
            };
        }

        /// <summary>
        /// The data source of the list with that ID; null when there is none.
        /// </summary>
        public static BaseConnectionDataSource FindDataSource(Guid dataSourceID)
        {
            return DataSourceList.FirstOrDefault(d => d.ID == dataSourceID);
        }

        /// <summary>
        /// Reads the list of data sources and opens the current one. A missing or unreadable file
        /// (the first start) gives the local data source.
        /// </summary>
        public static void LoadDataSources()
        {
            dataSourcesFileName = FileService.DataSourcesFileName;
            var configuration = ReadConfiguration(dataSourcesFileName);
            DataSourceList = new SortableBindingList<BaseConnectionDataSource>(configuration?.DataSources?.Where(d => d != null) ?? new BaseConnectionDataSource[0]);
            if (DataSourceList.Count == 0)
            {
                DataSourceList.Add(new XmlConnectionDataSource
                {
                    Name = LocalDataSourceName,
                    FileName = Path.Combine(FileService.ApplicationDataDirectory, "Connections.xml"),
                    IsDefault = true
                });
            }

            var current = (configuration == null ? null : FindDataSource(configuration.CurrentDataSourceID))
                ?? DataSourceList.FirstOrDefault(d => d.IsDefault)
                ?? DataSourceList[0];
            ChangeDataSource(current);
        }

        /// <summary>
        /// Takes the data source out of the list (the current one stays open until another is
        /// chosen) and saves the list.
        /// </summary>
        public static void RemoveDataSource(BaseConnectionDataSource dataSource)
        {
            if (dataSource != null && DataSourceList.Remove(dataSource))
            {
                SaveDataSources();
            }
        }

        /// <summary>
        /// Writes the list and the current data source to the data sources file it was read from
        /// (through a temporary file, so a failed write leaves the old one whole). Nothing is
        /// written before the list was loaded.
        /// </summary>
        public static void SaveDataSources()
        {
            var fileName = dataSourcesFileName;
            if (fileName == null)
            {
                return;
            }

            var configuration = new DataSourceConfiguration
            {
                CurrentDataSourceID = DataSource?.ID ?? Guid.Empty,
                DataSources = DataSourceList.ToList()
            };

            lock (fileLock)
            {
                try
                {
                    var temporary = fileName + ".tmp";
                    using (var stream = File.Create(temporary))
                    {
                        Serializer.Serialize(stream, configuration);
                    }

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    File.Move(temporary, fileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
                {
                    LogManager.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Opens the data source; false when it can't be (told to the user by the data source) or
        /// its sign-in or password prompt was cancelled.
        /// </summary>
        private static bool Open(BaseConnectionDataSource dataSource)
        {
            try
            {
                if (!dataSource.Initialize())
                {
                    return false;
                }

                dataSource.Login();
                if (dataSource.UserCancelled || !dataSource.UnlockTwoFactor(true))
                {
                    return false;
                }

                var upgrader = dataSource.Upgrader;
                if (upgrader != null && upgrader.IsUpgradeRequired && !upgrader.Upgrade(false, null) && !OptionManager.Options.AllowNonUpgradedDataSource)
                {
                    return false;
                }

                DataSourceSettings = dataSource.GetDataSourceSettings() ?? new DataSourceSettings();
                return true;
            }
            catch (Exception ex)
            {
                if (!dataSource.HandleLoadError(ex))
                {
                    LogManager.LogError(ex);
                }

                return false;
            }
        }

        private static DataSourceConfiguration ReadConfiguration(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                lock (fileLock)
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        return (DataSourceConfiguration)Serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                LogManager.LogError(ex);
                return null;
            }
        }
    }
}
