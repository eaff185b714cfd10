// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// What a sharee connects to and how it shows the host.
    /// </summary>
    public class NowSettings
    {
        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnimation { get; set; }

        public bool DisableWallpaper { get; set; }

        public NowLoginSessionType LoginSessionType { get; set; }

        public NowQualityMode QualityMode { get; set; }

        public string TargetHostname { get; set; }

        public string TargetPassword { get; set; }

        public uint TargetPort { get; set; }
    }
}
