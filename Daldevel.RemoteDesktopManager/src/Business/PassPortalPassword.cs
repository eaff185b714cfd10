namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A password entry of a Passportal client as listed (without its password): the account,
    /// its description, its client and the name of its credential type.
    /// </summary>
    public class PassPortalPassword
    {
        public PassPortalPassword(int id, string userName, string description, int clientId, string clientName, string credential)
        {
            this.Id = id;
            this.UserName = userName;
            this.Description = description;
            this.ClientId = clientId;
            this.ClientName = clientName;
            this.Credential = credential;
        }

        public int ClientId { get; }

        public string ClientName { get; }

        public string Credential { get; }

        public string Description { get; }

        public int Id { get; }

        public string UserName { get; }
    }
}
