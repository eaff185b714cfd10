// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// A channel the host opened (chat, file transfer, remote execution).
    /// </summary>
    public abstract class NowChannel : NowObject
    {
    }
}
