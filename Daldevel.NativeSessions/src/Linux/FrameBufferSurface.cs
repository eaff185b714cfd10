using System;

namespace Daldevel.NativeSessions.Linux
{
    /// <summary>
    /// A session's frame buffer as a Cairo surface. The native libraries write 4 bytes a pixel in
    /// the order B, G, R and an unused or opaque fourth, rows of width * 4 bytes: Cairo's RGB24
    /// layout on this little-endian platform, so the surface reads the buffer where it is.
    /// </summary>
    public static class FrameBufferSurface
    {
        /// <summary>
        /// A surface over the buffer's memory (not a copy); null when the buffer is missing or
        /// smaller than width * height * 4 bytes. It must be disposed before the buffer is.
        /// </summary>
        public static Cairo.ImageSurface Create(IMemoryBuffer buffer, int width, int height)
        {
            if (buffer == null || buffer.Handle == IntPtr.Zero || width <= 0 || height <= 0 || buffer.Size < width * height * 4)
            {
                return null;
            }

            return new Cairo.ImageSurface(buffer.Handle, Cairo.Format.Rgb24, width, height, width * 4);
        }
    }
}
