using System.IO;
using System.Xml.Serialization;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Stores objects as XML text (config values) and reads them back.
    /// </summary>
    public static class XmlSerializationExtensions
    {
        public static string XmlSerialize(this object value)
        {
            // The runtime type is used so a derived type writes its own members. A null value
            // throws NullReferenceException here.
            var serializer = new XmlSerializer(value.GetType());
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                // A StringWriter is UTF-16, so the XML declaration names utf-16.
                return writer.ToString();
            }
        }

        public static T XmlDeserialize<T>(this string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static T XmlDeserialize<T>(this Stream stream)
        {
            // The stream is not disposed here; the caller keeps ownership.
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
