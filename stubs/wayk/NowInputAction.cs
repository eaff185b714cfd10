// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The actions a viewer can ask the host for.
    /// </summary>
    public enum NowInputAction : ushort
    {
        SendCAD = 1,
    }
}
