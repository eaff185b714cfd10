namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A credential type of a Passportal server (what a password is for), by its ID and name.
    /// </summary>
    public class PassPortalCredential
    {
        public PassPortalCredential(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
