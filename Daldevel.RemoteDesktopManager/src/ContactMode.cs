namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where an entry's contact comes from: its own contact fields (Default) or a linked contact
    /// entry (Linked, ConnectionMetaInformation.ContactLinkID).
    /// </summary>
    public enum ContactMode
    {
        Default,
        Linked
    }
}
