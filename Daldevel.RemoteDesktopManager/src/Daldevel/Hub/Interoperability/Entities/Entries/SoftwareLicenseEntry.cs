using System;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A software licence.
    /// </summary>
    public class SoftwareLicenseEntry : HubEntry
    {
        public SoftwareLicenseEntry()
        {
            this.EntryDefinitionKey = "!SoftwareLicense";
        }

        public string AssociatedEmail { get; set; }

        public bool AutoRenewal { get; set; }

        public string Build { get; set; }

        public string DownloadUrl { get; set; }

        public string Language { get; set; }

        public int LicenseCount { get; set; }

        public string LicensedTo { get; set; }

        public string Licenses { get; set; }

        public string Manufacturer { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public DateTime? RenewalDate { get; set; }

        public string Software { get; set; }

        public bool Subscription { get; set; }

        public string Supplier { get; set; }

        public string Version { get; set; }
    }
}
