namespace Core.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text is null, empty or only white space.
        /// </summary>
        public static bool IsNullOrEmptyTrim(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
