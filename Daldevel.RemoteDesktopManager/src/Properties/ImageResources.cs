/*
 * Looks up the program's icons by name. Every property and helper passes a key string to
 * ImageStore.Get, and the SVG helpers pass a name and a colour string to ImageStore.GetSvgRaw.
 * Property keys come from nameof, so each key equals the property's own name, and those names end
 * in Large or Small. GetLargeImage and GetSvgLargeImage build the same keys by appending "Large".
 * Nothing is cached here, so every access asks ImageStore again.
 */
using Daldevel.Drawing;
using Daldevel.Images;

namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// The application's named images (blank placeholders, see ImageStore).
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// The SVG markup of a custom-coloured icon: the named icon in the given colour
        /// ("#rrggbb"; the colour of the text around it when empty).
        /// </summary>
        public static string GetCustomSvgRaw(string svgName, string colorCode)
        {
            // colorCode is passed on unchanged; its "#rrggbb" form is not checked here.
            return ImageStore.GetSvgRaw(svgName, colorCode);
        }

        /// <summary>
        /// Takes a palette instead of a colour code and returns exactly what GetSvgRaw returns for
        /// the same name and palette.
        /// </summary>
        public static string GetCustomSvgRaw(string svgName, ImagePaletteType palette)
        {
            return GetSvgRaw(svgName, palette);
        }

        /// <summary>
        /// The SVG markup of the named icon in the palette's colours: the colour of the text
        /// around it for the context palettes, the icon's own (neutral grey) for
        /// UseGivenPalette.
        /// </summary>
        public static string GetSvgRaw(string svgName, ImagePaletteType palette)
        {
            // This compares against UseGivenPalette alone, so every other value of
            // ImagePaletteType gets "currentColor", whatever that value is called.
            return ImageStore.GetSvgRaw(svgName, palette == ImagePaletteType.UseGivenPalette ? "#808080" : "currentColor");
        }

        /// <summary>
        /// nameof makes the key the property's own name, here "ApplicationLarge". Renaming a
        /// property therefore changes the image it fetches, and the new name must match a key
        /// ImageStore knows.
        /// </summary>
        public static Image ApplicationLarge => ImageStore.Get(nameof(ApplicationLarge));

        /// <summary>
        /// The Large and Small sizes of one icon are separate keys and separate properties; this
        /// pair differs only in its suffix.
        /// </summary>
        public static Image BatchActionAutomaticAutofillWebLarge => ImageStore.Get(nameof(BatchActionAutomaticAutofillWebLarge));

        public static Image BatchActionAutomaticAutofillWebSmall => ImageStore.Get(nameof(BatchActionAutomaticAutofillWebSmall));

        public static Image CredentialBitwardenLarge => ImageStore.Get(nameof(CredentialBitwardenLarge));

        public static Image CredentialDefaultSmall => ImageStore.Get(nameof(CredentialDefaultSmall));

        public static Image CredentialOnePasswordLarge => ImageStore.Get(nameof(CredentialOnePasswordLarge));

        /// <summary>
        /// The Dashboard and DataSource groups share base names such as Ftp, SFtp, MySQL and
        /// SQLite, but they are still distinct keys, looked up separately.
        /// </summary>
        public static Image DashboardDODLarge => ImageStore.Get(nameof(DashboardDODLarge));

        public static Image DashboardDataSourcesLarge => ImageStore.Get(nameof(DashboardDataSourcesLarge));

        public static Image DashboardDuoLarge => ImageStore.Get(nameof(DashboardDuoLarge));

        public static Image DashboardFtpLarge => ImageStore.Get(nameof(DashboardFtpLarge));

        public static Image DashboardSFtpLarge => ImageStore.Get(nameof(DashboardSFtpLarge));

        public static Image DashboardMySQLLarge => ImageStore.Get(nameof(DashboardMySQLLarge));

        public static Image DashboardSQLiteLarge => ImageStore.Get(nameof(DashboardSQLiteLarge));

        public static Image DashboardSQLServerLarge => ImageStore.Get(nameof(DashboardSQLServerLarge));

        /// <summary>
        /// The DataEntry icons exist here only as Small properties; there is no Large property for
        /// them.
        /// </summary>
        public static Image DataEntryCreditCardSmall => ImageStore.Get(nameof(DataEntryCreditCardSmall));

        public static Image DataEntrySerialSmall => ImageStore.Get(nameof(DataEntrySerialSmall));

        public static Image DataEntryWebSmall => ImageStore.Get(nameof(DataEntryWebSmall));

        /// <summary>
        /// Most DataSource icons come in Large and Small pairs; SOLROTIA has only a Large property
        /// here.
        /// </summary>
        public static Image DataSourceDODLarge => ImageStore.Get(nameof(DataSourceDODLarge));

        public static Image DataSourceDODSmall => ImageStore.Get(nameof(DataSourceDODSmall));

        public static Image DataSourceFtpLarge => ImageStore.Get(nameof(DataSourceFtpLarge));

        public static Image DataSourceFtpSmall => ImageStore.Get(nameof(DataSourceFtpSmall));

        public static Image DataSourceSFtpLarge => ImageStore.Get(nameof(DataSourceSFtpLarge));

        public static Image DataSourceSFtpSmall => ImageStore.Get(nameof(DataSourceSFtpSmall));

        public static Image DataSourceSOLROTIALarge => ImageStore.Get(nameof(DataSourceSOLROTIALarge));

        public static Image DataSourceMySQLLarge => ImageStore.Get(nameof(DataSourceMySQLLarge));

        public static Image DataSourceMySQLSmall => ImageStore.Get(nameof(DataSourceMySQLSmall));

        public static Image DataSourceSQLServerLarge => ImageStore.Get(nameof(DataSourceSQLServerLarge));

        public static Image DataSourceSQLServerSmall => ImageStore.Get(nameof(DataSourceSQLServerSmall));

        public static Image DataSourceSQLiteLarge => ImageStore.Get(nameof(DataSourceSQLiteLarge));

        public static Image DataSourceSQLiteSmall => ImageStore.Get(nameof(DataSourceSQLiteSmall));

        /// <summary>
        /// The named icon at 32 pixels (the icon stored as svgName + "Large").
        /// </summary>
        public static Image GetSvgLargeImage(string svgName)
        {
            // Appends "Large" to the name, so GetSvgLargeImage("SessionEdge") fetches the key
            // "SessionEdgeLarge", the same image as the SessionEdgeLarge property.
            return ImageStore.Get(svgName + "Large");
        }

        /// <summary>
        /// The named image at 32 pixels (the image stored as name + "Large").
        /// </summary>
        public static Image GetLargeImage(string name)
        {
            // Builds the same key as GetSvgLargeImage: GetLargeImage("DashboardFtp") looks up
            // "DashboardFtpLarge". A name that already ends in "Large" gets a second suffix, as in
            // "XLargeLarge".
            return ImageStore.Get(name + "Large");
        }

        public static Image GroupFolderSmall => ImageStore.Get(nameof(GroupFolderSmall));

        public static Image NavAllSmall => ImageStore.Get(nameof(NavAllSmall));

        public static Image NavDataSourcesSmall => ImageStore.Get(nameof(NavDataSourcesSmall));

        public static Image NavDocumentSmall => ImageStore.Get(nameof(NavDocumentSmall));

        /// <summary>
        /// The Ribbon icons mix sizes: RibbonLock has both, and the others have only one size each.
        /// </summary>
        public static Image RibbonAddSmall => ImageStore.Get(nameof(RibbonAddSmall));

        public static Image RibbonChangePasswordLarge => ImageStore.Get(nameof(RibbonChangePasswordLarge));

        public static Image RibbonEditBatchLarge => ImageStore.Get(nameof(RibbonEditBatchLarge));

        public static Image RibbonGoOfflineLarge => ImageStore.Get(nameof(RibbonGoOfflineLarge));

        public static Image RibbonLockLarge => ImageStore.Get(nameof(RibbonLockLarge));

        public static Image RibbonLockSmall => ImageStore.Get(nameof(RibbonLockSmall));

        public static Image RibbonPasswordGeneratorSmall => ImageStore.Get(nameof(RibbonPasswordGeneratorSmall));

        public static Image RibbonRDMOBackupSmall => ImageStore.Get(nameof(RibbonRDMOBackupSmall));

        public static Image RibbonViewPasswordSmall => ImageStore.Get(nameof(RibbonViewPasswordSmall));

        public static Image RibbonViewSmall => ImageStore.Get(nameof(RibbonViewSmall));

        public static Image SectionHardwareSmall => ImageStore.Get(nameof(SectionHardwareSmall));

        /// <summary>
        /// The Session icons come in Large and Small pairs, so GetLargeImage("SessionOpera") and
        /// the SessionOperaLarge property name the same key.
        /// </summary>
        public static Image SessionEdgeLarge => ImageStore.Get(nameof(SessionEdgeLarge));

        public static Image SessionEdgeSmall => ImageStore.Get(nameof(SessionEdgeSmall));

        public static Image SessionFirefoxLarge => ImageStore.Get(nameof(SessionFirefoxLarge));

        public static Image SessionFirefoxSmall => ImageStore.Get(nameof(SessionFirefoxSmall));

        public static Image SessionGoogleChromeLarge => ImageStore.Get(nameof(SessionGoogleChromeLarge));

        public static Image SessionGoogleChromeSmall => ImageStore.Get(nameof(SessionGoogleChromeSmall));

        public static Image SessionIELarge => ImageStore.Get(nameof(SessionIELarge));

        public static Image SessionIESmall => ImageStore.Get(nameof(SessionIESmall));

        public static Image SessionOperaLarge => ImageStore.Get(nameof(SessionOperaLarge));

        public static Image SessionOperaSmall => ImageStore.Get(nameof(SessionOperaSmall));

        public static Image SessionSafariLarge => ImageStore.Get(nameof(SessionSafariLarge));

        public static Image SessionSafariSmall => ImageStore.Get(nameof(SessionSafariSmall));

        public static Image SessionWebBrowserLarge => ImageStore.Get(nameof(SessionWebBrowserLarge));

        public static Image SessionWebBrowserSmall => ImageStore.Get(nameof(SessionWebBrowserSmall));

        /// <summary>
        /// StatusConnected has only a Small property. GetLargeImage("StatusConnected") would ask
        /// ImageStore for "StatusConnectedLarge", a key no property here names.
        /// </summary>
        public static Image StatusConnectedSmall => ImageStore.Get(nameof(StatusConnectedSmall));

        public static Image StatusWarningLarge => ImageStore.Get(nameof(StatusWarningLarge));
    }
}
