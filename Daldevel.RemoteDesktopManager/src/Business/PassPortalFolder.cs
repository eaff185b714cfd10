namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A folder of a Passportal client; ParentId is -1 for a top folder.
    /// </summary>
    public class PassPortalFolder
    {
        public PassPortalFolder(int id, int parentId, string name, int clientId)
        {
            this.Id = id;
            this.ParentId = parentId;
            this.Name = name;
            this.ClientId = clientId;
        }

        public int ClientId { get; }

        public int Id { get; }

        public string Name { get; }

        public int ParentId { get; }
    }
}
