namespace Daldevel.ADAL
{
    /// <summary>
    /// A window that shows the pages of an Azure AD sign-in: Open shows them until Close (or the
    /// user closes the window, Canceled); each failed navigation (the redirect address carrying
    /// the answer) comes to OnNavigating.
    /// </summary>
    public interface IWebUI
    {
        event WebUIDelegate OnClosing;

        event WebUINavigationDelegate OnNavigating;

        bool Canceled { get; }

        void Close();

        void Open(string url);
    }
}
