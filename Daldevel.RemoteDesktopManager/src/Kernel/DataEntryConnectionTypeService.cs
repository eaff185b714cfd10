using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The data entry types as the code reaches them: the usage records of their fields here,
    /// the registry of their descriptors in DataEntryConnectionTypeManager (see
    /// DataEntryConnectionTypeService.Descriptors.cs).
    /// </summary>
    public static partial class DataEntryConnectionTypeService
    {
        /// <summary>
        /// The identifier of a data entry type together with its sub-type, e.g. "CreditCard" or
        /// "OtherCustom".
        /// </summary>
        public static string GetTypeID(DataEntryConnectionType dataEntryConnectionType, string subConnectionType)
        {
            return dataEntryConnectionType.ToString() + subConnectionType;
        }

        /// <summary>
        /// Records in the log that a field of the entry was copied to the clipboard through one of
        /// its clipboard actions.
        /// </summary>
        public static void TouchCopyCustomData(Connection connection, string customDataName)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogInfo(string.Format("Custom data \"{0}\" of the entry \"{1}\" ({2}) was copied to the clipboard.", customDataName, connection.Name, connection.ID));
        }

        /// <summary>
        /// Records in the log that the credentials of a credential entry were used by another
        /// entry.
        /// </summary>
        public static void TouchCredentialUsed(Connection credentialConnection, Connection connection, CredentialRepositoryDestination destination)
        {
            if (credentialConnection == null)
            {
                return;
            }

            LogManager.LogInfo(string.Format("The credentials of the entry \"{0}\" ({1}) were used by the entry \"{2}\" ({3}) for {4}.", credentialConnection.Name, credentialConnection.ID, connection?.Name, connection?.ID, destination));
        }
    }
}
