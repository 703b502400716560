using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Lib.Base
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Reads XML text written by ToXml back into an object.
        /// </summary>
        public static T ToObjectFromXml<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the object by its runtime type, declared as UTF-8 and without the xsi/xsd
        /// namespace attributes.
        /// </summary>
        public static string ToXml(this object obj)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj, namespaces);
                return writer.ToString();
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
