namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Something that signs in to the online service with an account of the sign-in service (a
    /// data source of the online drive, the user's own account): where the service is and how it
    /// signs in and out.
    /// </summary>
    public interface ICloudDataSource
    {
        /// <summary>
        /// Whether the account, once signed in to the sign-in service, must also sign in to the
        /// online service.
        /// </summary>
        bool RequiresCloudAuthentication { get; }

        /// <summary>
        /// The address of the online service.
        /// </summary>
        string Server { get; }

        void Login();

        void Logoff(bool resetCredentials = true);
    }
}
