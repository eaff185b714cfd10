using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The information page of a SQLite file: the file takes the place of the server and
    /// database.
    /// </summary>
    public class SQLiteInformationSubDataSource : InformationSubDataSource
    {
        protected override string Database => (this.Parent as SQLiteConnectionDataSource)?.DatabasePathExpanded ?? string.Empty;

        protected override string DatabaseLabel => UIResources.lblFilename;

    }
}
