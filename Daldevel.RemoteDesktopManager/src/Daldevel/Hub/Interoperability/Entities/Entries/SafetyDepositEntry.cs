namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A safe deposit box.
    /// </summary>
    public class SafetyDepositEntry : HubEntry
    {
        public SafetyDepositEntry()
        {
            this.EntryDefinitionKey = "!SafetyDeposit";
        }

        public string Address { get; set; }

        public string BoxNumber { get; set; }

        public string Institution { get; set; }

        public string Passcode { get; set; }

        public string Phone { get; set; }
    }
}
