namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A client (customer) of a Passportal server, by its ID and name.
    /// </summary>
    public class PassPortalClient
    {
        public PassPortalClient(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
