using System;
using OtpNet;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Time-based one-time codes (RFC 6238) from a base 32 secret key, as authenticator apps
    /// show them.
    /// </summary>
    public static class OtpHelper
    {
        /// <summary>
        /// The code of the time step of utcTime (now when null; SHA-1, the only hash algorithm
        /// there is); throws ArgumentException for an empty or invalid key or a time step below 1.
        /// </summary>
        public static OtpCode Generate(string key, int timeStep, OTPHashAlgorithm hashAlgorithm, OTPCodeSize codeSize, DateTime? utcTime = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("The one-time password key is empty.", nameof(key));
            }

            if (timeStep < 1)
            {
                throw new ArgumentException("The time step must be at least one second.", nameof(timeStep));
            }

            var secret = Base32Encoding.ToBytes(key.Replace(" ", string.Empty).Replace("-", string.Empty).TrimEnd('=').ToUpperInvariant());
            var totp = new Totp(secret, timeStep, OtpHashMode.Sha1, (int)codeSize);
            var time = utcTime ?? DateTime.UtcNow;
            return new OtpCode(totp.ComputeTotp(time), totp.RemainingSeconds(time));
        }
    }
}
