namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Something that describes a kind of entry (an entry type, a data entry type, a credential
    /// type): its shown name, its icon and the identifiers it is stored and found under.
    /// </summary>
    public interface ITypeDescriptor
    {
        string[] Keywords { get; }

        string Name { get; }

        /// <summary>
        /// A short name that stays the same in every language.
        /// </summary>
        string NameID { get; }

        string SvgName { get; }

        /// <summary>
        /// The identifier of the type together with its sub-type.
        /// </summary>
        string TypeID { get; }
    }
}
