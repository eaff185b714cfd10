using System;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The server showed a certificate (size bytes at data); 0 or more accepts it, a negative
    /// value refuses it.
    /// </summary>
    public delegate int VerifyCertificate(IntPtr data, int size);
}
