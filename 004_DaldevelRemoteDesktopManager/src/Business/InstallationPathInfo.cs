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
        /// The name of the option that keeps the path the user chose.
        /// </summary>
        public string OptionName { get; }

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
