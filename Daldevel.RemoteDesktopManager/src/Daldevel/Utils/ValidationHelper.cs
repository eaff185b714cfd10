using System.Text.RegularExpressions;

namespace Daldevel.Utils
{
    /// <summary>
    /// Checks of what the user types.
    /// </summary>
    public static class ValidationHelper
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Whether the text is one e-mail address (name@domain.tld), spaces around it allowed.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }
    }
}
