namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An external application that an entry type starts: where it is usually installed, the
    /// option that keeps the path the user chose, and where to get it.
    /// </summary>
    public class InstallationPathInfo
    {
        public InstallationPathInfo(string id, string applicationName, ConnectionType connectionType, string optionName, string defaultPath, string fileName, string description, string category, string webSite, string svgName)
        {
            this.ID = id;
            this.ApplicationName = applicationName;
            this.ConnectionType = connectionType;
            this.OptionName = optionName;
            this.DefaultPath = defaultPath;
            this.FileName = fileName;
            this.Description = description;
            this.Category = category;
            this.WebSite = webSite;
            this.SvgName = svgName;
        }

        /// <summary>
        /// An application that may also be installed as a 32-bit build (searchX86Folder: looked
        /// for in the 32-bit program folder too), that the type can do without (isOptional), or
        /// that is not listed in the preferences (isHidden); launchName is the name the system
        /// starts it by when no path is known.
        /// </summary>
        public InstallationPathInfo(string id, string applicationName, ConnectionType connectionType, string optionName, string defaultPath, string fileName, string description, string category, string webSite, string svgName, bool isOptional, bool searchX86Folder, bool isHidden, string launchName)
            : this(id, applicationName, connectionType, optionName, defaultPath, fileName, description, category, webSite, svgName)
        {
            this.IsOptional = isOptional;
            this.SearchX86Folder = searchX86Folder;
            this.IsHidden = isHidden;
            this.LaunchName = launchName;
        }

        public string ApplicationName { get; }

        /// <summary>
        /// The group the application is listed under, e.g. "Web" or "Virtualization".
        /// </summary>
        public string Category { get; }

        public ConnectionType ConnectionType { get; }

        /// <summary>
        /// The folder the application is looked for in when the user set no path.
        /// </summary>
        public string DefaultPath { get; }

        public string Description { get; }

        /// <summary>
        /// The executable (or bundle) name looked for in the folder.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Tells apart several paths registered for one application; empty for the usual one.
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Not listed among the applications of the preferences.
        /// </summary>
        public bool IsHidden { get; }

        /// <summary>
        /// The type still opens without the application (e.g. with a built-in client).
        /// </summary>
        public bool IsOptional { get; }

        /// <summary>
        /// The name the system starts the application by when no path is set; empty when it has
        /// to be found by path.
        /// </summary>
        public string LaunchName { get; } = string.Empty;

        /// <summary>
        /// The name of the option that keeps the path the user chose.
        /// </summary>
        public string OptionName { get; }

        /// <summary>
        /// The application is also looked for in the 32-bit program folder.
        /// </summary>
        public bool SearchX86Folder { get; }

        public string SvgName { get; }

        /// <summary>
        /// Where the application can be downloaded.
        /// </summary>
        public string WebSite { get; }

        public override string ToString()
        {
            return this.ApplicationName;
        }
    }
}
