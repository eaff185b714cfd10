namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// What a sign-in to the online service asks for: the vault to open (none: the account
    /// only).
    /// </summary>
    public class RDMOLoginParameters
    {
        public string DataSourceID { get; set; }

        public string MachineName { get; set; } = System.Environment.MachineName;
    }
}
