namespace Daldevel.Protocols
{
    /// <summary>
    /// The kind of a line of a transfer client's log.
    /// </summary>
    public enum LogType
    {
        Info,

        Command,

        Reply,

        Error,
    }
}
