using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Where the program and its files are.
    /// </summary>
    public static class FileService
    {
        /// <summary>
        /// The user's settings folder (under XDG_CONFIG_HOME, or ~/.config), made when missing.
        /// </summary>
        public static string ApplicationDataDirectory
        {
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Daldevel", "RemoteDesktopManager");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        public static string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The folder part of a path: everything before its last separator, "\\" (as entry
        /// folders are written) or "/"; empty when it has none.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            var index = path.LastIndexOfAny(new[] { '\\', '/' });
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        /// <summary>
        /// The options file.
        /// </summary>
        public static string DefaultConfigurationFileName => Path.Combine(ApplicationDataDirectory, "RemoteDesktopManager.cfg");

        /// <summary>
        /// The file that keeps the list of data sources and the current one.
        /// </summary>
        public static string DataSourcesFileName => Path.Combine(ApplicationDataDirectory, "DataSources.xml");

        /// <summary>
        /// The folder where new file data sources (XML, SQLite) are put by default: the settings
        /// folder.
        /// </summary>
        public static string DataSourceDefaultDirectory => ApplicationDataDirectory;

        public static string LogFileName => Path.Combine(ApplicationDataDirectory, "RemoteDesktopManager.log");

        /// <summary>
        /// The user's folder for the program's local data (under XDG_DATA_HOME, or
        /// ~/.local/share), made when missing.
        /// </summary>
        public static string LocalApplicationDirectory
        {
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Daldevel", "RemoteDesktopManager");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// A folder for temporary files, ending with a path separator.
        /// </summary>
        public static string TempDirectory
        {
            get
            {
                var directory = Path.Combine(Path.GetTempPath(), "RemoteDesktopManager");
                Directory.CreateDirectory(directory);
                return directory + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// The file of that name among the program's default images (the Images folder beside the
        /// program).
        /// </summary>
        public static string GetImageNameFromDefaultDirectory(string fileName)
        {
            return Path.Combine(ApplicationDirectory, "Images", fileName ?? string.Empty);
        }
    }
}
