using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user's options, kept in the options file.
    /// </summary>
    [Serializable]
    public class Option
    {
        [DefaultValue(false)]
        public bool AutoFocusItemOnTabSelect { get; set; }

        [DefaultValue(true)]
        public bool CheckForUpdateAtStartup { get; set; } = true;

        [DefaultValue("")]
        public string CheckForUpdateVersionToSkip { get; set; } = string.Empty;

        [DefaultValue(DebugLevel.Error)]
        public DebugLevel DebugLevel { get; set; } = DebugLevel.Error;

        [DefaultValue(false)]
        public bool DisableAutoUpdate { get; set; }

        [DefaultValue(false)]
        public bool DisableSmartAutoExpandFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        /// <summary>
        /// When the program first started for this user.
        /// </summary>
        public DateTime InstallationDate { get; set; } = DateTime.Now;

        [DefaultValue(LinuxUITheme.Light)]
        public LinuxUITheme LinuxTheme { get; set; }

        [DefaultValue(true)]
        public bool LoadSubConnectionInTreeView { get; set; } = true;

        /// <summary>
        /// The address of the online service.
        /// </summary>
        public string RDMOUrl { get; set; } = System.Configuration.ConfigurationManager.AppSettings["RDMOUrl"] ?? string.Empty;

        [DefaultValue("")]
        public string RegistrationName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string RegistrationSerial { get; set; } = string.Empty;

        [DefaultValue(false)]
        public bool ShowTreeViewGroupLast { get; set; }

        [DefaultValue(false)]
        public bool UseClassicDashboardOverview { get; set; }

        /// <summary>
        /// Whether log lines of this level are written: errors, warnings and information always,
        /// the others when the options ask for that level or for verbose logging.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            switch (level)
            {
                case DebugLevel.Error:
                case DebugLevel.Warning:
                case DebugLevel.Information:
                    return true;
                default:
                    return this.DebugLevel == level || this.DebugLevel == DebugLevel.Verbose;
            }
        }
    }
}
