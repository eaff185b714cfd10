/*
 * The members take 0, 1 and 2 in declared order, with Default as zero.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum SecureNoteType
    {
        Default,
        RTF,
        Ssh
    }
}
