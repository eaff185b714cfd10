namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a message sent to the agent of a jump session asks for, one value per action of
    /// IJumpView.
    /// </summary>
    public enum JumpMessageType
    {
        Jump,
        LogOff,
        LogOffMacro
    }
}
