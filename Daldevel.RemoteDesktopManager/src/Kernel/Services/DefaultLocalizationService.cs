/*
 * Provides culture settings, a few fixed message texts, and enum and yes/no wording, read from
 * LocalizationManager and the MsgResources and UIResources tables each time they are asked for.
 */
using System.Globalization;
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The languages and texts of LocalizationManager.
    /// </summary>
    public class DefaultLocalizationService : ILocalizationService
    {
        public string CreatedByUnknown => MsgResources.CreatedByUnknown;

        /// <summary>
        /// Comes from the manager, while OriginalCultureInfo below ignores it.
        /// </summary>
        public CultureInfo InitialCultureInfo => LocalizationManager.InitialCultureInfo;

        /// <summary>
        /// The system's language, whatever the options chose.
        /// </summary>
        public CultureInfo OriginalCultureInfo => CultureInfo.InstalledUICulture;

        /// <summary>
        /// Always the type's default value; this service never reports any other source.
        /// </summary>
        public LocalizationSource Source => default;

        public string UnableToConnectSonicWallVPN => MsgResources.UnableToConnectSonicWallVPN;

        public string UnableToDisconnectSonicWallVPN => MsgResources.UnableToDisconnectSonicWallVPN;

        public string UnableToOpenCommunicationSessionContinue => MsgResources.UnableToOpenCommunicationSessionContinue;

        public string UnableToOpenVPNContinue => MsgResources.UnableToOpenVPNContinue;

        public CultureInfo CreateCultureInfo(string language)
        {
            return LocalizationManager.CreateCultureInfo(language);
        }

        public string GetEnumText<T>(T enumValue)
        {
            return LocalizationManager.GetEnumText(enumValue);
        }

        public string GetYesNo(bool value)
        {
            // The words come from UIResources, so they follow whatever culture the resource lookup
            // uses at the time of the call.
            return value ? UIResources.butYes : UIResources.butNo;
        }
    }
}
