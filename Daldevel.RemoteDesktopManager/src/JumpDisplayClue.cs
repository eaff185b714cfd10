namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the tree shows that an entry connects through a jump host.
    /// </summary>
    public enum JumpDisplayClue
    {
        None,

        Icon,

        Text
    }
}
