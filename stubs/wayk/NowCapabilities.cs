// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// What the host offers; the stand-in's host offers nothing.
    /// </summary>
    public class NowCapabilities : NowObject
    {
        public NativeNowInputActionDef? GetInputActionDef(NowInputAction action)
        {
            return null;
        }
    }
}
