using System.Linq;

namespace Daldevel.IO
{
    /// <summary>
    /// Text checks and clean-ups for file paths.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// The text without the characters that no path may hold: the control characters
        /// (code 0 to 31, among them tabs and line breaks). Null gives an empty text.
        /// </summary>
        public static string TrimIllegalPathChars(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return new string(text.Where(c => c >= ' ').ToArray());
        }
    }
}
