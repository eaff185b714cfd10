namespace Daldevel.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The text without the dots that end it ("Open..." gives "Open").
        /// </summary>
        public static string TrimDots(string text)
        {
            return text?.TrimEnd('.', '…');
        }
    }
}
