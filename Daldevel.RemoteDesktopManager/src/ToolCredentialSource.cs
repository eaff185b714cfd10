namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The credentials an entry's tools run with: those set in its tools section (Default) or
    /// the entry's own credentials (UseCredential).
    /// </summary>
    public enum ToolCredentialSource
    {
        Default,
        UseCredential
    }
}
