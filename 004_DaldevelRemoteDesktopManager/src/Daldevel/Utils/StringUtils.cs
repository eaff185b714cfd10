namespace Daldevel.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The text ending with a path separator: a backslash is added unless it already ends
        /// with a backslash or a slash. Null or empty text is returned unchanged.
        /// </summary>
        public static string EnsureTraillingSlash(string text)
        {
            if (string.IsNullOrEmpty(text) || text.EndsWith("\\") || text.EndsWith("/"))
            {
                return text;
            }

            return text + "\\";
        }

        /// <summary>
        /// The text without the dots that end it ("Open..." gives "Open").
        /// </summary>
        public static string TrimDots(string text)
        {
            return text?.TrimEnd('.', '…');
        }
    }
}
