namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A web login: the address and how the browser extension matches it.
    /// </summary>
    public class WebsiteEntry : HubEntry
    {
        public WebsiteEntry()
        {
            this.EntryDefinitionKey = "!WebLogin";
        }

        public bool ExtEnabled { get; set; }

        public MatchDetectionType MatchDetectionType { get; set; }

        public string Url { get; set; }
    }
}
