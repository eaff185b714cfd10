/*
 * Declares hashing and symmetric encryption helpers. The Basic variants are keyed only by a pass
 * phrase, while the WithSalt variants also take a salt string. Each variant is offered for strings
 * and for byte arrays or a stream.
 */
using System.IO;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IEncryptionService : IService
    {
        string CalculateMD5(byte[] image);

        string CalculateMD5(string value);

        string CreateHash(string value);

        byte[] DecryptBasic(byte[] data, string passPhrase);

        string DecryptBasic(string cipherText, string passPhrase);

        string DecryptWithSalt(string cipherText, string passPhrase, string saltValue);

        byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue);

        byte[] GenerateKey();

        string EncryptBasic(string plainText, string passPhrase);

        /// <summary>
        /// EncryptBasic is the only member with a Stream overload, while DecryptBasic takes only
        /// byte arrays or strings.
        /// </summary>
        Stream EncryptBasic(Stream plainText, string passPhrase);

        string EncryptWithSalt(string plainText, string passPhrase, string saltValue);

        byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue);

        /// <summary>
        /// Generic over the loaded type, and machineName defaults to null, so callers may pass just
        /// the file name and the flag.
        /// </summary>
        T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists, string machineName = null);
    }
}
