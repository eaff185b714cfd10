namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A membership number.
    /// </summary>
    public class MembershipEntry : HubEntry
    {
        public MembershipEntry()
        {
            this.EntryDefinitionKey = "!Membership";
        }

        public string Membership { get; set; }
    }
}
