using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Migrate
{
    /// <summary>
    /// Data version 4: the generic data entries become custom ones (Other), and the employee an
    /// alarm entry kept alone becomes its first alarm value.
    /// </summary>
    public class MigrateAlarmAndCustomAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            bool hasChanged = ChangeType(connection, DataEntryConnectionType.Generic, DataEntryConnectionType.Other);
            var dataEntry = connection.DataEntry;
            if (connection.ConnectionType == ConnectionType.DataEntry && dataEntry.HasType(DataEntryConnectionType.Alarm)
                && !string.IsNullOrEmpty(dataEntry.Employee) && (dataEntry.AlarmValues?.Length ?? 0) == 0)
            {
                dataEntry.AlarmValues = new[] { new DataEntryAlarmValue { Employee = dataEntry.Employee } };
                dataEntry.Employee = null;
                hasChanged = true;
            }

            return hasChanged;
        }
    }
}
