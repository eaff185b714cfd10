/*
 * Imports local connections into a hub as typed hub entries. Connect normalizes the host, logs in
 * once through a lazily created web client, and caches a hub instance in a static field.
 * ImportEntry uses that field, so a successful Connect has to come before any import.
 * FillDataEntryHub turns a connection's data entry type into a matching hub entry and imports
 * alarm entries itself. Other types are handed back for FinalizeHubEntrySetupAndImportToHub to
 * fill in name, ID, credential and tags before they are imported.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Handler;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources.Hub;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class DaldevelHubImporterManager
    {
        /// <summary>
        /// Set by a successful Connect and read by ImportEntry. It stays null until the first
        /// success. A failed Connect leaves the previous value in place, because the exception is
        /// raised before the assignment.
        /// </summary>
        private static RDMOWebApiClient hubClientImporter;
        private static HubInstance hubInstance;

        /// <summary>
        /// Created on first access around a CloudManagerWrapper and kept in the static field
        /// afterwards. Its bearer token, refresh token and email feed the hub context and the
        /// registry lookup in Connect.
        /// </summary>
        public static RDMOWebApiClient HubClientImporter => hubClientImporter ?? (hubClientImporter = new RDMOWebApiClient(new RDMOManager.CloudManagerWrapper()));

        /// <summary>
        /// Becomes true after the first successful login, so later Connect calls skip
        /// DaldevelHubManager.Login and reuse the client's tokens.
        /// </summary>
        public static bool IsLogged { get; set; }

        /// <summary>
        /// Returns true once a hub instance for the host is cached. It returns false after a failed
        /// login or after a caught hub error, and only the hub errors are shown to the user here.
        /// </summary>
        public static bool Connect(string host, string masterKey)
        {
            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = $"https://{host}";
            }

            // A failed login returns false before IsLogged is set, so the next call tries to log
            // in again.
            if (!IsLogged)
            {
                if (!DaldevelHubManager.Login(HubClientImporter))
                {
                    return false;
                }

                IsLogged = true;
            }

            // The tokens are read after login, so the context starts with the client's current
            // access and refresh tokens.
            var tokens = new LucidTokens()
            {
                AccessToken = HubClientImporter.BearerToken,
                RefreshToken = HubClientImporter.RefreshToken
            };

            // Uses the same staging-or-production choice as the interactive login, so the
            // context's client ID and authority match the tokens it was given.
            var parameters = CloudManager.GetLoginParameters();

            var context = new LucidContext(parameters.ClientID, tokens, parameters.Authority);
            // When the context refreshes tokens, they are written back to the shared client, so
            // its later calls and the next Connect use the new pair.
            context.OnUpdateLucidTokens += (sender, lucidTokens) =>
            {
                HubClientImporter.UpdateTokens(lucidTokens);
            };

            try
            {
                // If the registry already holds an instance for this host and the user's email,
                // that instance is reused and masterKey is ignored. Otherwise HubManager.Connect
                // opens a new instance with the master key and the token context.
                hubInstance = HubInstanceRegistry.Has(host, HubClientImporter.Email)
                                        ? HubInstanceRegistry.Get(host, HubClientImporter.Email)
                                        : HubManager.Connect(host, masterKey, context);
            }
            catch (InvalidMasterKeyHubException e)
            {
                // An invalid master key gets a specific message, and its detailed text goes only
                // to the verbose debug log.
                UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
                LogManager.LogDebug(e.DetailedMessage, DebugLevel.Verbose);
                return false;
            }
            catch (HubException e)
            {
                // Any other hub error shows its message and its detailed message joined by " - ".
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, e.Message + " - " + e.DetailedMessage));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each null-conditional step returns null when the client, its WebClient or the hub list
        /// response is null, so callers must handle a null array.
        /// </summary>
        public static PasswordHub[] GetPasswordHubUrls()
        {
            var hubs = HubClientImporter?.WebClient?.GetHubs();

            return hubs?.Data;
        }

        /// <summary>
        /// Uses the hubInstance passed in, which shadows the static field set by Connect. On
        /// failure it shows the detailed message and returns null.
        /// </summary>
        public static HubVault[] GetVaults(HubInstance hubInstance)
        {
            var result = hubInstance.GetVaults();

            if (result.Success)
            {
                return result.Data;
            }
            else
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage));
                return null;
            }
        }

        /// <summary>
        /// Adds the entry to the instance cached by Connect. On failure it logs the detailed
        /// message, or the short message when the detail is null or empty, and returns false.
        /// </summary>
        public static bool ImportEntry(HubEntry hubEntry)
        {
            var result = Importer.AddEntry(hubInstance, hubEntry);
            if (result.Success)
            {
                return true;
            }
            else
            {
                LogManager.LogSilentError(string.IsNullOrEmpty(result.DetailedMessage) ? result.Message : result.DetailedMessage, true);
                return false;
            }
        }

        /// <summary>
        /// Builds the hub entry that matches the connection's data entry type into hubEntry. It
        /// returns true only for Alarm, whose entries it imports itself, leaving hubEntry null. For
        /// every other type it returns false. In that case hubEntry holds the new entry, or stays
        /// as passed in when the type, or a wallet's subtype, has no mapping. The type checks form
        /// three separate if chains, but since the type is a single value, at most one branch
        /// assigns hubEntry.
        /// </summary>
        private static bool FillDataEntryHub(Guid vaultID,
            bool addFolderAsTag,
            DataEntryConnectionTypeInfo dataEntryConnectionTypeInfo,
            Connection connection,
            List<Connection> failedImportConnections,
            ref HubEntry hubEntry)
        {
            if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Alarm)
            {
                // A null alarm list imports nothing and still returns true.
                var alarmValues = connection.DataEntry.GetDataEntryAlarmValues();

                if (alarmValues != null)
                {
                    // Each alarm value becomes its own entry. For example, three values on a
                    // connection named Door give the names Door, Door (1) and Door (2).
                    for (int i = 0; i < alarmValues.Length; i++)
                    {
                        hubEntry = new AlarmEntry
                        {
                            AlarmCode = alarmValues[i].AlarmCode,
                            EmpCode = alarmValues[i].EmployeeCode,
                            EmpName = alarmValues[i].Employee
                        };

                        if (i == 0)
                        {
                            hubEntry.Name = connection.Name;
                        }
                        else
                        {
                            hubEntry.Name = $"{connection.Name} ({i})";
                        }

                        // Alarm entries get their description, vault and tags here. hubEntry is
                        // null when this method returns, so FinalizeHubEntrySetupAndImportToHub
                        // would do nothing for them, and they get no ID or credential.
                        hubEntry.Description = connection.Description;
                        hubEntry.VaultID = vaultID;
                        // Tags are the keyword values followed, when addFolderAsTag is set, by
                        // each non-empty group name. Repeated values are kept.
                        var keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray()).ToArray();
                        List<String> tags = new List<String>();
                        foreach (var kw in keywords)
                        {
                            tags.Add(kw.Value);
                        }
                        if (addFolderAsTag && connection.Groups.Length != 0)
                        {
                            foreach (var item in connection.Groups)
                            {
                                if (!String.IsNullOrEmpty(item))
                                {
                                    tags.Add(item);
                                }
                            }
                        }
                        hubEntry.Tags = tags.ToArray();

                        // A connection with several failing alarm values is added to
                        // failedImportConnections once per failure.
                        var result = ImportEntry(hubEntry);
                        if (!result)
                        {
                            failedImportConnections.Add(connection);
                        }

                        // Cleared so the next alarm starts fresh and the caller receives null.
                        hubEntry = null;
                    }
                }

                return true;
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.BankAccount)
            {
                // Only bank fields are set here; the name, ID, credential and tags are left for
                // FinalizeHubEntrySetupAndImportToHub.
                hubEntry = new BankAccountEntry()
                {
                    AccountOwner = connection.DataEntry.BankAccountOwner,
                    AccountType = connection.DataEntry.BankAccountType,
                    Address = connection.DataEntry.BankAccountAddress,
                    BankBranch = connection.DataEntry.BankBranch,
                    BankName = connection.DataEntry.BankName,
                    Contact = connection.DataEntry.BankContact,
                    PIN = connection.DataEntry.BankPin,
                    Phone = connection.DataEntry.BankPhone,
                    RoutingNumber = connection.DataEntry.BankRoutingNumber,
                    SWIFT = connection.DataEntry.BankSWIFT
                };
            }
            if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Credential)
            {
                // A credential without a URL becomes a plain CredentialEntry. With a URL it
                // becomes a WebsiteEntry, so the URL and the browser extension matching are kept.
                if (string.IsNullOrEmpty(connection.DataEntry.Url))
                {
                    hubEntry = new CredentialEntry
                    {
                    };
                }
                else
                {
                    // Reads the account-side settings EnableWebBrowserExtension and
                    // BrowserExtensionLinkerCompareTypeAccount, not the web-side ones used by the
                    // Website branch.
                    var websiteHubWebEntry = new WebsiteEntry
                    {
                        ExtEnabled = connection.DataEntry.EnableWebBrowserExtension
                    };
                    // Regex and RegularExpression both map to Regex, and Hostname maps to Host.
                    // BaseDomain and any unlisted value map to BaseDomain.
                    switch (connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount)
                    {
                        case BrowserExtensionLinkerCompareType.BaseDomain:
                            {
                                websiteHubWebEntry.MatchDetectionType = MatchDetectionType.BaseDomain;
                                break;
                            }
                        case BrowserExtensionLinkerCompareType.Hostname:
                            {
                                websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Host;
                                break;
                            }
                        case BrowserExtensionLinkerCompareType.Regex:
                            {
                                websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Regex;
                                break;
                            }
                        case BrowserExtensionLinkerCompareType.RegularExpression:
                            {
                                websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Regex;
                                break;
                            }
                        default:
                            {
                                websiteHubWebEntry.MatchDetectionType = MatchDetectionType.BaseDomain;
                                break;
                            }
                    }
                    websiteHubWebEntry.Url = connection.DataEntry.Url;

                    hubEntry = websiteHubWebEntry;
                }
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.CreditCard)
            {
                // The validity dates are set after construction because they are optional. The
                // validation code and verifier are assigned through casts of hubEntry.
                hubEntry = new CreditCardEntry()
                {
                    CardNumber = connection.DataEntry.CreditCardNumber,
                    CardOwner = connection.DataEntry.CreditCardOwner,
                    CardType = connection.DataEntry.CreditCardType,
                    CustomerPhone = connection.DataEntry.CreditCardCustomerServicePhone,
                    InternationalPhone = connection.DataEntry.CreditCardInternationalServicePhone,
                    IssuingBank = connection.DataEntry.CreditCardIssuingBank,
                    PIN = connection.DataEntry.CreditCardPin,
                    Password = connection.DataEntry.CreditCardPassword,
                    SecureCode = connection.DataEntry.CreditCardSecureCode
                };

                // Dates are cut to midnight with .Date, dropping any time of day. Unset dates
                // leave ValidFrom and ValidUntil at their defaults.
                if (connection.DataEntry.CreditCardValidFromDate.HasValue)
                {
                    ((CreditCardEntry)hubEntry).ValidFrom = connection.DataEntry.CreditCardValidFromDate.Value.Date;
                }
                if (connection.DataEntry.CreditCardExpirationDate.HasValue)
                {
                    ((CreditCardEntry)hubEntry).ValidUntil = connection.DataEntry.CreditCardExpirationDate.Value.Date;
                }

                ((CreditCardEntry)hubEntry).ValidationCode = connection.DataEntry.CreditCardSecurity;
                ((CreditCardEntry)hubEntry).VerifiedBy = connection.DataEntry.CreditCardVerifiedBy;
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.DigitalWallet)
            {
                // Wallets Items
                switch (connection.DataEntry.WalletType)
                {
                    // Only driver license, social security number and membership wallets are
                    // mapped. Any other wallet type leaves hubEntry as it was passed in.
                    case DataEntryWalletType.DriverLicense:
                        {
                            hubEntry = new DriverLicenseEntry()
                            {
                                LicenseNumber = connection.DataEntry.WalletDriverLicense
                            };
                            break;
                        }
                    case DataEntryWalletType.SocialSecurityNumber:
                        {
                            hubEntry = new SINEntry()
                            {
                                SIN = connection.DataEntry.WalletSocialSecurityNumber
                            };
                            break;
                        }
                    case DataEntryWalletType.Membership:
                        {
                            hubEntry = new MembershipEntry()
                            {
                                Membership = connection.DataEntry.WalletMembership
                            };

                            break;
                        }
                }
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.EmailAccount)
            {
                // The three authentication enums are stored as their numeric values through the
                // long casts. The SMTP port goes to SMTPPPort, and the use-same-as-incoming flag
                // goes to SMTPSameSetting.
                hubEntry = new EmailAccountEntry()
                {
                    AccountName = connection.DataEntry.EmailYourName,
                    EmailAddress = connection.DataEntry.Email,
                    SMIME = connection.DataEntry.EmailSMIME,
                    POP3Auth = (long)connection.DataEntry.EmailPOP3Authentication,
                    POP3HostName = connection.DataEntry.EmailPOP3HostName,
                    POP3Password = connection.DataEntry.EmailPOP3Password,
                    POP3Port = connection.DataEntry.EmailPOP3Port,
                    POP3SSL3 = connection.DataEntry.EmailPOP3SSL,
                    POP3Username = connection.DataEntry.EmailPOP3UserName,
                    IMAPAuth = (long)connection.DataEntry.EmailIMAPAuthentication,
                    IMAPHostName = connection.DataEntry.EmailIMAPHostName,
                    IMAPPassword = connection.DataEntry.EmailIMAPPassword,
                    IMAPPort = connection.DataEntry.EmailIMAPPort,
                    IMAPSSL3 = connection.DataEntry.EmailIMAPSSL,
                    IMAPUsername = connection.DataEntry.EmailIMAPUserName,
                    SMTPAuth = (long)connection.DataEntry.EmailSMTPAuthentication,
                    SMTPHostName = connection.DataEntry.EmailSMTPHostName,
                    SMTPPassword = connection.DataEntry.EmailSMTPPassword,
                    SMTPPPort = connection.DataEntry.EmailSMTPPort,
                    SMTPSSL3 = connection.DataEntry.EmailSMTPSSL,
                    SMTPUsername = connection.DataEntry.EmailSMTPUserName,
                    SMTPReqAuth = connection.DataEntry.EmailSMTPRequiresAuthentication,
                    SMTPSameSetting = connection.DataEntry.EmailSMTPUseSamesAsIncoming
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.SecureNote)
            {
                // The note is copied as RTF, and SecureNoteIsProtected becomes StartHidden.
                hubEntry = new SecureNoteEntry()
                {
                    Note = connection.DataEntry.SecureNoteRtf,
                    StartHidden = connection.DataEntry.SecureNoteIsProtected
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Passport)
            {
                // The expiration date is read without a null check and cut to its date part.
                // Gender is stored as its numeric enum value.
                hubEntry = new PassportEntry()
                {
                    Country = connection.DataEntry.PassportCountryCode,
                    ExpirationDate = connection.DataEntry.PassportExpiration.Date,
                    FirstName = connection.DataEntry.PassportFirstName,
                    Gender = (long)connection.DataEntry.PassportGender,
                    LastName = connection.DataEntry.PassportLastName,
                    MiddleName = connection.DataEntry.PassportMiddleName,
                    PassportNumber = connection.DataEntry.PassportNumber
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.SafeDeposit)
            {
                // The safe deposit customer service number becomes the entry's Phone.
                hubEntry = new SafetyDepositEntry()
                {
                    Address = connection.DataEntry.SafeDepositAddress,
                    BoxNumber = connection.DataEntry.SafeDepositBoxNumber,
                    Institution = connection.DataEntry.SafeDepositInstitution,
                    Passcode = connection.DataEntry.SafeDepositPasscode,
                    Phone = connection.DataEntry.SafeDepositCustomerServiceNumber
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Website)
            {
                // Uses the web-side settings WebEnableWebBrowserExtension and
                // BrowserExtensionLinkerCompareTypeWeb, so it may differ from a credential entry
                // built from the same connection.
                var websiteHubWebEntry = new WebsiteEntry()
                {
                    ExtEnabled = connection.DataEntry.WebEnableWebBrowserExtension
                };

                // Same mapping as the credential branch: both regex forms go to Regex, Hostname
                // goes to Host, and everything else goes to BaseDomain.
                switch (connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb)
                {
                    case BrowserExtensionLinkerCompareType.BaseDomain:
                        {
                            websiteHubWebEntry.MatchDetectionType = MatchDetectionType.BaseDomain;
                            break;
                        }
                    case BrowserExtensionLinkerCompareType.Hostname:
                        {
                            websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Host;
                            break;
                        }
                    case BrowserExtensionLinkerCompareType.Regex:
                        {
                            websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Regex;
                            break;
                        }
                    case BrowserExtensionLinkerCompareType.RegularExpression:
                        {
                            websiteHubWebEntry.MatchDetectionType = MatchDetectionType.Regex;
                            break;
                        }
                    default:
                        {
                            websiteHubWebEntry.MatchDetectionType = MatchDetectionType.BaseDomain;
                            break;
                        }
                }
                websiteHubWebEntry.Url = connection.DataEntry.Url;

                hubEntry = websiteHubWebEntry;
            }

            // Starts the third if chain. Wireless security is stored as its numeric enum value.
            if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Wifi)
            {
                hubEntry = new WifiEntry()
                {
                    AirportID = connection.DataEntry.WifiAirPortId,
                    AttachStoragePassword = connection.DataEntry.WifiAttachedStoragePassword,
                    IPAddress = connection.DataEntry.WifiServerIpAddress,
                    NetworkName = connection.DataEntry.WifiNetworkName,
                    StationName = connection.DataEntry.WifiBaseStationName,
                    StationPassword = connection.DataEntry.WifiBaseStationPassword,
                    SupportPhone = connection.DataEntry.WifiSupportPhoneNumber,
                    WirelessNetworkPassword = connection.DataEntry.WifiWirelessNetworkPassword,
                    WirelessSecurity = (long)connection.DataEntry.WifiWirelessSecurity
                };
            }
            else if (dataEntryConnectionTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Software)
            {
                // SoftwareUserName becomes LicensedTo and SoftwareSerials becomes Licenses. The
                // remaining fields are set below, after the optional dates.
                hubEntry = new SoftwareLicenseEntry()
                {
                    AssociatedEmail = connection.DataEntry.SoftwareEmail,
                    AutoRenewal = connection.DataEntry.SoftwareIsAutomaticRenewal,
                    Build = connection.DataEntry.SoftwareBuild,
                    DownloadUrl = connection.DataEntry.DownloadUrl,
                    Language = connection.DataEntry.SoftwareLanguage,
                    LicenseCount = connection.DataEntry.SoftwareLicenseCount,
                    LicensedTo = connection.DataEntry.SoftwareUserName,
                    Licenses = connection.DataEntry.SoftwareSerials,
                    Manufacturer = connection.DataEntry.SoftwareManufacturer
                };

                // The purchase and expiration dates are copied only when set, and keep their time
                // of day, unlike the credit card dates.
                if (connection.DataEntry.SoftwarePurchase != null)
                {
                    ((SoftwareLicenseEntry)hubEntry).PurchaseDate = connection.DataEntry.SoftwarePurchase.Value;
                }
                if (connection.DataEntry.SoftwareExpiration != null)
                {
                    ((SoftwareLicenseEntry)hubEntry).RenewalDate = connection.DataEntry.SoftwareExpiration.Value;
                }

                ((SoftwareLicenseEntry)hubEntry).Software = connection.DataEntry.Software;
                ((SoftwareLicenseEntry)hubEntry).Subscription = connection.DataEntry.SoftwareIsSubscription;
                ((SoftwareLicenseEntry)hubEntry).Supplier = connection.DataEntry.SoftwareSupplier;
                ((SoftwareLicenseEntry)hubEntry).Version = connection.DataEntry.SoftwareVersion;
            }
            // Reached by every type other than Alarm, whether or not an entry was built.
            return false;
        }

        /// <summary>
        /// Completes an entry from FillDataEntryHub and returns the result of ImportEntry. A null
        /// entry returns true, so unmapped types and alarm connections count as done. When changeID
        /// is set, the entry gets a new GUID instead of the connection's ID.
        /// </summary>
        private static bool FinalizeHubEntrySetupAndImportToHub(Connection connection, HubEntry hubEntry, Guid vaultID, Connection[] selectedConnections, bool addFolderAsTag, bool changeID = false)
        {
            if (hubEntry == null)
            {
                return true;
            }
            // The name is overwritten from the connection, and the description goes to
            // Documentation, whereas alarm entries used Description.
            hubEntry.Name = connection.Name;
            if (changeID)
            {
                hubEntry.ID = Guid.NewGuid();
            }
            else
            {
                hubEntry.ID = connection.ID;
            }

            // If a connection in selectedConnections has an ID matching the credential or personal
            // connection ID, ignoring case, the entry links to it by ID instead of copying
            // secrets.
            if (selectedConnections.FirstOrDefault(c => string.Equals(c.ID.ToString(), connection.CredentialConnectionID, StringComparison.CurrentCultureIgnoreCase) || string.Equals(c.ID.ToString(), connection.PersonalConnectionID, StringComparison.CurrentCultureIgnoreCase)) != null)
            {
                // When CredentialConnectionID equals this fixed ID string, the personal connection
                // ID is converted and linked; otherwise the credential connection ID is.
                hubEntry.Credential.SourceCredentialID = connection.CredentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" ? connection.PersonalConnectionID.ToGuid() : connection.CredentialConnectionID.ToGuid();
            }
            else
            {
                // With no matching selected connection, the host password, user name and domain
                // returned by the connection's getters are copied into the entry.
                hubEntry.Credential.Password = connection.GetHostPassword(false);
                hubEntry.Credential.Username = connection.GetHostUserName(false);
                hubEntry.Credential.Domain = connection.GetHostDomain(false);
            }

            hubEntry.Documentation = connection.Description;
            hubEntry.VaultID = vaultID;
            // Tags are built as for alarm entries: keyword values first, then non-empty group
            // names when addFolderAsTag is set.
            var keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray()).ToArray();
            List<String> tags = new List<String>();
            foreach (var kw in keywords)
            {
                tags.Add(kw.Value);
            }
            if (addFolderAsTag && connection.Groups.Length != 0)
            {
                foreach (var item in connection.Groups)
                {
                    if (!String.IsNullOrEmpty(item))
                    {
                        tags.Add(item);
                    }
                }
            }
            hubEntry.Tags = tags.ToArray();

            // Returns false when the hub rejects the entry; the reason has already been logged by
            // ImportEntry.
            return ImportEntry(hubEntry);
        }
    }
}
