namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The program's registration: the edition that its licence grants.
    /// </summary>
    public static class RegistrationManager
    {
        /// <summary>
        /// Only a registered enterprise licence grants the enterprise edition; none is.
        /// </summary>
        public static bool IsEnterpriseEdition => false;

        /// <summary>
        /// The registration state is read from the options, which are loaded at the start.
        /// </summary>
        public static bool IsReady => true;
    }
}
