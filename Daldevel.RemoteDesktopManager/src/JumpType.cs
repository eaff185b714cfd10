namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry reaches its host through a jump entry (Connection.Jump); the settings pages of
    /// sessions and of folders name the choices differently, so each has both names.
    /// </summary>
    public enum JumpType
    {
        /// <summary>
        /// Straight to the host.
        /// </summary>
        Off,

        JumpOff = Off,

        /// <summary>
        /// Through the jump entry of the folder the entry is in.
        /// </summary>
        Inherited,

        UsingParentJump = Inherited,
    }
}
