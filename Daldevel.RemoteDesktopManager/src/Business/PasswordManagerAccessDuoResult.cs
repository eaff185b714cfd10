using PasswordManagerAccess.Common;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The Duo device and the way (push, call, passcode...) the user chose to confirm a sign-in
    /// with, or that they cancelled.
    /// </summary>
    public class PasswordManagerAccessDuoResult
    {
        public PasswordManagerAccessDuoResult(bool canceled, DuoDevice duoDevice, DuoFactor duoFactor)
        {
            Canceled = canceled;
            DuoDevice = duoDevice;
            DuoFactor = duoFactor;
        }

        public bool Canceled { get; }

        public DuoDevice DuoDevice { get; }

        public DuoFactor DuoFactor { get; }
    }
}
