// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
using System;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The user cancelled the second factor of a sign-in.
    /// </summary>
    public class CanceledMultiFactorException : Exception
    {
        public CanceledMultiFactorException(string message)
            : base(message)
        {
        }
    }
}
