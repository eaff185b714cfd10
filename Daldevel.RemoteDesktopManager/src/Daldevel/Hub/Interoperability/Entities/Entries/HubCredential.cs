using System;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// The credentials of a hub entry: its own, or those of another entry (SourceCredentialID).
    /// </summary>
    public class HubCredential
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public Guid? SourceCredentialID { get; set; }

        public string Username { get; set; }
    }
}
