namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A bank account.
    /// </summary>
    public class BankAccountEntry : HubEntry
    {
        public BankAccountEntry()
        {
            this.EntryDefinitionKey = "!BankAccount";
        }

        public string AccountOwner { get; set; }

        public string AccountType { get; set; }

        public string Address { get; set; }

        public string BankBranch { get; set; }

        public string BankName { get; set; }

        public string Contact { get; set; }

        public string PIN { get; set; }

        public string Phone { get; set; }

        public string RoutingNumber { get; set; }

        public string SWIFT { get; set; }
    }
}
