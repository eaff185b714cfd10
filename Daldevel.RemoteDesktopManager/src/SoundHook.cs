namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the sound of an RDP session plays (Kernel.RDPService.GetSoundHookIntValue gives the
    /// RDP audio mode).
    /// </summary>
    public enum SoundHook
    {
        BringToThisComputer,

        LeaveAtRemoteComputer,

        DoNotPlay,
    }
}
