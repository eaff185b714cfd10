namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A social insurance (security) number.
    /// </summary>
    public class SINEntry : HubEntry
    {
        public SINEntry()
        {
            this.EntryDefinitionKey = "!SIN";
        }

        public string SIN { get; set; }
    }
}
