/*
 * Wraps a block of memory from Marshal.AllocHGlobal, created only through NewInstance. Dispose
 * frees the block and resets Handle and Size, so a second Dispose call returns early.
 */
using System;

namespace Daldevel.NativeSessions
{
    public class UnmanagedMemoryBuffer : IMemoryBuffer
    {
        public int Size { get; private set; }
        public IntPtr Handle { get; private set; }
        public object Lock { get; private set; }

        private UnmanagedMemoryBuffer()
        {
            Lock = new object();
        }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero)
                return;
            System.Runtime.InteropServices.Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
            Size = 0;
        }

        public static IMemoryBuffer NewInstance(int size)
        {
            // A zero or negative size returns null instead of a buffer, so callers must check the
            // result before using it.
            if (size <= 0)
                return null;
            var memBuf = new UnmanagedMemoryBuffer
            {
                Size = size,
                Handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(size)
            };
            return memBuf.Handle == IntPtr.Zero ? null : memBuf;
        }
    }
}
