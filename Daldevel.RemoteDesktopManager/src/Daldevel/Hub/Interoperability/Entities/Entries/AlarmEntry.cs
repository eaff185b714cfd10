namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// An alarm code of a hub vault, with the employee it belongs to.
    /// </summary>
    public class AlarmEntry : HubEntry
    {
        public AlarmEntry()
        {
            this.EntryDefinitionKey = "!Alarm";
        }

        public string AlarmCode { get; set; }

        public string EmpCode { get; set; }

        public string EmpName { get; set; }
    }
}
