namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A search over several vaults: its criteria, all required, and whether the user's private
    /// vault is searched too.
    /// </summary>
    public class MultiVaultSearchItemParameters
    {
        public MultiVaultSearchItemData[] Data { get; set; } = new MultiVaultSearchItemData[0];

        public bool IncludePrivateVault { get; set; }
    }
}
