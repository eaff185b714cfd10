using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One account of a password list credential: who signs in, with which password, and who may
    /// see it (the security roles; none means everybody).
    /// </summary>
    [Serializable]
    public class PasswordListItem
    {
        public PasswordListItem()
        {
            this.Id = Guid.NewGuid().ToString();
        }

        public string Description { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Whether the item stops being usable after ExpirationDateTime (local time).
        /// </summary>
        public bool Expire { get; set; }

        public DateTime ExpirationDateTime { get; set; }

        /// <summary>
        /// Kept in CredentialsConnection.PasswordListItemId when an entry always uses this item.
        /// </summary>
        public string Id { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The security roles allowed to see the item; null or empty means everybody.
        /// </summary>
        public string[] Roles { get; set; }

        /// <summary>
        /// Higher values come first when the list is sorted by priority.
        /// </summary>
        public int SortPriority { get; set; }

        public string User { get; set; }

        public PasswordListItem Clone()
        {
            var clone = (PasswordListItem)this.MemberwiseClone();
            clone.Roles = (string[])this.Roles?.Clone();
            return clone;
        }
    }
}
