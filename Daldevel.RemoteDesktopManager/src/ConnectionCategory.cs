namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The group an entry type is listed under when a new entry is added.
    /// </summary>
    public enum ConnectionCategory
    {
        Other,
        RemoteDesktop,
        Remote,
        Connections,
        ExternalSession,
        VirtualMachine,
        Hypervisor,
        Web,
        Cloud,
        PrivateCloud,
        Email,
        Document,
        Documents,
        Informations,
        Management,
        Active
    }
}
