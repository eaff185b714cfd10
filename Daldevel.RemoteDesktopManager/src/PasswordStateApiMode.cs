namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which API of a Passwordstate server is called: the V4_x API signs each call with the
    /// list's API key; WindowsAuthentication signs in as the current user, with no key.
    /// </summary>
    public enum PasswordStateApiMode
    {
        V4_x,

        WindowsAuthentication,
    }
}
