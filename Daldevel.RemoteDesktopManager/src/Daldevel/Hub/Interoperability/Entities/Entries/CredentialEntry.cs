namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A user name, password and domain (the entry's Credential).
    /// </summary>
    public class CredentialEntry : HubEntry
    {
        public CredentialEntry()
        {
            this.EntryDefinitionKey = "!Credentials";
        }
    }
}
