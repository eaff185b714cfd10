// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// Commands run on the host; the stand-in runs none (each returns no session).
    /// </summary>
    public class NowExecChannel : NowChannel
    {
        public delegate void OnOutputHandler(IntPtr session, string output);

        public event OnOutputHandler OnOutput;

        public IntPtr AppleScript(string command)
        {
            return IntPtr.Zero;
        }

        public IntPtr Batch(string command)
        {
            return IntPtr.Zero;
        }

        public IntPtr Cmd(string command)
        {
            return IntPtr.Zero;
        }

        public uint GetServerCapset()
        {
            return 0;
        }

        public IntPtr PowerShell(string command)
        {
            return IntPtr.Zero;
        }

        public IntPtr Run(string command)
        {
            return IntPtr.Zero;
        }

        public IntPtr Shell(string content, string shell)
        {
            return IntPtr.Zero;
        }

        public IntPtr StartProcess(string command, string parameters, string directory)
        {
            return IntPtr.Zero;
        }
    }
}
