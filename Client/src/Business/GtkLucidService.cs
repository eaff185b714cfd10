using Client.Views.Login;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Business
{
    /// <summary>
    /// The sign-in pages of the online accounts, in a LucidAuthenticationView.
    /// </summary>
    public class GtkLucidService : ILucidService
    {
        public IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow()
        {
            return new LucidAuthenticationView();
        }
    }
}
