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
    }
}
