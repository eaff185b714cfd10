namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The RDP settings of an entry as the numbers an RDP session takes.
    /// </summary>
    public static class RDPService
    {
        /// <summary>
        /// The bits per pixel of the colour depth.
        /// </summary>
        public static int GetColorIntValue(ScreenColor screenColor)
        {
            switch (screenColor)
            {
                case ScreenColor.Colors256:
                    return 8;
                case ScreenColor.Colors15Bits:
                    return 15;
                case ScreenColor.Colors16Bits:
                    return 16;
                case ScreenColor.Colors24Bits:
                    return 24;
                default:
                    return 32;
            }
        }

        /// <summary>
        /// The RDP audio mode: 0 plays the sound on this computer, 1 at the remote computer, 2
        /// nowhere.
        /// </summary>
        public static int GetSoundHookIntValue(SoundHook soundHook)
        {
            switch (soundHook)
            {
                case SoundHook.LeaveAtRemoteComputer:
                    return 1;
                case SoundHook.DoNotPlay:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
