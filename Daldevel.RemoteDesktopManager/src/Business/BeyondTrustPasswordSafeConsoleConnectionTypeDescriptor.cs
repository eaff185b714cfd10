/*
 * Describes a connection type marked as deprecated that can run embedded or built in but not
 * externally, has no default operating system, and matches the search words Beyond, Trust and
 * Console. Its password is read from the connection's own BeyondTrustPasswordSafeConsole settings.
 * A null connection yields an empty string rather than null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor()
                : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_BeyondTrustPasswordSafeConsole, ConnectionType.BeyondTrustPasswordSafeConsole, Managers.SvgNames.BeyondTrustPasswordSafeConsole)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportBuiltIn = true;
            this.IsDeprecated = true;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string[] Keywords
        {
            get { return new string[] { "Beyond", "Trust", "Console" }; }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.BeyondTrustPasswordSafeConsole.Password;
        }
    }
}
