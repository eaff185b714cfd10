/*
 * Two terminal copy modes: Default and PlainText, numbered from zero.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum TerminalCopyMode
    {
        Default,
        PlainText
    }
}
