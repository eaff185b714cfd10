/*
 * Describes the VMware Remote Console connection type. Its getters and setters map host, domain,
 * user name and password onto the entry's VMRC settings, and static members give the default
 * console type, empty hidden and deprecated console-type lists, and the executable name. The
 * constructor enables credentials, the credential repository, embedded and external opening, turns
 * off pre-connect, and places the type in the remote category.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareVmrcConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override string GetHost(Connection connection)
        {
            return connection.VMRC.Hostname;
        }


        public override string GetHostDomain(Connection connection)
        {
            return connection.VMRC.Domain;
        }


        /// <summary>
        /// Returns the stored password directly; the resolving flag has no effect here.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.VMRC.Password;
        }


        public override string GetHostUserName(Connection connection)
        {
            return connection.VMRC.UserName;
        }


        public override void SetHost(Connection connection, string host)
        {
            connection.VMRC.Hostname = host;
        }


        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.VMRC.Domain = domain;
        }


        /// <summary>
        /// Assigning the password cannot report failure here, so true is always returned.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.VMRC.Password = password;
            return true;
        }


        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.VMRC.UserName = userName;
        }

        public static VMWareConsoleType DefaultConsoleType => VMWareConsoleType.Vcenter;

        /// <summary>
        /// Both arrays are created empty and their properties have no setter.
        /// </summary>
        public static VMWareConsoleType[] HiddenConsoleTypes { get; } = new VMWareConsoleType[0];

        public static VMWareConsoleType[] DeprecatedConsoleTypes { get; } = new VMWareConsoleType[0];

        public const string APPLICATION_EXECUTABLE = "vmrc.exe";

        private const string DefaultPath = @"VMware\VMware Remote Console";

        public VMwareVmrcConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_VMRC, ConnectionType.VMRC, SvgNames.VMwareVmrc)
        {
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportPreConnect = false;
            this.ConnectionCategory = ConnectionCategory.Remote;
        }
    }
}
