using System;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's options, read from the options file at the start and written back on save.
    /// </summary>
    public static class OptionManager
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Option));

        private static Option options;

        public static Option Options => options ?? (options = new Option());

        /// <summary>
        /// The settings kept with the options that are not the user's choices (saved with them).
        /// </summary>
        public static OptionExtension OptionExtension => Options.OptionExtension ?? (Options.OptionExtension = new OptionExtension());

        /// <summary>
        /// Reads the options file; a missing or unreadable file gives the default options, and a
        /// missing one is written at once, dated now, so that the first start is kept.
        /// </summary>
        public static void LoadOptions()
        {
            var fileName = FileService.DefaultConfigurationFileName;
            options = null;
            if (File.Exists(fileName))
            {
                try
                {
                    using (var stream = File.OpenRead(fileName))
                    {
                        options = (Option)serializer.Deserialize(stream);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }
            else
            {
                Options.InstallationDate = DateTime.Now;
                SaveOptions();
            }
        }

        /// <summary>
        /// Writes the option extension, which is kept in the options file.
        /// </summary>
        public static void SaveOptionExtension()
        {
            SaveOptions();
        }

        /// <summary>
        /// Writes the options file.
        /// </summary>
        public static void SaveOptions(bool forceSave = false)
        {
            using (var stream = File.Create(FileService.DefaultConfigurationFileName))
            {
                serializer.Serialize(stream, Options);
            }

            DataSourceService.SaveDataSources();
        }
    }
}
