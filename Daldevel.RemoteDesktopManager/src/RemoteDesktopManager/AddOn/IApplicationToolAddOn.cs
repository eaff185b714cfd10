using System;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that brings a tool of its own to the program's tool list.
    /// </summary>
    public interface IApplicationToolAddOn
    {
        /// <summary>
        /// Identifies the add-on; an empty ID means the add-on is not registered.
        /// </summary>
        Guid AddOnID { get; }
    }
}
