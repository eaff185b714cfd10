using System;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A passport; Gender is a Gender value.
    /// </summary>
    public class PassportEntry : HubEntry
    {
        public PassportEntry()
        {
            this.EntryDefinitionKey = "!Passport";
        }

        public string Country { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string FirstName { get; set; }

        public long Gender { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string PassportNumber { get; set; }
    }
}
