using System;

namespace Client.Views.Controls.Sessions
{
    /// <summary>
    /// A pointer shape an RDP server defined: its id, the native pixel data it was made from
    /// (given back to the session when the shape is freed) and the GDK cursor made of it.
    /// </summary>
    public class RDPCursor
    {
        public uint id;

        public IntPtr data;

        public Gdk.Cursor cursor;
    }
}
