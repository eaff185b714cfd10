/*
 * Lists fifteen SSH terminal event codes numbered implicitly from zero, FatalError through
 * Disconnected at fourteen, so reordering changes their values.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum SshTerminalConnectionEventCode
    {
        FatalError,
        OutOfMemoryError,
        TunnelError,
        ConnectionError,
        ServerKeyChanged,
        ServerKeyFoundOther,
        ServerNotKnown,
        ServerFileNotFound,
        ServerError,
        PasswordAuthenticationDenied,
        KeyFileNotFoundOrDenied,
        ChannelError,
        ChannelResizeError,
        Connected,
        Disconnected
    }
}
