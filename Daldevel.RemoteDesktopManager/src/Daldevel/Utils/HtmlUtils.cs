using System.Net;

namespace Daldevel.Utils
{
    /// <summary>
    /// Text for HTML pages.
    /// </summary>
    public static class HtmlUtils
    {
        /// <summary>
        /// The text with the characters that HTML gives a meaning to (&lt; &gt; &amp; and quotes)
        /// written as character references; null gives an empty text.
        /// </summary>
        public static string HtmlEncode(this string text)
        {
            return text == null ? string.Empty : WebUtility.HtmlEncode(text);
        }
    }
}
