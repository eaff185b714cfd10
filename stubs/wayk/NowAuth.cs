// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// How the sharee signs in to the host. The stand-in's host supports no sign-in.
    /// </summary>
    public class NowAuth
    {
        public delegate bool OnAuthBeginHandler(NowAuth auth);

        /// <summary>
        /// Raised when the host asks the viewer to sign in; never, in the stand-in.
        /// </summary>
        public event OnAuthBeginHandler OnAuthBegin;

        public string Password { get; set; }

        public NowPfp Pfp { get; } = new NowPfp();

        public NowAuthType Type { get; set; }

        public string Username { get; set; }

        public void Init()
        {
        }

        public bool IsSupported(NowAuthType type)
        {
            return false;
        }
    }
}
