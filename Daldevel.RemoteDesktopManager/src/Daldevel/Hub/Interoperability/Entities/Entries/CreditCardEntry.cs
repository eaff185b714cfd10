using System;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A credit card.
    /// </summary>
    public class CreditCardEntry : HubEntry
    {
        public CreditCardEntry()
        {
            this.EntryDefinitionKey = "!CreditCard";
        }

        public string CardNumber { get; set; }

        public string CardOwner { get; set; }

        public string CardType { get; set; }

        public string CustomerPhone { get; set; }

        public string InternationalPhone { get; set; }

        public string IssuingBank { get; set; }

        public string PIN { get; set; }

        public string Password { get; set; }

        public string SecureCode { get; set; }

        public string ValidationCode { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        public string VerifiedBy { get; set; }
    }
}
