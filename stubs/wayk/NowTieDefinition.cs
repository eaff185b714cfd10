// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The key code tables of the key translation.
    /// </summary>
    public enum NowTieDefinition : uint
    {
        NOW_TIE_CODE_PLATFORM_GENERIC = 0,
    }
}
