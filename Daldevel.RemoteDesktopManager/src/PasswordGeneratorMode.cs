namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kinds of password the password generator makes (PasswordConfiguration.Mode).
    /// </summary>
    public enum PasswordGeneratorMode
    {
        /// <summary>
        /// Random characters of the chosen classes, at least one of each.
        /// </summary>
        Default,

        /// <summary>
        /// Like Default, without the characters that look alike (0 O o, 1 l I, ...).
        /// </summary>
        Readable,

        /// <summary>
        /// Syllables of a consonant and a vowel, with the chosen classes mixed in.
        /// </summary>
        Pronounceable,

        /// <summary>
        /// Hexadecimal digits (0-9, a-f) only.
        /// </summary>
        Hexadecimal
    }
}
