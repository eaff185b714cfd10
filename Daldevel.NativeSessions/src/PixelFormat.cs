namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Pixel format of a display in the preconnection / display-info structures (Display2). One
    /// byte wide: Display2 is marshalled with Pack = 1 and matches the native layout byte for byte.
    /// </summary>
    public enum PixelFormat : sbyte
    {
        WND_PF_CUSTOM = -4,
        WND_PF_HANDLE = -3,
        WND_PF_DEFAULT = -2,
        WND_PF_NULL = -1,
        WND_PF_4BPP = 4,
        WND_PF_8BPP = 8,
        WND_PF_16BPP = 16,
        WND_PF_24BPP = 24,
        WND_PF_32BPP = 32,
    }
}
