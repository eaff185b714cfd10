using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data entry section of an entry. A data entry holds one or more kinds of data
    /// (ConnectionTypes: web login, credit card, bank account, ...); each kind keeps its fields
    /// here under its own prefix.
    /// </summary>
    [Serializable]
    public class DataEntryConnection
    {
        // Types and credentials

        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; set; } = new List<DataEntryConnectionTypeInfo>();

        /// <summary>
        /// The kinds of data of the entry, as an array (a view of ConnectionTypes).
        /// </summary>
        [XmlIgnore]
        public DataEntryConnectionTypeInfo[] ConnectionTypeInfos => this.ConnectionTypes.ToArray();

        /// <summary>
        /// The folder searched for the credential entry of CredentialConnectionID.
        /// </summary>
        public string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The credential entry the data entry's login is taken from; empty for its own fields.
        /// </summary>
        public string CredentialConnectionID { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The entry of the user's private vault the credentials are taken from.
        /// </summary>
        public string PersonalConnectionID { get; set; }

        public string UserName { get; set; }

        // Addresses

        public string DownloadUrl { get; set; }

        public string Employee { get; set; }

        public string Host { get; set; }

        public string Url { get; set; }

        public string UrlMain { get; set; }

        // Alarm

        public DataEntryAlarmValue[] AlarmValues { get; set; } = new DataEntryAlarmValue[0];

        // Application send keys

        public string ApplicationSendKeyPassword { get; set; }

        public string ApplicationSendKeyUsername { get; set; }

        /// <summary>
        /// The credential entry the send keys take their user name and password from.
        /// </summary>
        public string SendKeyCredentialConnectionID { get; set; }

        // Bank

        public string BankAccountAddress { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountOwner { get; set; }

        public string BankAccountType { get; set; }

        public string BankBranch { get; set; }

        public string BankContact { get; set; }

        public string BankName { get; set; }

        public string BankPhone { get; set; }

        public string BankPin { get; set; }

        public string BankRoutingNumber { get; set; }

        public string BankSWIFT { get; set; }

        // Credit card

        public string CreditCardCustomerServicePhone { get; set; }

        /// <summary>
        /// The last day of the expiration month, from CreditCardExpirationMonth and
        /// CreditCardExpirationYear; null when the year is missing or not a number.
        /// </summary>
        [XmlIgnore]
        public DateTime? CreditCardExpirationDate => ToCardDate(this.CreditCardExpirationMonth, this.CreditCardExpirationYear, true);

        public string CreditCardExpirationMonth { get; set; }

        public string CreditCardExpirationYear { get; set; }

        /// <summary>
        /// Whether the card number, dates and codes are masked when shown or exported to HTML.
        /// </summary>
        public bool CreditCardHideSensitive { get; set; }

        public string CreditCardInternationalServicePhone { get; set; }

        public string CreditCardIssuingBank { get; set; }

        public string CreditCardNumber { get; set; }

        public string CreditCardOwner { get; set; }

        public string CreditCardPassword { get; set; }

        public string CreditCardPin { get; set; }

        public string CreditCardSecureCode { get; set; }

        /// <summary>
        /// The validation code (CVC) printed on the card.
        /// </summary>
        public string CreditCardSecurity { get; set; }

        public string CreditCardType { get; set; }

        /// <summary>
        /// The first day of the month the card is valid from; null when the year is missing or not
        /// a number.
        /// </summary>
        [XmlIgnore]
        public DateTime? CreditCardValidFromDate => ToCardDate(this.CreditCardValidFromMonth, this.CreditCardValidFromYear, false);

        public string CreditCardValidFromMonth { get; set; }

        public string CreditCardValidFromYear { get; set; }

        public string CreditCardVerifiedBy { get; set; }

        // Cryptocurrency

        public CryptocurrencyStorage CryptocurrencyStorage { get; set; } = new CryptocurrencyStorage();

        // E-mail account

        public string Email { get; set; }

        public EmailAuthenticationMode EmailIMAPAuthentication { get; set; }

        public string EmailIMAPHostName { get; set; }

        public string EmailIMAPPassword { get; set; }

        public int EmailIMAPPort { get; set; } = 143;

        public bool EmailIMAPSSL { get; set; }

        public string EmailIMAPUserName { get; set; }

        public EmailAuthenticationMode EmailPOP3Authentication { get; set; }

        public string EmailPOP3HostName { get; set; }

        public string EmailPOP3Password { get; set; }

        public int EmailPOP3Port { get; set; } = 110;

        public bool EmailPOP3SSL { get; set; }

        public string EmailPOP3UserName { get; set; }

        public bool EmailSMIME { get; set; }

        public EmailAuthenticationMode EmailSMTPAuthentication { get; set; }

        public string EmailSMTPHostName { get; set; }

        public string EmailSMTPPassword { get; set; }

        public int EmailSMTPPort { get; set; } = 25;

        public bool EmailSMTPRequiresAuthentication { get; set; }

        public bool EmailSMTPSSL { get; set; }

        /// <summary>
        /// Whether the SMTP server signs in with the incoming server's user name and password.
        /// </summary>
        public bool EmailSMTPUseSamesAsIncoming { get; set; }

        public string EmailSMTPUserName { get; set; }

        /// <summary>
        /// The name shown as the sender of the account's mails.
        /// </summary>
        public string EmailYourName { get; set; }

        // Custom ("Other") values

        public DataEntryOtherValue[] OtherValues { get; set; } = new DataEntryOtherValue[0];

        // Passport

        public string PassportCountryCode { get; set; }

        public DateTime PassportExpiration { get; set; }

        public string PassportFirstName { get; set; }

        public Gender PassportGender { get; set; }

        public string PassportLastName { get; set; }

        public string PassportMiddleName { get; set; }

        public string PassportNumber { get; set; }

        // Safe deposit box

        public string SafeDepositAddress { get; set; }

        public string SafeDepositBoxNumber { get; set; }

        public string SafeDepositCustomerServiceNumber { get; set; }

        public string SafeDepositInstitution { get; set; }

        public string SafeDepositPasscode { get; set; }

        // Secure note

        /// <summary>
        /// Whether the note is hidden until the user asks to show it.
        /// </summary>
        public bool SecureNoteIsProtected { get; set; }

        public string SecureNoteRtf { get; set; }

        public SecureNoteType SecureNoteType { get; set; }

        // Security questions of a web login

        public string SecurityAnswer1 { get; set; }

        public string SecurityAnswer2 { get; set; }

        public string SecurityAnswer3 { get; set; }

        public string SecurityAnswer4 { get; set; }

        public string SecurityAnswer5 { get; set; }

        public string SecurityQuestion1 { get; set; }

        public string SecurityQuestion2 { get; set; }

        public string SecurityQuestion3 { get; set; }

        public string SecurityQuestion4 { get; set; }

        public string SecurityQuestion5 { get; set; }

        // Software licence

        public string Software { get; set; }

        public string SoftwareBuild { get; set; }

        public string SoftwareEmail { get; set; }

        /// <summary>
        /// The renewal date of the licence; the software renewal notifications read it.
        /// </summary>
        public DateTime? SoftwareExpiration { get; set; }

        public bool SoftwareIsAutomaticRenewal { get; set; }

        public bool SoftwareIsSubscription { get; set; }

        public string SoftwareLanguage { get; set; }

        public int SoftwareLicenseCount { get; set; }

        public string SoftwareManufacturer { get; set; }

        public DateTime? SoftwarePurchase { get; set; }

        /// <summary>
        /// The licence keys, one a line.
        /// </summary>
        public string SoftwareSerials { get; set; }

        public string SoftwareSupplier { get; set; }

        /// <summary>
        /// The person or company the software is licensed to.
        /// </summary>
        public string SoftwareUserName { get; set; }

        public string SoftwareVersion { get; set; }

        // Digital wallet

        public string WalletDriverLicense { get; set; }

        public string WalletMembership { get; set; }

        public string WalletSocialSecurityNumber { get; set; }

        public DataEntryWalletType WalletType { get; set; }

        // Web login

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeAccount { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeWeb { get; set; }

        /// <summary>
        /// Whether the browser extension offers the account (credential) part of the entry.
        /// </summary>
        public bool EnableWebBrowserExtension { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; } = new EquivalentUrlItem[0];

        public string WebDomain { get; set; }

        /// <summary>
        /// Whether the browser extension offers the web login part of the entry.
        /// </summary>
        public bool WebEnableWebBrowserExtension { get; set; }

        public string WebPassword { get; set; }

        /// <summary>
        /// Whether only users allowed to reveal passwords may see the web password.
        /// </summary>
        public bool WebPasswordForAdministrator { get; set; }

        public string WebUserName { get; set; }

        // Wi-Fi

        public string WifiAirPortId { get; set; }

        public string WifiAttachedStoragePassword { get; set; }

        public string WifiBaseStationName { get; set; }

        public string WifiBaseStationPassword { get; set; }

        public string WifiNetworkName { get; set; }

        public string WifiServerIpAddress { get; set; }

        public string WifiSupportPhoneNumber { get; set; }

        public string WifiWirelessNetworkPassword { get; set; }

        public WifiSecurityType WifiWirelessSecurity { get; set; }

        /// <summary>
        /// The equivalent addresses one a line, for the entry's overview; empty without any.
        /// </summary>
        public static string GetEquivalentUrlDescription(IEnumerable<EquivalentUrlItem> items)
        {
            if (items == null)
            {
                return string.Empty;
            }

            return string.Join(Environment.NewLine, items.Where(item => item != null && !string.IsNullOrEmpty(item.Url)).Select(item => item.Url));
        }

        public DataEntryConnection Clone()
        {
            var clone = (DataEntryConnection)this.MemberwiseClone();
            clone.ConnectionTypes = this.ConnectionTypes?.Select(info => info?.Clone()).ToList() ?? new List<DataEntryConnectionTypeInfo>();
            clone.AlarmValues = this.AlarmValues?.Select(value => value?.Clone()).ToArray();
            clone.CryptocurrencyStorage = this.CryptocurrencyStorage?.Clone();
            clone.EquivalentUrlItems = this.EquivalentUrlItems?.Select(item => item?.Clone()).ToArray();
            clone.OtherValues = this.OtherValues?.Select(value => value?.Clone()).ToArray();
            return clone;
        }

        /// <summary>
        /// The data entry type the entry's kinds of data have in common: None when it has none,
        /// Unknown when they differ.
        /// </summary>
        public DataEntryConnectionType CommonConnectionType()
        {
            if (this.ConnectionTypes == null || this.ConnectionTypes.Count == 0)
            {
                return DataEntryConnectionType.None;
            }

            var first = this.ConnectionTypes[0].DataEntryConnectionType;
            return this.ConnectionTypes.All(info => info.DataEntryConnectionType == first) ? first : DataEntryConnectionType.Unknown;
        }

        /// <summary>
        /// The entry's kind of data of this type and sub-type (compared without case, null matching
        /// empty); null when the entry has none.
        /// </summary>
        public DataEntryConnectionTypeInfo Find(DataEntryConnectionType dataEntryConnectionType, string subConnectionType)
        {
            return this.ConnectionTypes?.FirstOrDefault(info => info.DataEntryConnectionType == dataEntryConnectionType
                && string.Equals(info.SubConnectionType ?? string.Empty, subConnectionType ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        public DataEntryAlarmValue[] GetDataEntryAlarmValues()
        {
            return this.AlarmValues;
        }

        /// <summary>
        /// The custom values named <paramref name="name"/> (compared without case), or all of them
        /// when name is null.
        /// </summary>
        public DataEntryOtherValue[] GetDataEntryOtherValues(string name)
        {
            if (this.OtherValues == null || name == null)
            {
                return this.OtherValues;
            }

            return this.OtherValues.Where(value => string.Equals(value.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Whether the entry holds data of this type, whatever its sub-type.
        /// </summary>
        public bool HasType(DataEntryConnectionType dataEntryConnectionType)
        {
            return this.ConnectionTypes != null && this.ConnectionTypes.Any(info => info.DataEntryConnectionType == dataEntryConnectionType);
        }

        /// <summary>
        /// A card date from its month and year texts ("7" or "07", "2026" or "26"): the first day
        /// of the month, or its last day when <paramref name="endOfMonth"/>. A missing or invalid
        /// month counts as the year's last (end) or first month.
        /// </summary>
        private static DateTime? ToCardDate(string month, string year, bool endOfMonth)
        {
            if (!int.TryParse(year?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var yearValue) || yearValue < 0)
            {
                return null;
            }

            if (yearValue < 100)
            {
                yearValue += 2000;
            }

            if (yearValue < 1 || yearValue > 9999)
            {
                return null;
            }

            if (!int.TryParse(month?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var monthValue) || monthValue < 1 || monthValue > 12)
            {
                monthValue = endOfMonth ? 12 : 1;
            }

            return new DateTime(yearValue, monthValue, endOfMonth ? DateTime.DaysInMonth(yearValue, monthValue) : 1);
        }
    }
}
