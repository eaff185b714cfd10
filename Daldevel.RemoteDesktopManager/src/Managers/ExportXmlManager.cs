using System.Xml;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Pieces of the XML export of entries.
    /// </summary>
    public static class ExportXmlManager
    {
        /// <summary>
        /// One element holding the value, e.g. &lt;BankName&gt;First &amp;amp; Co&lt;/BankName&gt;:
        /// the name is made a valid element name and the value is XML-encoded (null gives an
        /// empty element).
        /// </summary>
        public static string GetXmlNode(string name, string value)
        {
            return string.Format("<{0}>{1}</{0}>", XmlConvert.EncodeName(name), StringUtils.XmlEncode(value));
        }
    }
}
