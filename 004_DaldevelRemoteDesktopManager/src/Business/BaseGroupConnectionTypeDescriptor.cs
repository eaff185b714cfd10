
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of folder (ConnectionType.Group with its kind as sub-type): what the folder stands
    /// for, and so which page its settings have. The kinds are listed by
    /// GroupConnectionTypeManager, apart from the registry of session types; the folder's host and
    /// credentials go through the group type descriptor of the registry, whatever its kind.
    /// </summary>
    public abstract class BaseGroupConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor, ITypeDescriptor
    {
        protected BaseGroupConnectionTypeDescriptor(string name, string subType, string svgName)
            : base(name, ConnectionType.Group, null, null, svgName)
        {
            this.SubType = subType;
        }

        /// <summary>
        /// Makes the entry a folder of this kind.
        /// </summary>
        public void Apply(Connection connection)
        {
            connection.ConnectionType = ConnectionType.Group;
            connection.ConnectionSubType = this.SubType;
        }

        /// <summary>
        /// Whether the entry is a folder of this kind; a folder without a kind of its own (and a
        /// folder made from a path) is a plain folder.
        /// </summary>
        public bool IsOfType(Connection connection)
        {
            if (connection == null || (connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.Container))
            {
                return false;
            }

            return this.IsOfType(ConnectionType.Group, connection.ConnectionType == ConnectionType.Container ? null : connection.ConnectionSubType);
        }
    }
}
