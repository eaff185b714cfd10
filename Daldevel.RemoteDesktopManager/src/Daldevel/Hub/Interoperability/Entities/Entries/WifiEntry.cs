namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// A Wi-Fi network and its base station; WirelessSecurity is a WifiSecurityType value.
    /// </summary>
    public class WifiEntry : HubEntry
    {
        public WifiEntry()
        {
            this.EntryDefinitionKey = "!Wifi";
        }

        public string AirportID { get; set; }

        public string AttachStoragePassword { get; set; }

        public string IPAddress { get; set; }

        public string NetworkName { get; set; }

        public string StationName { get; set; }

        public string StationPassword { get; set; }

        public string SupportPhone { get; set; }

        public string WirelessNetworkPassword { get; set; }

        public long WirelessSecurity { get; set; }
    }
}
