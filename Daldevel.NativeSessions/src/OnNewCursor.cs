using System;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The server defined a pointer shape: w * h RGBA pixels at data, hot spot at hotX, hotY. The
    /// data stays valid until OnFreeCursor gives it back.
    /// </summary>
    public delegate void OnNewCursor(uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY);
}
