// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// How a viewer signs in to a Wayk host: a prompt on the host (Pfp), the host's password
    /// (Pfs) or a user name and password (Pts).
    /// </summary>
    public enum NowAuthType : byte
    {
        None = 0,
        Pfp = 1,
        Pfs = 2,
        Pts = 3,
    }
}
