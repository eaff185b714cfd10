// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using System;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The account is unknown or its master password is wrong.
    /// </summary>
    public class BadCredentialsException : Exception
    {
        public BadCredentialsException(string message)
            : base(message)
        {
        }
    }
}
