// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System.Collections.Generic;
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// The host's displays; the stand-in knows none.
    /// </summary>
    public class NowSurfaceManager
    {
        public NowSurfaceDefStruct Surface { get; private set; }

        public ushort SurfaceId => this.Surface.surfaceId;

        public IEnumerable<NowSurfaceDefStruct> Surfaces => new NowSurfaceDefStruct[0];

        public void SetSurface(ushort id)
        {
            this.Surface = new NowSurfaceDefStruct { surfaceId = id };
        }
    }
}
