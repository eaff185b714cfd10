/*
 * Opens a password database file of the PWS3 layout and answers lookups by record UUID. Every
 * public method goes through the lazily filled Records cache, which needs the master password on
 * first use and reads and decrypts the whole file once through Read. Find normalizes the UUID and
 * scans the cached records, and GetText decodes one field. Dispose drops the password and the
 * cache, so a later call reads the file again and asks for the password again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the records of a Password Safe database (format version 3, .psafe3): the master
    /// password is stretched with SHA-256 over the file's salt, the record keys are decrypted
    /// with Twofish and the records read in Twofish CBC, their HMAC checked. The database is read
    /// at the first question, with the master password given, or asked of the user.
    /// </summary>
    public class PasswordSafeReader : IDisposable
    {
        /// <summary>
        /// Field type codes inside a record. Only these are looked up; fields of any other type are
        /// kept but never read.
        /// </summary>
        private const byte FieldUuid = 0x01;

        private const byte FieldUserName = 0x04;

        private const byte FieldPassword = 0x06;

        private const byte FieldTitle = 0x03;

        private const byte FieldEnd = 0xff;

        /// <summary>
        /// The plain 16-byte marker that follows the last encrypted block. The file's HMAC comes
        /// right after it.
        /// </summary>
        private static readonly byte[] EndOfFile = Encoding.ASCII.GetBytes("PWS3-EOFPWS3-EOF");

        private readonly string database;

        /// <summary>
        /// Null means not yet known, so the first read asks the user.
        /// </summary>
        private string masterPassword;

        /// <summary>
        /// One dictionary per record, from field type to raw value. It stays null until the first
        /// read.
        /// </summary>
        private List<Dictionary<byte, byte[]>> records;

        public PasswordSafeReader(string database, string masterPassword = null)
        {
            this.database = database;
            this.masterPassword = masterPassword;
        }

        public void Dispose()
        {
            this.masterPassword = null;
            this.records = null;
        }

        public string GetPassword(string uuid)
        {
            return GetText(this.Find(uuid), FieldPassword);
        }

        /// <summary>
        /// The records' UUIDs (32 hexadecimal digits) and titles.
        /// </summary>
        public KeyValuePair<string, string>[] GetTitles()
        {
            return this.Records.Where(r => r.ContainsKey(FieldUuid))
                .Select(r => new KeyValuePair<string, string>(ToHex(r[FieldUuid]), GetText(r, FieldTitle)))
                .ToArray();
        }

        public string GetUserName(string uuid)
        {
            return GetText(this.Find(uuid), FieldUserName);
        }

        public bool IsUiidExists(string uuid)
        {
            return this.Find(uuid) != null;
        }

        private List<Dictionary<byte, byte[]>> Records
        {
            get
            {
                if (this.records == null)
                {
                    // An empty password given to the constructor is not null, so it is used
                    // without asking.
                    if (this.masterPassword == null)
                    {
                        this.masterPassword = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_PasswordSafe);
                        // A cancelled or empty answer aborts the connection instead of trying the
                        // file.
                        if (string.IsNullOrEmpty(this.masterPassword))
                        {
                            throw new UserCancelConnectionException();
                        }
                    }

                    this.records = Read(File.ReadAllBytes(this.database), this.masterPassword);
                }

                return this.records;
            }
        }

        private static byte[] DecryptEcb(byte[] key, byte[] data, int offset)
        {
            // Decrypts two 16-byte blocks one at a time without chaining, giving a 32-byte key.
            // The key used here is the stretched password.
            var engine = new TwofishEngine();
            engine.Init(false, new KeyParameter(key));
            var result = new byte[32];
            engine.ProcessBlock(data, offset, result, 0);
            engine.ProcessBlock(data, offset + 16, result, 16);
            return result;
        }

        private static string GetText(Dictionary<byte, byte[]> record, byte type)
        {
            if (record == null || !record.TryGetValue(type, out var value))
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(value);
        }

        private static string Normalize(string uuid)
        {
            // For example "{AB12-CD}" becomes "ab12cd", so braces, dashes and case don't matter.
            return (uuid ?? string.Empty).Replace("-", string.Empty).Replace("{", string.Empty).Replace("}", string.Empty).ToLowerInvariant();
        }

        private static List<Dictionary<byte, byte[]>> Read(byte[] file, string password)
        {
            // The file must start with the PWS3 tag and be long enough for the preamble that is
            // read below.
            if (file.Length < 200 || Encoding.ASCII.GetString(file, 0, 4) != "PWS3")
            {
                throw new InvalidDataException(MsgResources.UnableToFindPasswordSafeDatabase);
            }

            // Preamble layout: salt at bytes 4 to 35, iteration count at 36 to 39, password check
            // hash at 40 to 71, encrypted record key at 72, encrypted HMAC key at 104, IV at 136,
            // and records from 152.
            var salt = new byte[32];
            Buffer.BlockCopy(file, 4, salt, 0, 32);
            var iterations = BitConverter.ToUInt32(file, 36);

            byte[] stretched;
            using (var sha = SHA256.Create())
            {
                var passwordBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);
                var start = new byte[passwordBytes.Length + salt.Length];
                Buffer.BlockCopy(passwordBytes, 0, start, 0, passwordBytes.Length);
                Buffer.BlockCopy(salt, 0, start, passwordBytes.Length, salt.Length);
                // One hash of the password followed by the salt, then iterations more; with 2048
                // iterations that makes 2049 hashes before the check.
                stretched = sha.ComputeHash(start);
                for (var i = 0; i < iterations; i++)
                {
                    stretched = sha.ComputeHash(stretched);
                }

                // The check is one further hash of the stretched key. It must equal the 32 stored
                // bytes, otherwise the password is wrong.
                var check = sha.ComputeHash(stretched);
                for (var i = 0; i < 32; i++)
                {
                    if (check[i] != file[40 + i])
                    {
                        throw new CryptographicException("The master password does not open the Password Safe database.");
                    }
                }
            }

            var recordKey = DecryptEcb(stretched, file, 72);
            var hmacKey = DecryptEcb(stretched, file, 104);
            var iv = new byte[16];
            Buffer.BlockCopy(file, 136, iv, 0, 16);

            var end = 152;
            // Finds the end marker in 16-byte steps. Without a marker, end stops before the last
            // incomplete block, so every whole block after the preamble is decrypted.
            while (end + 16 <= file.Length && !file.Skip(end).Take(16).SequenceEqual(EndOfFile))
            {
                end += 16;
            }

            var cipher = new CbcBlockCipher(new TwofishEngine());
            cipher.Init(false, new ParametersWithIV(new KeyParameter(recordKey), iv));
            var plain = new byte[end - 152];
            for (var offset = 0; offset < plain.Length; offset += 16)
            {
                cipher.ProcessBlock(file, 152 + offset, plain, offset);
            }

            var result = new List<Dictionary<byte, byte[]>>();
            var inHeader = true;
            var current = new Dictionary<byte, byte[]>();
            using (var hmac = new HMACSHA256(hmacKey))
            {
                var position = 0;
                while (position + 16 <= plain.Length)
                {
                    // Each field is a 4-byte length, a 1-byte type and its value, padded to whole
                    // 16-byte blocks.
                    var length = BitConverter.ToInt32(plain, position);
                    var type = plain[position + 4];
                    if (length < 0 || position + 5 + length > plain.Length)
                    {
                        throw new InvalidDataException("The Password Safe database is damaged.");
                    }

                    var value = new byte[length];
                    Buffer.BlockCopy(plain, position + 5, value, 0, length);
                    // Every field's value goes into the HMAC in file order, header fields and end
                    // fields included.
                    hmac.TransformBlock(value, 0, value.Length, null, 0);
                    // Rounds up to whole blocks: a 20-byte value takes 5 + 20 = 25 bytes, so 32,
                    // and an empty value takes 16.
                    position += Math.Max(16, (5 + length + 15) / 16 * 16);

                    if (type == FieldEnd)
                    {
                        if (!inHeader)
                        {
                            // The first end field only closes the header, whose fields are
                            // dropped. Each later end field closes a record, and fields after the
                            // last end field are never returned.
                            result.Add(current);
                        }

                        inHeader = false;
                        current = new Dictionary<byte, byte[]>();
                        continue;
                    }

                    if (!inHeader)
                    {
                        // A repeated type in one record keeps its last value.
                        current[type] = value;
                    }
                }

                hmac.TransformFinalBlock(new byte[0], 0, 0);
                // The stored HMAC is the 32 bytes after the marker. A file too short to hold them
                // skips the check.
                if (end + 48 <= file.Length && !hmac.Hash.SequenceEqual(file.Skip(end + 16).Take(32)))
                {
                    throw new InvalidDataException("The Password Safe database is damaged.");
                }
            }

            return result;
        }

        private static string ToHex(byte[] bytes)
        {
            // Two lower-case hex digits per byte, so a 16-byte UUID gives 32 characters.
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        private Dictionary<byte, byte[]> Find(string uuid)
        {
            var wanted = Normalize(uuid);
            // An empty UUID returns null before Records is touched, so no password is asked for.
            if (wanted.Length == 0)
            {
                return null;
            }

            // Both the raw bytes and the Guid form are accepted. Guid's byte constructor reverses
            // the byte order of the first three groups, so the two hex strings differ.
            return this.Records.FirstOrDefault(r => r.TryGetValue(FieldUuid, out var id) && (ToHex(id) == wanted || (id.Length == 16 && new Guid(id).ToString("N") == wanted)));
        }
    }
}
