/*
 * Opens an existing session the same way as its base class, but reports the ExistingSSHSession
 * application.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingSSHSessionOpener : VPNExistingSessionOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingSSHSession;
    }
}
