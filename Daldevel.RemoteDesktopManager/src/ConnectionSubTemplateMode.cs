namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The way a sub-template makes its entry open; each value is the index of that way among
    /// the sub modes of the entry type (Connection.SubMode).
    /// </summary>
    public enum ConnectionSubTemplateMode
    {
        NativeTelnetMode = 1,
        NativeSSHShellMode = 2,
        NativeSSHMode = 3
    }
}
