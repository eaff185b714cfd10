namespace Daldevel.Protocols
{
    public static class SecretStringExtensions
    {
        /// <summary>
        /// The text as a secret; null gives an empty secret.
        /// </summary>
        public static SecretString ToSecretString(this string value)
        {
            return new SecretString(value);
        }
    }
}
