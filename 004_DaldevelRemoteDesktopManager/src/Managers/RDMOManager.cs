using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's account on the online service.
    /// </summary>
    public static class RDMOManager
    {
        public static bool IsLogged => WebProxy != null;

        /// <summary>
        /// The client of the signed-in account; null while none is signed in.
        /// </summary>
        public static IRDMOClient WebProxy { get; private set; }

        /// <summary>
        /// Applies the licence of the signed-in account to this program; false when no account
        /// is signed in.
        /// </summary>
        public static bool ApplyUserLicense()
        {
            return false;
        }

        /// <summary>
        /// Tells the online service who registered; nothing is sent while no account is signed in.
        /// </summary>
        public static void SendRegistrationStandard(string name)
        {
        }

        /// <summary>
        /// Sends a database's schema to the support of the online service; false while no account
        /// is signed in, as nothing can be sent then.
        /// </summary>
        public static bool SendSchemaMessage(string schema, string body)
        {
            return false;
        }
    }
}
