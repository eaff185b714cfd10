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
        /// The options file.
        /// </summary>
        public static string DefaultConfigurationFileName => Path.Combine(ApplicationDataDirectory, "RemoteDesktopManager.cfg");

        public static string LogFileName => Path.Combine(ApplicationDataDirectory, "RemoteDesktopManager.log");
    }
}
