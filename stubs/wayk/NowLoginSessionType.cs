// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// Which session of the host a viewer joins.
    /// </summary>
    public enum NowLoginSessionType : uint
    {
        Console = 0,
    }
}
