using Daldevel.IdentityModel;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The sign-in pages of the sign-in service, shown by the user interface.
    /// </summary>
    public interface ILucidService : IService
    {
        /// <summary>
        /// A new window that shows the sign-in pages (also an IAuthenticationDialog).
        /// </summary>
        IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow();
    }
}
