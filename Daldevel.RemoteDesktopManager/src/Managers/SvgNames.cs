/*
 * Lists the names of the vector icons as string constants, each equal to its own identifier
 * through nameof. A caller forms an image key by appending a size suffix, so the constant Group
 * gives "GroupSmall" and "GroupLarge". The image service builds keys the same way from enum value
 * names, so an enum member spelled like a constant here reaches the same picture.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The names of the SVG icons (entry types, settings pages, ...). Each name is also the key
    /// of its image: ImageStore.Get(name + "Small") or ImageStore.Get(name + "Large").
    /// </summary>
    public static class SvgNames
    {
        /// <summary>
        /// Because of nameof, renaming a constant also changes its image key, and the stored images
        /// must then carry the new name.
        /// </summary>
        public const string Account = nameof(Account);

        /// <summary>
        /// Being const, these values are copied into each calling assembly at compile time, so a
        /// changed name reaches a caller only after that caller is rebuilt.
        /// </summary>
        public const string AdvancedSettings = nameof(AdvancedSettings);

        public const string ApiKey = nameof(ApiKey);

        public const string AppleKeychain = nameof(AppleKeychain);

        public const string AuthAnvilPasswordServer = nameof(AuthAnvilPasswordServer);

        public const string AzureKeyVault = nameof(AzureKeyVault);

        public const string Bank = nameof(Bank);

        public const string BeyondTrustPasswordSafeConsole = nameof(BeyondTrustPasswordSafeConsole);

        public const string Bitcoin = nameof(Bitcoin);

        public const string Bitwarden = nameof(Bitwarden);

        public const string BrowserExtensionsSettings = nameof(BrowserExtensionsSettings);

        public const string Citrix = nameof(Citrix);

        public const string CitrixWeb = nameof(CitrixWeb);

        public const string CommandLine = nameof(CommandLine);

        public const string ConnectionString = nameof(ConnectionString);

        public const string Contact = nameof(Contact);

        public const string ControlUp = nameof(ControlUp);

        public const string CopyApiKey = nameof(CopyApiKey);

        public const string Credentials = nameof(Credentials);

        public const string CreditCard = nameof(CreditCard);

        public const string Dashlane = nameof(Dashlane);

        /// <summary>
        /// The value keeps its letters exactly as written, so its keys are "DODSmall" and
        /// "DODLarge".
        /// </summary>
        public const string DOD = nameof(DOD);

        public const string Dameware = nameof(Dameware);

        public const string DataReport = nameof(DataReport);

        public const string DataSource = nameof(DataSource);

        public const string Database = nameof(Database);

        public const string DellIDrac = nameof(DellIDrac);

        public const string DeskRoll = nameof(DeskRoll);

        public const string Document = nameof(Document);

        public const string Domain = nameof(Domain);

        public const string DropBox = nameof(DropBox);

        public const string Email = nameof(Email);

        public const string Firefox = nameof(Firefox);

        public const string Ftp = nameof(Ftp);

        public const string Gateway = nameof(Gateway);

        public const string GeneralSettings = nameof(GeneralSettings);

        public const string GoToAssist = nameof(GoToAssist);

        public const string GoogleChrome = nameof(GoogleChrome);

        public const string GoogleCloud = nameof(GoogleCloud);

        public const string GoogleDrive = nameof(GoogleDrive);

        public const string Group = nameof(Group);

        public const string HPILo = nameof(HPILo);

        public const string Host = nameof(Host);

        public const string HpRGS = nameof(HpRGS);

        public const string Hub = nameof(Hub);

        public const string HyperV = nameof(HyperV);

        public const string IntelAMT = nameof(IntelAMT);

        public const string InventoryReport = nameof(InventoryReport);

        public const string KeePass = nameof(KeePass);

        public const string Keeper = nameof(Keeper);

        public const string LastPass = nameof(LastPass);

        public const string Membership = nameof(Membership);

        public const string MySQL = nameof(MySQL);

        public const string OnePassword = nameof(OnePassword);

        public const string OpenWeb = nameof(OpenWeb);

        public const string Other = nameof(Other);

        public const string OTP = nameof(OTP);

        public const string Passport = nameof(Passport);

        public const string PassPortal = nameof(PassPortal);

        public const string PasswordList = nameof(PasswordList);

        public const string PasswordSafe = nameof(PasswordSafe);

        public const string Passwordstate = nameof(Passwordstate);

        public const string PasswordVaultManager = nameof(PasswordVaultManager);

        public const string PleasantPasswordServer = nameof(PleasantPasswordServer);

        public const string PMPro = nameof(PMPro);

        public const string PortForward = nameof(PortForward);

        public const string PrivateKey = nameof(PrivateKey);

        public const string Putty = nameof(Putty);

        public const string RDCommander = nameof(RDCommander);

        public const string RDP = nameof(RDP);

        public const string Radmin = nameof(Radmin);

        public const string RemoteAssistance = nameof(RemoteAssistance);

        public const string Repository = nameof(Repository);

        public const string Root = nameof(Root);

        public const string S3 = nameof(S3);

        public const string SecretServer = nameof(SecretServer);

        public const string SFtp = nameof(SFtp);

        public const string SNMP = nameof(SNMP);

        public const string SOLROTIA = nameof(SOLROTIA);

        public const string SolroTiark = nameof(SolroTiark);

        public const string SolroTiarkAim = nameof(SolroTiarkAim);

        public const string SQLite = nameof(SQLite);

        public const string SQLServer = nameof(SQLServer);

        public const string Safari = nameof(Safari);

        public const string SafeDeposit = nameof(SafeDeposit);

        public const string ScreenConnect = nameof(ScreenConnect);

        public const string SecuritySettings = nameof(SecuritySettings);

        public const string SessionTool = nameof(SessionTool);

        public const string SessionTypeSettings = nameof(SessionTypeSettings);

        public const string Skype = nameof(Skype);

        public const string SmartFolder = nameof(SmartFolder);

        public const string SocialNumber = nameof(SocialNumber);

        public const string Spiceworks = nameof(Spiceworks);

        public const string Splunk = nameof(Splunk);

        public const string SshShell = nameof(SshShell);

        public const string Sync = nameof(Sync);

        public const string TeamPass = nameof(TeamPass);

        public const string TeamViewerConsole = nameof(TeamViewerConsole);

        public const string ToolsSettings = nameof(ToolsSettings);

        public const string TrueKey = nameof(TrueKey);

        public const string UserInterfaceSettings = nameof(UserInterfaceSettings);

        public const string VMwareVmrc = nameof(VMwareVmrc);

        public const string VNC = nameof(VNC);

        public const string Web = nameof(Web);

        /// <summary>
        /// The suffix is always appended to the whole name, so this gives "WebDavSmall", a key
        /// separate from Web's "WebSmall".
        /// </summary>
        public const string WebDav = nameof(WebDav);

        public const string WindowsVault = nameof(WindowsVault);

        public const string WindowsVirtualPC = nameof(WindowsVirtualPC);

        public const string XWindow = nameof(XWindow);

        public const string XenServer = nameof(XenServer);

        public const string ZohoVault = nameof(ZohoVault);
    }
}
