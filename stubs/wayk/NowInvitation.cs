// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// An invitation link to a host; the stand-in makes none.
    /// </summary>
    public class NowInvitation
    {
        public IntPtr CreateInvitation(string link)
        {
            return IntPtr.Zero;
        }

        public IntPtr GetDenUrl()
        {
            return IntPtr.Zero;
        }

        public IntPtr GetTargetID()
        {
            return IntPtr.Zero;
        }

        public void OpenLink(string link)
        {
        }
    }
}
