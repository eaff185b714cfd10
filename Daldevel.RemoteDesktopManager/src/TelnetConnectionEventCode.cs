/*
 * Three Telnet events: fatal error, connected and disconnected, numbered from zero.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum TelnetConnectionEventCode
    {
        TceFatalError,
        TceConnected,
        TceDisconnected
    }
}
