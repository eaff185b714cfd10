using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The descriptor of a type of entry that a settings window edits: the value of its type enum
    /// (ConnectionType, DataEntryConnectionType, CredentialResolverConnectionType, ...) and its
    /// sub-type.
    /// </summary>
    public interface IConnectionTypeDescriptor
    {
        string Name { get; }

        string SubType { get; }

        /// <summary>
        /// The value of the type enum this descriptor stands for.
        /// </summary>
        object TypeValue { get; }

        Image GetLargeImage(string connectionSubType);

        Image GetSmallImage(string connectionSubType);

        bool IsOfType(object connectionType, string connectionSubType);

        /// <summary>
        /// The type name shown for the entry.
        /// </summary>
        string TypeName(Connection connection);
    }
}
