// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// An object of the library, known to it by its handle. The stand-in's objects have none.
    /// </summary>
    public class NowObject
    {
        protected NowObject()
        {
        }

        protected NowObject(IntPtr handle)
        {
            this.Handle = handle;
        }

        public IntPtr Handle { get; }

        public static explicit operator IntPtr(NowObject value)
        {
            return value?.Handle ?? IntPtr.Zero;
        }

        public static explicit operator NowObject(IntPtr handle)
        {
            return new NowObject(handle);
        }
    }
}
