using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A named password template of the data source settings; templates are found by name. It
    /// says what the password generator makes: the kind, the length and the character classes.
    /// </summary>
    [Serializable]
    public class PasswordConfiguration
    {
        public PasswordConfiguration()
        {
            this.ID = Guid.NewGuid().ToString();
        }

        public string ID { get; set; }

        /// <summary>
        /// The number of characters of the password.
        /// </summary>
        public int Length { get; set; } = 16;

        public PasswordGeneratorMode Mode { get; set; } = PasswordGeneratorMode.Default;

        public string Name { get; set; }

        /// <summary>
        /// Whether the password holds digits (0-9).
        /// </summary>
        public bool UseDigits { get; set; } = true;

        /// <summary>
        /// Whether the password holds lower case letters.
        /// </summary>
        public bool UseLowerCase { get; set; } = true;

        /// <summary>
        /// Whether the password holds symbols (!, #, %, ...).
        /// </summary>
        public bool UseSymbols { get; set; } = true;

        /// <summary>
        /// Whether the password holds upper case letters.
        /// </summary>
        public bool UseUpperCase { get; set; } = true;

        public override string ToString()
        {
            return this.Name;
        }
    }
}
