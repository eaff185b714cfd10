// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// Reads the library's strings.
    /// </summary>
    public static class WaykMarshaller
    {
        /// <summary>
        /// The UTF-8, zero-ended string at the pointer; null for a null pointer.
        /// </summary>
        public static string GetUtf8String(IntPtr value)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }

            var length = 0;
            while (Marshal.ReadByte(value, length) != 0)
            {
                length++;
            }

            var bytes = new byte[length];
            Marshal.Copy(value, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
