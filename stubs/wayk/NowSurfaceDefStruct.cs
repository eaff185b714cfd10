// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// A display of the host: its id and its place on the host's desktop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NowSurfaceDefStruct
    {
        public ushort surfaceId;

        public int left;

        public int top;

        public int right;

        public int bottom;
    }
}
