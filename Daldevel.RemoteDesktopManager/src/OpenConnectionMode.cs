namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry is asked to open: where it is hosted (embedded tab, external window, new tab)
    /// and how credential entries are used when they are opened.
    /// </summary>
    public enum OpenConnectionMode
    {
        None,
        Default,
        Embedded,
        External,
        ForceExternal,
        NewTab,
        AsIs,
        Direct,
        DirectPrompt,
        Impersonation,
        ImpersonationPreferDirect
    }
}
