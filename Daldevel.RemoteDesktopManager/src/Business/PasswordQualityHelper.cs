using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Scores the strength of a password from 0 to 100: about one point per bit of entropy, 100
    /// for 100 bits and more. -1 stands for no password, 1 for a popular password; 2 is never
    /// given, so a score of 1 or 2 is not mistaken for a very weak one.
    /// </summary>
    public static class PasswordQualityHelper
    {
        public const int NoPassword = -1;

        public const int PopularPassword = 1;

        /// <summary>
        /// The score from the length and the kinds of characters used: lower case, upper case,
        /// digits, symbols and other letters each widen the set a character is taken from.
        /// </summary>
        public static int EstimatePasswordWithGoogleMethod(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return NoPassword;
            }

            var pool = 0;
            if (password.Any(c => c >= 'a' && c <= 'z'))
            {
                pool += 26;
            }

            if (password.Any(c => c >= 'A' && c <= 'Z'))
            {
                pool += 26;
            }

            if (password.Any(char.IsDigit))
            {
                pool += 10;
            }

            if (password.Any(c => c < 128 && !char.IsLetterOrDigit(c)))
            {
                pool += 33;
            }

            if (password.Any(c => c >= 128))
            {
                pool += 100;
            }

            // Repeated characters add little: only the distinct ones count in full.
            var distinct = password.Distinct().Count();
            var bits = (distinct + (password.Length - distinct) / 4.0) * Math.Log(Math.Max(pool, 2), 2);
            return ToScore(bits);
        }

        /// <summary>
        /// The zxcvbn score, which sees through words, names, dates, repeats, sequences and
        /// keyboard patterns; a password that is itself one of the popular passwords gives 1.
        /// </summary>
        public static int EstimatePasswordWithZxcvbnMethod(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return NoPassword;
            }

            var result = Zxcvbn.Zxcvbn.MatchPassword(password);
            var matches = result.MatchSequence?.ToList();
            if (matches != null && matches.Count == 1 && matches[0] is Zxcvbn.Matcher.DictionaryMatch match && match.DictionaryName == "passwords" && match.Token.Length == password.Length)
            {
                return PopularPassword;
            }

            return ToScore(result.Entropy);
        }

        /// <summary>
        /// The quality level of a score, in the bands the password windows show.
        /// </summary>
        public static PasswordQualityEstimator GetQuality(int score)
        {
            if (score == PopularPassword)
            {
                return PasswordQualityEstimator.PopularPassword;
            }

            if (score <= 10)
            {
                return PasswordQualityEstimator.VeryWeak;
            }

            if (score <= 30)
            {
                return PasswordQualityEstimator.Weak;
            }

            if (score <= 50)
            {
                return PasswordQualityEstimator.Good;
            }

            if (score <= 70)
            {
                return PasswordQualityEstimator.Strong;
            }

            return score < 100 ? PasswordQualityEstimator.VeryStrong : PasswordQualityEstimator.Perfect;
        }

        private static int ToScore(double bits)
        {
            var score = (int)Math.Round(Math.Min(100, Math.Max(0, bits)));
            return score == 1 || score == 2 ? 0 : score;
        }
    }
}
