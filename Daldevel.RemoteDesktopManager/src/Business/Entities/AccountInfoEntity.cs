namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The account signed in to the online service.
    /// </summary>
    public class AccountInfoEntity
    {
        /// <summary>
        /// When the account's online backup subscription ends; null when it has none.
        /// </summary>
        public System.DateTime? BackupExpirationDate { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string UserName { get; set; }
    }
}
