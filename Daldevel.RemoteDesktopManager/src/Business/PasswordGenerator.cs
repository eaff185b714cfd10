using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Makes random passwords as a PasswordConfiguration says, from a cryptographic random source.
    /// </summary>
    public static class PasswordGenerator
    {
        public const string Digits = "0123456789";

        public const string HexadecimalDigits = "0123456789abcdef";

        /// <summary>
        /// Characters that are easy to mistake for one another when read; a Readable password
        /// leaves them out.
        /// </summary>
        public const string LookAlikes = "0Oo1lIi|5S2Z8B";

        public const string LowerCase = "abcdefghijklmnopqrstuvwxyz";

        public const string Symbols = "!#$%&*+-=?@^_~()[]{}<>.,:;/";

        public const string UpperCase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private const string Consonants = "bcdfghjkmnprstvwz";

        private const string Vowels = "aeiuy";

        /// <summary>
        /// A password of the configuration's kind and length. Every chosen class appears at least
        /// once when the length allows it; with no class chosen, lower case letters are used.
        /// </summary>
        public static string Generate(PasswordConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var length = Math.Max(0, configuration.Length);
            using (var random = RandomNumberGenerator.Create())
            {
                switch (configuration.Mode)
                {
                    case PasswordGeneratorMode.Hexadecimal:
                        return new string(Enumerable.Range(0, length).Select(i => Pick(random, HexadecimalDigits)).ToArray());
                    case PasswordGeneratorMode.Pronounceable:
                        return GeneratePronounceable(random, configuration, length);
                    default:
                        return GenerateRandom(random, GetClasses(configuration, configuration.Mode == PasswordGeneratorMode.Readable), length);
                }
            }
        }

        /// <summary>
        /// The character classes that the configuration asks for, each as its characters.
        /// </summary>
        private static List<string> GetClasses(PasswordConfiguration configuration, bool readable)
        {
            var classes = new List<string>();
            if (configuration.UseLowerCase)
            {
                classes.Add(LowerCase);
            }

            if (configuration.UseUpperCase)
            {
                classes.Add(UpperCase);
            }

            if (configuration.UseDigits)
            {
                classes.Add(Digits);
            }

            if (configuration.UseSymbols)
            {
                classes.Add(Symbols);
            }

            if (classes.Count == 0)
            {
                classes.Add(LowerCase);
            }

            if (readable)
            {
                classes = classes.Select(c => new string(c.Where(ch => LookAlikes.IndexOf(ch) < 0).ToArray())).ToList();
            }

            return classes;
        }

        /// <summary>
        /// One character of each class first, the rest from all the classes, then shuffled.
        /// </summary>
        private static string GenerateRandom(RandomNumberGenerator random, List<string> classes, int length)
        {
            var all = string.Concat(classes);
            var chars = new List<char>(length);
            foreach (var characterClass in classes.Take(length))
            {
                chars.Add(Pick(random, characterClass));
            }

            while (chars.Count < length)
            {
                chars.Add(Pick(random, all));
            }

            Shuffle(random, chars);
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Alternating consonants and vowels; the digits and symbols asked for replace letters at
        /// the end of a syllable, and upper case letters start some syllables. Letters are lower
        /// case unless only upper case is chosen.
        /// </summary>
        private static string GeneratePronounceable(RandomNumberGenerator random, PasswordConfiguration configuration, int length)
        {
            var upperOnly = configuration.UseUpperCase && !configuration.UseLowerCase;
            var chars = new char[length];
            for (var i = 0; i < length; i++)
            {
                var letter = Pick(random, i % 2 == 0 ? Consonants : Vowels);
                chars[i] = upperOnly ? char.ToUpperInvariant(letter) : letter;
            }

            // The positions that may change, in random order: each class asked for takes one, and
            // more of them take a character of the class at random.
            var positions = Enumerable.Range(0, length).ToList();
            Shuffle(random, positions);
            var used = 0;
            var extra = new List<string>();
            if (configuration.UseUpperCase && !upperOnly)
            {
                extra.Add(UpperCase);
            }

            if (configuration.UseDigits)
            {
                extra.Add(Digits);
            }

            if (configuration.UseSymbols)
            {
                extra.Add(Symbols);
            }

            // At least one letter stays, so that the password is still pronounceable.
            foreach (var characterClass in extra)
            {
                if (used >= length - 1)
                {
                    break;
                }

                var position = positions[used++];
                chars[position] = characterClass == UpperCase ? char.ToUpperInvariant(chars[position]) : Pick(random, characterClass);
            }

            // About one in six of the other letters becomes a character of an extra class.
            while (extra.Count > 0 && used < length - 1 && Next(random, 6) == 0)
            {
                var position = positions[used++];
                var characterClass = extra[Next(random, extra.Count)];
                chars[position] = characterClass == UpperCase ? char.ToUpperInvariant(chars[position]) : Pick(random, characterClass);
            }

            return new string(chars);
        }

        private static char Pick(RandomNumberGenerator random, string characters)
        {
            return characters[Next(random, characters.Length)];
        }

        /// <summary>
        /// A uniform random number from 0 to max - 1.
        /// </summary>
        private static int Next(RandomNumberGenerator random, int max)
        {
            if (max <= 1)
            {
                return 0;
            }

            var bytes = new byte[4];
            var limit = uint.MaxValue - (uint.MaxValue % (uint)max);
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)max);
        }

        private static void Shuffle<T>(RandomNumberGenerator random, List<T> items)
        {
            for (var i = items.Count - 1; i > 0; i--)
            {
                var j = Next(random, i + 1);
                var item = items[i];
                items[i] = items[j];
                items[j] = item;
            }
        }
    }
}
