using System;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public partial class UIService
    {
        /// <summary>
        /// Raised when the program locks itself (LockManager.Lock); the user interface that
        /// handles it hides the entries and sessions until the user unlocks.
        /// </summary>
        public static event Action UILocked;

        /// <summary>
        /// Tells the user interface that the program is locked (see UILocked).
        /// </summary>
        public static void LockUI()
        {
            UILocked?.Invoke();
        }
    }
}
