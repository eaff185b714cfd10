using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One alarm code of an alarm data entry, with the employee it belongs to.
    /// </summary>
    [Serializable]
    public class DataEntryAlarmValue
    {
        public string AlarmCode { get; set; }

        public string Employee { get; set; }

        public string EmployeeCode { get; set; }

        public DataEntryAlarmValue Clone()
        {
            return (DataEntryAlarmValue)this.MemberwiseClone();
        }
    }
}
