namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How detailed the timing profiler's output is, from the least to the most.
    /// </summary>
    public enum ProfilerLevel
    {
        Low,

        Local,

        Data,

        Verbose,
    }
}
