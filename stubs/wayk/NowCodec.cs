// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// Decodes the host's picture into a frame buffer. The stand-in receives no picture.
    /// </summary>
    public class NowCodec
    {
        public uint Height { get; private set; }

        public uint Width { get; private set; }

        /// <summary>
        /// The stand-in has no codec: the frame buffer is left as it is.
        /// </summary>
        public void Decode(IntPtr destination, uint stride, uint x, uint y, uint width, uint height, IntPtr buffer, uint bufferSize, uint codecId)
        {
        }

        public void SetSize(uint width, uint height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
