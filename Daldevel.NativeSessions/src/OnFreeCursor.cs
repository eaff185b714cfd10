using System;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The pointer shape is no longer used; returns the data pointer OnNewCursor was given, which
    /// the native side then frees (Zero: nothing to free).
    /// </summary>
    public delegate IntPtr OnFreeCursor(uint id);
}
