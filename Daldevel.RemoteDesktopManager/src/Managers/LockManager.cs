/*
 * Controls locking of the application UI and which methods can unlock it. The first is an
 * application password whose MD5 is stored as VersionStamp on the first data source. Windows
 * credentials are marked by storing the MD5 of IntegratedValue in that same slot. Duo, Yubikey,
 * Google Authenticator and fingerprint settings are copied to every data source. Two lazily
 * computed flags cache whether a password or Windows lock exists, and SaveApplicationLogon and
 * ClearApplicationLogon reset them. The static constructor hooks Windows session and power events
 * for automatic locking, and Unhook removes those handlers.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    internal static class LockManager
    {
        /// <summary>
        /// Stands for Windows integrated credentials: its MD5 is stored in place of a password
        /// hash.
        /// </summary>
        public const string IntegratedValue = "[INTEGRATED]";

        /// <summary>
        /// Null means not yet computed; the getters fill these on first read.
        /// </summary>
        private static bool? canLockWithApplicationPassword = null;
        private static bool? canLockWithWindowsPassword = null;
        private static string duoKey = null;
        private static string googleAuthenticatorKey = null;
        private static string integratedFlag = null;
        private static bool protectWithFingerprint = false;
        private static string yubikey = null;

        static LockManager()
        {
            DelegateUnlockToApplication = true;
            yubikey = string.Empty;

            // These handlers stay registered for the life of the process unless Unhook is called.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// Values mirror the Win32 LogonUser logon type and provider constants.
        /// </summary>
        internal enum LogonType
        {
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            Unlock = 7,
            NetworkClearText = 8,
            NewCredentials = 9
        }

        internal enum LogonProvider
        {
            Default = 0,
            WinNT35 = 1,
            WinNT40 = 2,
            WinNT50 = 3
        }

        /// <summary>
        /// Returns the stored MD5 stamp, not a plain password; empty when nothing is configured.
        /// </summary>
        public static string ApplicationPassword
        {
            get
            {
                ExtractLockInfo(out string password);
                return string.IsNullOrEmpty(password) ? string.Empty : password;
            }
        }

        public static bool CanLockApplication
        {
            // Any one configured method is enough to allow locking.
            get { return CanLockWithApplicationPassword || CanLockWithWindowsPassword || CanLockWithDuo || CanLockWithYubikey || CanLockWithGoogleAuthenticator || CanLockWithFingerprint; }
        }

        public static bool CanLockWithApplicationPassword
        {
            get
            {
                if (canLockWithApplicationPassword == null)
                {
                    ExtractLockInfo(out string password);
                    canLockWithApplicationPassword = string.IsNullOrEmpty(password) == false;
                }

                return (bool)canLockWithApplicationPassword;
            }
        }

        /// <summary>
        /// Reports whether the active data source has two-factor configured; false when there is no
        /// data source.
        /// </summary>
        public static bool CanLockWithDataSourceTwoFactor
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                {
                    return false;
                }

                return DataSourceManager.DataSource.TwoFactorInfo.IsConfigured;
            }
        }

        public static bool CanLockWithDuo
        {
            get
            {
                // Only the first data source's settings decide the lock methods below.
                if (OptionManager.Options.DataSources.Length == 0)
                {
                    return false;
                }

                return string.IsNullOrEmpty(OptionManager.Options.DataSources[0].Duo) == false;
            }
        }

        public static bool CanLockWithFingerprint
        {
            get
            {
                if (OptionManager.Options.DataSources.Length == 0)
                {
                    return false;
                }

                return OptionManager.Options.DataSources[0].ProtectWithFingerprint;
            }
        }

        public static bool CanLockWithGoogleAuthenticator
        {
            get
            {
                if (OptionManager.Options.DataSources.Length == 0)
                {
                    return false;
                }

                return string.IsNullOrEmpty(OptionManager.Options.DataSources[0].GoogleAuthenticator) == false;
            }
        }

        public static bool CanLockWithWindowsPassword
        {
            get
            {
                // The Windows marker lives in the same slot as the application password, so
                // without a stored stamp there is nothing to compare.
                if (!CanLockWithApplicationPassword)
                {
                    return false;
                }

                if (canLockWithWindowsPassword == null)
                {
                    ExtractLockInfo(out string password);
                    // For example, a stamp equal to MD5("[INTEGRATED]") gives true; any other hash
                    // gives false.
                    canLockWithWindowsPassword = IsIntegratedSecurityPassword(password);
                }

                return (bool)canLockWithWindowsPassword;
            }
        }

        public static bool CanLockWithYubikey
        {
            get
            {
                if (OptionManager.Options.DataSources.Length == 0)
                {
                    return false;
                }

                return string.IsNullOrEmpty(OptionManager.Options.DataSources[0].Yubikey) == false;
            }
        }

        public static bool DelegateUnlockToApplication { get; set; }

        /// <summary>
        /// The setter writes the key to every data source, while CanLockWithDuo reads only the
        /// first.
        /// </summary>
        public static string DuoKey
        {
            get
            {
                return duoKey;
            }
            set
            {
                duoKey = value;

                foreach (BaseConnectionDataSource dataSource in OptionManager.Options.DataSources)
                {
                    dataSource.Duo = value;
                }
            }
        }

        public static string GoogleAuthenticatorKey
        {
            get
            {
                return googleAuthenticatorKey;
            }
            set
            {
                googleAuthenticatorKey = value;

                foreach (BaseConnectionDataSource dataSource in OptionManager.Options.DataSources)
                {
                    dataSource.GoogleAuthenticator = value;
                }
            }
        }

        public static bool IsLocked { get; set; }

        private static string IntegratedFlag
        {
            get
            {
                if (integratedFlag == null)
                {
                    // Computed once and reused for every comparison.
                    integratedFlag = EncryptionManager.CalculateMD5(IntegratedValue);
                }

                return integratedFlag;
            }
        }

        public static bool ProtectWithFingerprint
        {
            get
            {
                return protectWithFingerprint;
            }
            set
            {
                protectWithFingerprint = value;

                foreach (BaseConnectionDataSource dataSource in OptionManager.Options.DataSources)
                {
                    dataSource.ProtectWithFingerprint = value;
                }
            }
        }

        public static bool RequiredApplicationPassword
        {
            get
            {
                return false;
            }
        }

        public static string VersionStamp { get; set; }

        public static string Yubikey
        {
            get
            {
                return yubikey;
            }
            set
            {
                yubikey = value;

                foreach (BaseConnectionDataSource dataSource in OptionManager.Options.DataSources)
                {
                    dataSource.Yubikey = value;
                }
            }
        }

        public static void CheckApplicationPasswordPolicy()
        {
            if (RequiredApplicationPassword && string.IsNullOrEmpty(ApplicationPassword))
            {
                EnterApplicationPassword();
            }
        }

        public static void ClearApplicationLogon()
        {
            // Clearing the stamp everywhere removes both the application password and the Windows
            // marker.
            VersionStamp = string.Empty;

            foreach (BaseConnectionDataSource source in OptionManager.Options.DataSources)
            {
                source.VersionStamp = string.Empty;
            }

            // Reset flag so the next call reloads all settings
            canLockWithApplicationPassword = null;
            canLockWithWindowsPassword = null;
        }

        /// <summary>
        /// True when the data source is not two-factor locked or UnlockTwoFactor succeeds.
        /// </summary>
        public static bool EnsureDataSourceUnlockedTwoFactor()
        {
            if (!DataSourceManager.DataSource.IsTwoFactorLocked)
            {
                return true;
            }

            if (!ConnectionManager.DataSource.UnlockTwoFactor(false))
            {
                return false;
            }

            return true;
        }

        public static void EnterApplicationPassword()
        {
            CheckApplicationPasswordPolicy();
        }

        /// <summary>
        /// Both sides are hashes: calling SaveApplicationLogon with IntegratedValue stores exactly
        /// IntegratedFlag, which this method then recognises.
        /// </summary>
        public static bool IsIntegratedSecurityPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(IntegratedFlag))
            {
                return false;
            }

            return password == IntegratedFlag;
        }

        /// <summary>
        /// A call while already locked returns at once. When no unlock method exists, a manual
        /// request shows a message queued through ThreadManager with 500, and an automatic one
        /// returns silently.
        /// </summary>
        public static void Lock(bool minimize, bool isAutomatic = false)
        {
            if (IsLocked)
            {
                return;
            }

            if (!CanLockApplication)
            {
                if (!isAutomatic)
                {
                    ThreadManager.Push(() => Kernel.UIService.ShowMessage(MsgResources.TheApplicationLockMustBeConfigured), 500);
                }

                return;
            }

            // Setting IsLocked first makes repeated calls return early.
            IsLocked = true;
            Kernel.UIService.LockUI();
        }

        public static void SaveApplicationLogon(string password)
        {
            // Only the MD5 of the password is kept, in VersionStamp, before options are saved.
            VersionStamp = EncryptionManager.CalculateMD5(password);
            OptionManager.SaveOptions(false);

            // Reset flag so the next call reloads all settings
            canLockWithApplicationPassword = null;
            canLockWithWindowsPassword = null;
        }

        public static void Unhook()
        {
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        public static bool ValidateApplicationLogon(string password)
        {
            password = EncryptionManager.CalculateMD5(password);
            ExtractLockInfo(out string passwordCorrect);
            // Compares hashes, treating a null stamp on either side as empty.
            return password.NullToEmpty() == passwordCorrect.NullToEmpty();
        }

        public static bool ValidateIntegratedSecurity(string username, string password)
        {
            return Kernel.AuthenticationService.AuthenticateUser(username, password);
        }

        /// <summary>
        /// Reads the stamp from the first data source and also copies it into VersionStamp; the
        /// result is empty when there are no data sources or no stamp.
        /// </summary>
        private static void ExtractLockInfo(out string password)
        {
            password = string.Empty;

            if (OptionManager.Options.DataSources.Length == 0)
            {
                return;
            }

            VersionStamp = OptionManager.Options.DataSources[0].VersionStamp;

            if (string.IsNullOrEmpty(VersionStamp))
            {
                return;
            }

            password = VersionStamp;
        }

        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Locks only on suspend, and only when AutoLockOnStandby is on and some unlock method
            // exists.
            if (!CanLockApplication || !OptionManager.Options.AutoLockOnStandby || e.Mode != PowerModes.Suspend)
            {
                return;
            }

            Lock(true, false);
        }

        private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Locks when Windows locks the session, if AutoLockOnWindowsLock is set and some
            // unlock method exists.
            if (!CanLockApplication || !OptionManager.Options.AutoLockOnWindowsLock || e.Reason != SessionSwitchReason.SessionLock)
            {
                return;
            }

            Lock(true, false);
        }
    }
}
