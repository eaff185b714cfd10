namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The LastPass master password the user gave, or that they cancelled.
    /// </summary>
    public class LastPassLoginResult
    {
        public LastPassLoginResult(bool canceled, string passphrase)
        {
            Canceled = canceled;
            Passphrase = passphrase;
        }

        public bool Canceled { get; }

        public string Passphrase { get; }
    }
}
