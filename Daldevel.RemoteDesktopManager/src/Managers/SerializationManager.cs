using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// XML serialization of the objects the program keeps as text (entries, settings, ...).
    /// </summary>
    public static class SerializationManager
    {
        /// <summary>
        /// The object as XML text (XmlSerializer of its own type); null for a null object.
        /// </summary>
        public static string SaveObjectToString(object value)
        {
            if (value == null)
            {
                return null;
            }

            var serializer = new XmlSerializer(value.GetType());
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var text = new Utf8StringWriter())
            using (var writer = XmlWriter.Create(text, settings))
            {
                serializer.Serialize(writer, value);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>
        /// The object that the XML text holds; the default of T (null for a class) when the text
        /// is empty or is not an XML form of T (the failure is logged).
        /// </summary>
        public static T LoadObjectFromString<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xml))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException ex)
            {
                LogManager.LogSilentError(ex, true);
                return default(T);
            }
        }

        /// <summary>
        /// As LoadObjectFromString; with transformData, a byte-order mark before the XML (text
        /// read from a file or a database) is removed first.
        /// </summary>
        public static T LoadObjectFromString<T>(string xml, bool transformData)
        {
            return LoadObjectFromString<T>(transformData ? RemoveBOM(xml) : xml);
        }

        /// <summary>
        /// The text without the byte-order mark that may start it.
        /// </summary>
        public static string RemoveBOM(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value[0] == '\uFEFF' ? value.Substring(1) : value;
        }

        /// <summary>
        /// The object's XML as UTF-8 bytes; an empty array for a null object.
        /// </summary>
        public static byte[] SaveObjectToBytes(object value)
        {
            var xml = SaveObjectToString(value);
            return xml == null ? new byte[0] : Encoding.UTF8.GetBytes(xml);
        }

        public static void SaveObjectToFile(string fileName, object value)
        {
            File.WriteAllText(fileName, SaveObjectToString(value));
        }

        /// <summary>
        /// The object of the type that the XML file holds; a file that is no XML form of it
        /// throws.
        /// </summary>
        public static object LoadObjectFromFile(string fileName, Type type)
        {
            using (var reader = File.OpenText(fileName))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
