using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Migrate
{
    /// <summary>
    /// Data version 3: the memberships and social security numbers of the former digital wallet
    /// become the data entry types of their own (Loyalty, SocialSecurityNumber).
    /// </summary>
    public class MigrateWalletAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            return ChangeType(connection, DataEntryConnectionType.DigitalWallet, DataEntryConnectionType.Loyalty, d => d.WalletType == DataEntryWalletType.Membership)
                | ChangeType(connection, DataEntryConnectionType.DigitalWallet, DataEntryConnectionType.SocialSecurityNumber, d => d.WalletType == DataEntryWalletType.SocialSecurityNumber);
        }
    }
}
