using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.Utils
{
    public static class SerializationUtils
    {
        /// <summary>
        /// The object as bare XML: no declaration and no namespace declarations, so that an
        /// object whose members are all at their defaults gives an empty element
        /// ("&lt;Type /&gt;"). Null gives null.
        /// </summary>
        public static string SaveObjectToString(object value)
        {
            if (value == null)
            {
                return null;
            }

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using (var text = new StringWriter())
            {
                using (var writer = XmlWriter.Create(text, settings))
                {
                    new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                }

                return text.ToString();
            }
        }
    }
}
