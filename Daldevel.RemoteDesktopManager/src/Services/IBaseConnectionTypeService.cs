namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// A registry of type descriptors, keyed by a type and a sub-type.
    /// </summary>
    public interface IBaseConnectionTypeService<TType, TDescriptor> : IService
    {
        TDescriptor[] Descriptors { get; }

        /// <summary>
        /// The descriptor of the type; null when none is registered.
        /// </summary>
        TDescriptor Find(TType connectionType, string connectionSubType);
    }
}
