// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// How the host defines an input action.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeNowInputActionDef
    {
        public ushort code;

        public ushort flags;
    }
}
