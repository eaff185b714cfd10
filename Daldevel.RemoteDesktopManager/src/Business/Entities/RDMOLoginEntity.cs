using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The answer of the online service to a sign-in: the outcome, who signed in and the vault
    /// that was opened, with the service's messages for the user.
    /// </summary>
    public class RDMOLoginEntity
    {
        public string DataSourceID { get; set; }

        public string DataSourceName { get; set; }

        public string Email { get; set; }

        public bool IsAdministrator { get; set; }

        /// <summary>
        /// Messages of the service to show once to the user after the sign-in.
        /// </summary>
        public string[] Messages { get; set; }

        public RDMOLoginResult Result { get; set; }

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public Guid UserID { get; set; }

        public string UserName { get; set; }
    }
}
