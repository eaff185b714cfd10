namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user name and password of the Password Safe record the user picked, or a cancel.
    /// </summary>
    public class SelectPasswordSafeEntryResult
    {
        public SelectPasswordSafeEntryResult(bool canceled, string uuid, string username, string password)
        {
            this.Canceled = canceled;
            this.Uuid = uuid;
            this.Username = username;
            this.Password = password;
        }

        public bool Canceled { get; }

        public string Password { get; }

        public string Username { get; }

        public string Uuid { get; }
    }
}
