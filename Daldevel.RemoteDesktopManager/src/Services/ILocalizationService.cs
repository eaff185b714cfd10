/*
 * Declares localization access: three CultureInfo members, a LocalizationSource, several fixed
 * message strings, and helpers that produce text for enum values and for yes/no values.
 */
using System.Globalization;

using Daldevel.RemoteDesktopManager.Localizations;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILocalizationService : IService
    {
        string CreatedByUnknown { get; }

        CultureInfo InitialCultureInfo { get; }

        CultureInfo OriginalCultureInfo { get; }

        LocalizationSource Source { get; }

        string UnableToConnectSonicWallVPN { get; }

        string UnableToDisconnectSonicWallVPN { get; }

        string UnableToOpenCommunicationSessionContinue { get; }

        string UnableToOpenVPNContinue { get; }

        CultureInfo CreateCultureInfo(string language);

        /// <summary>
        /// T has no constraint, so any type can be passed, not only enums.
        /// </summary>
        string GetEnumText<T>(T enumValue);

        string GetYesNo(bool value);
    }
}
