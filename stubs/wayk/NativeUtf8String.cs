// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// A UTF-8, zero-ended copy of a string in unmanaged memory, freed by Dispose.
    /// </summary>
    public sealed class NativeUtf8String : IDisposable
    {
        private IntPtr handle;

        private NativeUtf8String(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            this.handle = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, this.handle, bytes.Length);
            Marshal.WriteByte(this.handle, bytes.Length, 0);
        }

        public static explicit operator NativeUtf8String(string value)
        {
            return new NativeUtf8String(value);
        }

        public static explicit operator IntPtr(NativeUtf8String value)
        {
            return value?.handle ?? IntPtr.Zero;
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.handle);
                this.handle = IntPtr.Zero;
            }
        }
    }
}
