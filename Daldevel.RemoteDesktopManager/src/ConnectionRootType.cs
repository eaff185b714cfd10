/*
 * Kinds of connection root; the only one defined is Sessions.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum ConnectionRootType
    {
        Sessions
    }
}
