using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The program's registration: the serial kept in the options, and the days left to register
    /// the free edition, counted from the program's first start.
    /// </summary>
    public static class RegistrationManager
    {
        public const int FreeRegistrationDays = 30;

        /// <summary>
        /// None once the period is over, or when the installation date is after today (or not set).
        /// </summary>
        public static int FreeRegistrationDaysLeft => OptionManager.Options.InstallationDate > DateTime.Now ? 0 : Math.Max(0, FreeRegistrationDays - (int)(DateTime.Now - OptionManager.Options.InstallationDate).TotalDays);

        /// <summary>
        /// Only a registered enterprise licence grants the enterprise edition; a free
        /// registration does not.
        /// </summary>
        public static bool IsEnterpriseEdition => false;

        /// <summary>
        /// Without an enterprise licence the program is the free edition.
        /// </summary>
        public static bool IsFreeEdition => !IsEnterpriseEdition;

        /// <summary>
        /// The registration state is read from the options, which are loaded at the start.
        /// </summary>
        public static bool IsReady => true;

        public static bool IsRegisteredFree => IsValidLicense(Serial);

        public static string Serial => OptionManager.Options.RegistrationSerial;

        public static bool IsValidLicense(string serial)
        {
            return !string.IsNullOrEmpty(serial) && Business.License.IsValid(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
        }
    }
}
