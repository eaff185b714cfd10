namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A driver's license.
    /// </summary>
    public class DriverLicenseEntry : HubEntry
    {
        public DriverLicenseEntry()
        {
            this.EntryDefinitionKey = "!DriverLicense";
        }

        public string LicenseNumber { get; set; }
    }
}
