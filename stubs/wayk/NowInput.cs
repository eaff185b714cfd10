// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// The viewer's input to the host.
    /// </summary>
    public class NowInput
    {
        private bool viewOnly;

        public delegate void OnMouseCursorHandler(IntPtr cursor);

        public event OnMouseCursorHandler OnMouseCursor;

        public bool GetViewOnlyMode()
        {
            return this.viewOnly;
        }

        public void ToggleViewOnlyMode()
        {
            this.viewOnly = !this.viewOnly;
        }
    }
}
