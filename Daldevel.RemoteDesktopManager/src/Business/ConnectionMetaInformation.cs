using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The information section of an entry: facts about the account and the machine it stands
    /// for, kept beside its settings.
    /// </summary>
    [Serializable]
    public class ConnectionMetaInformation
    {
        /// <summary>
        /// Whether the entry may be opened again while it is opened; Default follows the option
        /// AllowMultipleConnectionPerSession.
        /// </summary>
        public DefaultBoolean AllowMultipleConnections { get; set; } = DefaultBoolean.Default;

        /// <summary>
        /// The e-mail address of the account the entry signs in with.
        /// </summary>
        public string AssociatedEmail { get; set; }

        /// <summary>
        /// The tags of the entry, in one text.
        /// </summary>
        public string Keywords { get; set; }

        /// <summary>
        /// The user principal name (user@domain) of the account the entry signs in with.
        /// </summary>
        public string UPN { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// The contact's mobile phone number.
        /// </summary>
        public string Cell { get; set; }

        public string City { get; set; }

        public string Company { get; set; }

        /// <summary>
        /// The domain of the contact's account.
        /// </summary>
        public string ContactDomain { get; set; }

        /// <summary>
        /// The password of the contact's account.
        /// </summary>
        public string ContactPassword { get; set; }

        /// <summary>
        /// The user name of the contact's account.
        /// </summary>
        public string ContactUsername { get; set; }

        public string Country { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The date the entry expires; the expired entry notifications read it.
        /// </summary>
        public DateTime? Expiration { get; set; }

        public string Fax { get; set; }

        public string FirstName { get; set; }

        public Gender Gender { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string Skype { get; set; }

        public string State { get; set; }

        /// <summary>
        /// The contact's job title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The end of the hardware warranty of the machine the entry stands for.
        /// </summary>
        public DateTime? Warranty { get; set; }

        public string Website { get; set; }

        public string WorkPhone { get; set; }

        public string ZipCode { get; set; }

        /// <summary>
        /// The linked contact entry (ContactMode.Linked) whose contact fields stand for the
        /// entry's own.
        /// </summary>
        public string ContactLinkID { get; set; }

        public ContactMode ContactMode { get; set; }

        public string CustomField1Value { get; set; }

        public string CustomField2Value { get; set; }

        public string CustomField3Value { get; set; }

        public string CustomField4Value { get; set; }

        public string CustomField5Value { get; set; }

        /// <summary>
        /// The domain of the machine the entry stands for ($MACHINE_DOMAIN$).
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// The IP address of the machine the entry stands for; $IP$ prefers it to the host's.
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// The MAC address of the machine, for wake-on-LAN.
        /// </summary>
        public string MAC { get; set; }

        public string MachineName { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// The address of the machine's remote management server (its web console).
        /// </summary>
        public string ServerRemoteManagementUrl { get; set; }

        public string ServiceTag { get; set; }

        public string VirtualMachineName { get; set; }

        public string VirtualMachineType { get; set; }

        public ConnectionMetaInformation Clone()
        {
            return (ConnectionMetaInformation)this.MemberwiseClone();
        }
    }
}
