/*
 * An empty interface that declares no members for implementers to supply.
 */
namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ITreeListNode
    {
    }
}
