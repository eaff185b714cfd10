namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a server gives back of a sign-in that it checked itself (e.g. with a Duo factor).
    /// </summary>
    public class RDMSLoginInfo
    {
    }
}
