/*
 * Declares application locking. It exposes read-only capability flags for each unlock method and
 * settable authenticator key, Yubikey and fingerprint settings. It also has methods to lock, to
 * unlock with a password, and to save or clear the logon.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILockService : IService
    {
        bool CanLockApplication { get; }

        bool CanLockWithApplicationPassword { get; }

        bool CanLockWithGoogleAuthenticator { get; }

        bool CanLockWithWindowsPassword { get; }

        bool CanLockWithYubikey { get; }

        string GoogleAuthenticatorKey { get; set; }

        string IntegratedValue { get; }

        bool IsLocked { get; }

        bool ProtectWithFingerprint { get; set; }

        string Yubikey { get; set; }

        void ClearApplicationLogon();

        bool EnsureApplicationUnlocked(string password);

        void EnsureLockedIfNeeded();

        /// <summary>
        /// isAutomatic defaults to false, while minimize must always be passed.
        /// </summary>
        void Lock(bool minimize, bool isAutomatic = false);

        /// <summary>
        /// nIterations defaults to 1000 when it is omitted.
        /// </summary>
        void SaveApplicationLogon(string password, int nIterations = 1000);
    }
}
