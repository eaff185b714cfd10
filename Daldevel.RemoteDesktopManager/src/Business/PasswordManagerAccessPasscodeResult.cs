namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The second-factor passcode the user gave a password manager's sign-in (maybe empty), or
    /// that they cancelled.
    /// </summary>
    public class PasswordManagerAccessPasscodeResult
    {
        public PasswordManagerAccessPasscodeResult(bool canceled, string result)
        {
            Canceled = canceled;
            Result = result;
        }

        public bool Canceled { get; }

        public string Result { get; }
    }
}
