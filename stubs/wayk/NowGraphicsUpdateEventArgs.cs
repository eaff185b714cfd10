// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// A rectangle of the host's picture, encoded by a codec.
    /// </summary>
    public class NowGraphicsUpdateEventArgs : EventArgs
    {
        public IntPtr Buffer { get; set; }

        public uint BufferSize { get; set; }

        public uint CodecId { get; set; }

        public uint Height { get; set; }

        public uint Width { get; set; }

        public uint X { get; set; }

        public uint Y { get; set; }
    }
}
