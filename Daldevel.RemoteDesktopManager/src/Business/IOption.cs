/*
 * Declares the contract for application options as one flat set of properties covering filtering,
 * reports, expiry notifications, offline storage, networking, remote tools and UI state, plus two
 * lookup methods. Nearly every property has a getter and setter, so callers both read and change
 * settings through this interface. The interface itself checks no ranges and links no values; any
 * validation or persistence belongs to the implementing class.
 */
using System.Collections.Generic;
using System.Security;

using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Business
{
	public interface IOption
	{
		bool AddAttachmentWithPrompt { get; set; }
		int AgentConnectionTimeOut { get; set; }
		bool AllowMultipleConnectionPerSession { get; set; }
		bool ApplicationPasswordEncrypt { get; set; }
		bool AutomaticallyOpenFileLocationAfterSessionRecording { get; set; }
		bool AutoRefreshTodo { get; set; }
		bool CaseSensitiveFilter { get; set; }
		/// <summary>
		/// Get-only, so the list cannot be swapped out through this interface; data sources are
		/// added or removed through the returned list itself.
		/// </summary>
		SortableBindingList<BaseConnectionDataSource> DataSourceList { get; }
		CredentialEntryAction DefaultCredentialEntryAction { get; set; }
		GroupEntryAction DefaultGroupEntryAction { get; set; }
		string DefaultSaveAsDocumentPath { get; set; }
		/// <summary>
		/// The setter replaces the whole list of strings; changing entries in place goes through
		/// the list returned by the getter.
		/// </summary>
		List<string> DeleteOnStartUp { get; set; }
		bool DisableHttpLinker { get; set; }
		bool DisableStackTrace { get; set; }
		string RoboFormDevideId { get; set; }
		bool DisableHttpLinkerPrivateVault { get; set; }
		bool DisableMultiThreadLoading { get; set; }
		bool DisableOfflineMultiThread { get; set; }
		bool EnableOfflineReadWriteLocks { get; set; }
		string EncryptionInfo { get; set; }
		bool EnsurePasswordVaultManagerPresent { get; set; }
		bool FilterIgnoreDiacriticalMarks { get; set; }
		/// <summary>
		/// FilterLocation, FilterMaxItem and FilterMode together with the Include...InFilter flags
		/// below make up the filter settings.
		/// </summary>
		FilterLocation FilterLocation { get; set; }
		int FilterMaxItem { get; set; }
		NavigationFilterMode FilterMode { get; set; }
		/// <summary>
		/// Typed as DefaultBoolean rather than bool, unlike the other switches here.
		/// </summary>
		DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }
		/// <summary>
		/// Each Include...InFilter flag is an independent bool; the interface sets no rule tying
		/// one flag to another.
		/// </summary>
		bool IncludeAddressInFilter { get; set; }
		bool IncludeCellInFilter { get; set; }
		bool IncludeCityInFilter { get; set; }
		bool IncludeCompanyInFilter { get; set; }
		bool IncludeContactNameInFilter { get; set; }
		bool IncludeContactReferenceInFilter { get; set; }
		bool IncludeContactsInFilter { get; set; }
		bool IncludeCountryInFilter { get; set; }
		bool IncludeCredentialsInFilter { get; set; }
		bool IncludeCustomerNumberInFilter { get; set; }
		bool IncludeCustomInFilter { get; set; }
		bool IncludeDataEntryInFilter { get; set; }
		bool IncludeDescriptionInFilter { get; set; }
		bool IncludeDocumentsInFilter { get; set; }
		bool IncludeDomainInFilter { get; set; }
		bool IncludeEmailInFilter { get; set; }
		/// <summary>
		/// The report flags come in Expired and Expiring pairs for four kinds: entry, passport,
		/// software renewal and warranty.
		/// </summary>
		bool IncludeExpiredEntryInReport { get; set; }
		bool IncludeExpiredPassportInReport { get; set; }
		bool IncludeExpiredSoftwareRenewalInReport { get; set; }
		bool IncludeExpiredWarrantyInReport { get; set; }
		bool IncludeExpiringEntryInReport { get; set; }
		bool IncludeExpiringPassportInReport { get; set; }
		bool IncludeExpiringSoftwareRenewalInReport { get; set; }
		bool IncludeExpiringWarrantyInReport { get; set; }
		bool IncludeFaxInFilter { get; set; }
		bool IncludeGroupContentInFilter { get; set; }
		bool IncludeGroupInFilter { get; set; }
		bool IncludeHostInFilter { get; set; }
		bool IncludeInformationDomainInFilter { get; set; }
		bool IncludeInformationIPInFilter { get; set; }
		bool IncludeInformationNotesInFilter { get; set; }
		bool IncludeInformationSiteInFilter { get; set; }
		bool IncludeKeywordInFilter { get; set; }
		bool IncludeOnlyFavoriteOnlyInFilter { get; set; }
		bool IncludePhoneInFilter { get; set; }
		bool IncludeAlternateHostInFilter { get; set; }
		bool IncludeSerialInFilter { get; set; }
		bool IncludeServiceTagInFilter { get; set; }
		bool IncludeSessionsInFilter { get; set; }
		bool IncludeSessionToolsInFilter { get; set; }
		bool IncludeShortcutsInFilter { get; set; }
		bool IncludeStateInFilter { get; set; }
		bool IncludeStatusMessageInReport { get; set; }
		bool IncludeSubConnectionsInFilter { get; set; }
		bool IncludeSyncInFilter { get; set; }
		bool IncludeTypeInFilter { get; set; }
		bool IncludeUrlInFilter { get; set; }
		bool IncludeUserNameInFilter { get; set; }
		bool IncludeVPNInFilter { get; set; }
		bool IncludeWorkPhoneInFilter { get; set; }
		bool IncludeZipCodeInFilter { get; set; }
		InventoryOption Inventory { get; set; }
		LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode { get; set; }
		LocalLogRecordType LocalLogRecord { get; set; }
		LogConnectionType LogConnection { get; set; }
		int MRUMaxItem { get; set; }
		/// <summary>
		/// Only a getter, unlike MRUMaxItem above, so this limit cannot be changed through the
		/// interface.
		/// </summary>
		int MRUPasswordPatternMaxItem { get; }
		/// <summary>
		/// Four of these day counts match the four Expiring report kinds above;
		/// NotificationTodoDueDays stands apart.
		/// </summary>
		int NotificationExpiringDays { get; set; }
		int NotificationExpiringPassportDays { get; set; }
		int NotificationExpiringSoftwareRenewalDays { get; set; }
		int NotificationExpiringWarrantyDays { get; set; }
		int NotificationTodoDueDays { get; set; }
		OfflineEngineType OfflineEngineType { get; set; }
		/// <summary>
		/// Held as a SecureString rather than a plain string.
		/// </summary>
		SecureString OfflinePassword { get; set; }
		OfflineSecurity OfflineSecurity { get; set; }
		/// <summary>
		/// The setter replaces the whole template list.
		/// </summary>
		List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; }
		PingConnectionMethod PingConnectionMethod { get; set; }
		int PingTimeout { get; set; }
		bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; set; }
		bool PromptForOfflineAccess { get; set; }
		string RegistrationSerial { get; set; }
		string RemoteToolsCustomProxyServerHost { get; set; }
		/// <summary>
		/// A plain int with no range enforced here; it pairs with RemoteToolsCustomProxyServerHost.
		/// </summary>
		int RemoteToolsCustomProxyServerPort { get; set; }
		RemoteCommandMode RemoteToolsMode { get; set; }
		bool RibbonExpanded { get; set; }
		SecretServerVersion SecretServerVersion { get; set; }
		bool ShowDeprecatedDataSource { get; set; }
		TerminalOption Terminal { get; set; }
		/// <summary>
		/// An array, so assigning replaces all variables at once.
		/// </summary>
		OptionVariable[] VariablesArray { get; set; }
		bool UseSecretServerLegacyInterface { get; set; }
		bool WakeOnLanAutoCloseMessage { get; set; }
		/// <summary>
		/// Pairs with WakeOnLanAutoCloseMessage; the count is a plain int.
		/// </summary>
		int WakeOnLanAutoCloseMessageSeconds { get; set; }

		/// <summary>
		/// Looks up a session tool by its string id; what an unknown id returns depends on the
		/// implementation.
		/// </summary>
		OptionSessionTool FindSessionTool(string id);
		/// <summary>
		/// Answers whether the given DebugLevel applies, rather than exposing the level as a
		/// property.
		/// </summary>
		bool IsDebugLevel(DebugLevel level);
	}
}
