namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A secure note; StartHidden keeps it hidden until asked.
    /// </summary>
    public class SecureNoteEntry : HubEntry
    {
        public SecureNoteEntry()
        {
            this.EntryDefinitionKey = "!SecureNote";
        }

        public string Note { get; set; }

        public bool StartHidden { get; set; }
    }
}
