namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Takes the credentials of a data entry used as a credential: the account it keeps (the user
    /// name, domain and password of its credential section, else those of its web section). The
    /// data entry is passed as the owner, with no credential entry.
    /// </summary>
    public class DataEntryCredentialResolver : CredentialResolver
    {
        public DataEntryCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dataEntry = owner ?? credConnection;
            if (dataEntry == null || !this.ResolveDataEntry(dataEntry))
            {
                return false;
            }

            if (string.IsNullOrEmpty(this.UserName) && string.IsNullOrEmpty(this.Password) && dataEntry.DataEntry.HasType(DataEntryConnectionType.Web))
            {
                this.UserName = dataEntry.DataEntry.WebUserName;
                this.Domain = dataEntry.DataEntry.WebDomain;
                this.Password = dataEntry.DataEntry.WebPassword;
            }

            return true;
        }
    }
}
