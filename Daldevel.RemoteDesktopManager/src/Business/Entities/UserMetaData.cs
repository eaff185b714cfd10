using System;
using Daldevel.RemoteDesktopManager.Business.BaseClasses;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The description of a user kept as XML in the account's Data column.
    /// </summary>
    [Serializable]
    public class UserMetaData : BaseEntity
    {
        public string Email { get; set; }

        public string FullName { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public int UserType { get; set; }
    }
}
