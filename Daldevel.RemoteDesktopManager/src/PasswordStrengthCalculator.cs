namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a data source measures the strength of the passwords typed in it
    /// (DataSourceSettings.PasswordStrengthMethod).
    /// </summary>
    public enum PasswordStrengthCalculator
    {
        /// <summary>
        /// The zxcvbn estimate, which recognizes words, dates, sequences and keyboard patterns.
        /// </summary>
        Zxcvbn,

        /// <summary>
        /// An estimate from the length and the kinds of characters used.
        /// </summary>
        Google,

        /// <summary>
        /// The zxcvbn estimate, used above all to flag popular passwords.
        /// </summary>
        Popular
    }
}
