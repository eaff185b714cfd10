using System.Security;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The account the user signed in to the current data source with ($DATA_SOURCE_USERNAME$,
    /// $DATA_SOURCE_DOMAIN$, $DATA_SOURCE_PASSWORD$); empty for data sources without sign-in.
    /// </summary>
    public class DataSourceSessionState
    {
        public string Domain { get; set; } = string.Empty;

        public SecureString Password { get; set; } = new SecureString();

        public string UserName { get; set; } = string.Empty;
    }
}
