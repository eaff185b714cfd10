/*
 * Gives static access to the data entry type descriptors. Each member forwards its arguments
 * unchanged to the DataEntryConnectionTypeManager member of the same name.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The data entry type descriptors, from DataEntryConnectionTypeManager.
    /// </summary>
    public static partial class DataEntryConnectionTypeService
    {
        public static DataEntryConnectionTypeDescriptor[] Descriptors => DataEntryConnectionTypeManager.Descriptors;

        public static DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType dataEntryConnectionType, string subConnectionType = null)
        {
            return DataEntryConnectionTypeManager.Find(dataEntryConnectionType, subConnectionType);
        }

        /// <summary>
        /// Returns an array of descriptors for one entry, where Find returns one descriptor for a
        /// type and subtype.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] FindAll(Connection connection)
        {
            return DataEntryConnectionTypeManager.FindAll(connection);
        }

        public static ConnectionCustomAction[] GetEnabledClipboardCustomAction(Connection connection)
        {
            return DataEntryConnectionTypeManager.GetEnabledClipboardCustomAction(connection);
        }
    }
}
