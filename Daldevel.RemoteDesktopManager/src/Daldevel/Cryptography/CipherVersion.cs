namespace Daldevel.Cryptography
{
    /// <summary>
    /// The cipher a text is encrypted with (Managed); Latest is the one new texts get.
    /// </summary>
    public enum CipherVersion
    {
        /// <summary>
        /// AES-256 in CBC mode with an HMAC-SHA256 over the cipher text.
        /// </summary>
        AesCbcHmac = 1,

        Latest = AesCbcHmac,
    }
}
