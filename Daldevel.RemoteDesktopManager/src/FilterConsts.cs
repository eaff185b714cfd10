namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The file extensions (without the dot) that the file pickers offer. "*" stands for every
    /// file.
    /// </summary>
    public static class FilterConsts
    {
        public static readonly string[] ALL_FILES_FILTER = { "*" };

        /// <summary>
        /// The file of an XML data source.
        /// </summary>
        public static readonly string[] XML_CONNECTION_FILTER = { "xml" };

        /// <summary>
        /// The other extension an XML data source's file may have.
        /// </summary>
        public static readonly string[] RTS_FILTER = { "rts" };

        /// <summary>
        /// The database file of a SQLite data source.
        /// </summary>
        public static readonly string[] SQLITE_FILTER = { "db", "sqlite" };
    }
}
