using System.IO;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Where the program's files are (see FileService).
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// The options file in use.
        /// </summary>
        public static string CurrentOptionFileName => FileService.DefaultConfigurationFileName;

        public static string DataSourceDefaultDirectory => FileService.DataSourceDefaultDirectory;

        public static string LocalApplicationDirectory => FileService.LocalApplicationDirectory;

        public static string TempDirectory => FileService.TempDirectory;

        /// <summary>
        /// The program's settings folder (the options, the log, the sign-in browser's cookies).
        /// </summary>
        public static string ApplicationHomeDirectory => FileService.ApplicationDataDirectory;

        /// <summary>
        /// The folder of a data source's local files (the copy of an online file, its cache),
        /// made when missing: DataSources/(its ID) in the settings folder.
        /// </summary>
        public static string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            var directory = Path.Combine(FileService.ApplicationDataDirectory, "DataSources", dataSource.ID.ToString());
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
