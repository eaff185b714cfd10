using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The name ID (ITypeDescriptor.NameID) of the descriptor that stands for a type and sub-type;
    /// the type's own name when no descriptor does.
    /// </summary>
    public class DefaultNameIDService : INameIDService
    {
        public string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return CredentialTypeManager.Find(connectionType, connectionSubType)?.NameID ?? connectionType.ToString();
        }

        /// <summary>
        /// Document types have no descriptor of their own: their name.
        /// </summary>
        public string GetNameID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return connectionType.ToString();
        }

        /// <summary>
        /// A folder's kind is its sub-type (GroupConnectionTypeManager); no kind is a plain folder.
        /// </summary>
        public string GetNameID(GroupConnectionType connectionType, string connectionSubType)
        {
            return (GroupConnectionTypeManager.Descriptors.FirstOrDefault(d => d.IsOfType(ConnectionType.Group, connectionSubType)) ?? GroupConnectionTypeManager.Descriptors[0]).NameID;
        }

        public string GetNameID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return DataEntryConnectionTypeManager.Find(connectionType, connectionSubType)?.NameID ?? connectionType.ToString();
        }

        public string GetNameID(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionTypeManager.Find(connectionType, connectionSubType)?.NameID ?? connectionType.ToString();
        }

        /// <summary>
        /// Synchronizers are the entries of ConnectionType.Sync, told apart by their sub-type.
        /// </summary>
        public string GetNameID(SyncConnectionType connectionType, string connectionSubType)
        {
            return this.GetNameID(ConnectionType.Sync, connectionSubType);
        }
    }
}
