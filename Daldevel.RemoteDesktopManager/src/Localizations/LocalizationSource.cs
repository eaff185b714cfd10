namespace Daldevel.RemoteDesktopManager.Localizations
{
    /// <summary>
    /// Where the translations of the user interface come from (ILocalizationService.Source). No
    /// code names a value yet; values are added as code uses them.
    /// </summary>
    public enum LocalizationSource
    {
    }
}
