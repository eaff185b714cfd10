namespace Daldevel.Protocols
{
    /// <summary>
    /// Where a transfer client's session is.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,

        Connected,
    }
}
