using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class OfflineManager
    {
        private static readonly Dictionary<Guid, BaseOfflineEngine> engines = new Dictionary<Guid, BaseOfflineEngine>();

        /// <summary>
        /// How the current data source may be used offline, all levels considered.
        /// </summary>
        public static OfflineMode OfflineMode
        {
            get
            {
                var dataSource = DataSourceService.DataSource;
                if (dataSource == null || !dataSource.SupportOfflineMode)
                {
                    return OfflineMode.NoOffline;
                }

                return PolicyManager.Policy.OfflineMode & dataSource.OfflineMode & DataSourceService.DataSourceSettings.OfflineMode & SecurityManager.CustomSecurity.OfflineMode;
            }
        }

        /// <summary>
        /// The kind of store the offline copies are kept in, as the options say.
        /// </summary>
        public static OfflineEngineType OfflineEngineType => OptionManager.Options.OfflineEngineType;

        /// <summary>
        /// The user's offline password, which protects the offline copies when the options ask
        /// for it.
        /// </summary>
        public static SecureString Password => OptionManager.Options.OfflinePassword;

        /// <summary>
        /// Whether the current data source may be used offline in that mode.
        /// </summary>
        public static bool AllowOffline(OfflineMode offlineMode)
        {
            var dataSource = DataSourceService.DataSource;
            return dataSource != null && AllowOffline(dataSource, offlineMode);
        }

        /// <summary>
        /// Whether the data source may be used offline in that mode. While its offline copy is
        /// being loaded (AllowOfflineCheckDisabler), only the data source's own rule is asked,
        /// unless ignoreDisabler.
        /// </summary>
        public static bool AllowOffline(BaseConnectionDataSource dataSource, OfflineMode offlineMode, bool ignoreDisabler = false)
        {
            if (dataSource == null)
            {
                return false;
            }

            if (AllowOfflineCheckDisabler.IsDisabled && !ignoreDisabler)
            {
                return dataSource.SupportOfflineMode && (dataSource.OfflineMode & offlineMode) == offlineMode;
            }

            return dataSource.AllowOffline(offlineMode);
        }

        /// <summary>
        /// The offline engine of the current data source.
        /// </summary>
        public static BaseOfflineEngine CurrentOfflineEngine => GetOfflineEngine(DataSourceService.DataSource);

        /// <summary>
        /// What the program knows of the data source's offline copy (made on first use).
        /// </summary>
        public static BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return null;
            }

            lock (engines)
            {
                if (!engines.TryGetValue(dataSource.ID, out var engine))
                {
                    engine = new BaseOfflineEngine(dataSource.ID);
                    engines.Add(dataSource.ID, engine);
                }

                return engine;
            }
        }

        /// <summary>
        /// Whether the data source has an offline copy with cached entries.
        /// </summary>
        public static bool HasEngine(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            lock (engines)
            {
                return engines.TryGetValue(dataSource.ID, out var engine) && engine.CacheID != Guid.Empty;
            }
        }

        /// <summary>
        /// Takes the user's security from the offline copy of the data source: the account the
        /// copy was made for.
        /// </summary>
        public static void LoadSecurity(BaseConnectionDataSource dataSource)
        {
            var user = GetOfflineEngine(dataSource)?.SecurityInfoObject?.OfflineUserEntity;
            if (user != null)
            {
                SecurityManager.UserInfoID = user.UserSecurity.ID;
                SecurityManager.CustomSecurity = user.UserSecurity.GetCustomSecurityObject() ?? new Business.Entities.CustomSecurity();
            }
        }

        /// <summary>
        /// Forgets the data source's cached entries and deletes its offline copy (the file given,
        /// else its own).
        /// </summary>
        public static void ClearCache(BaseConnectionDataSource dataSource, string fileName)
        {
            GetOfflineEngine(dataSource)?.Clear();
            fileName = fileName ?? OfflineFileName(dataSource);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// The file of the data source's offline copy, in the offline folder of the settings.
        /// </summary>
        public static string OfflineFileName(BaseConnectionDataSource dataSource)
        {
            return dataSource == null ? string.Empty : Path.Combine(FileService.ApplicationDataDirectory, "Offline", dataSource.ID + ".offline");
        }

        /// <summary>
        /// The size in bytes of the data source's offline copy; 0 when it has none.
        /// </summary>
        public static long OfflineFileSize(BaseConnectionDataSource dataSource)
        {
            var fileName = OfflineFileName(dataSource);
            return !string.IsNullOrEmpty(fileName) && File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
        }
    }
}
