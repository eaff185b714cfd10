using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of folder (a Container entry, as the tree shows folders, with its kind as
    /// sub-type; older folder entries may be of type Group): what the folder stands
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
            connection.ConnectionType = ConnectionType.Container;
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

            return this.IsOfType(ConnectionType.Group, connection.ConnectionSubType);
        }

        /// <summary>
        /// The prefix of the variables that name this kind's values from the entries inside it,
        /// e.g. COMPUTER for $COMPUTER_HOST$ (VariableManager); empty when the kind offers none,
        /// as none of the kinds here does.
        /// </summary>
        public virtual string VariablePrefix => string.Empty;

        /// <summary>
        /// The mode the variables' actions are run in for the folder of this kind.
        /// </summary>
        public virtual VariableMode VariableMode => VariableMode.Default;

        /// <summary>
        /// The nearest folder entry above the entry that is of this kind; null when there is none.
        /// </summary>
        public Connection FindVariableContext(Connection connection)
        {
            return Managers.GroupConnectionTypeManager.GetInheritedGroups(connection).Reverse().FirstOrDefault(this.IsOfType);
        }

        /// <summary>
        /// The text replaced for a variable of this kind, e.g. $COMPUTER_HOST$ for HOST.
        /// </summary>
        public string GetVariableName(string name)
        {
            return "$" + this.VariablePrefix + "_" + name + "$";
        }

        /// <summary>
        /// Whether the variable can stand in this kind's prefixed form.
        /// </summary>
        public bool IsVariableSupported(VariableDefinition variable)
        {
            return variable != null && variable.IsSupportedMode(this.VariableMode);
        }
    }
}
