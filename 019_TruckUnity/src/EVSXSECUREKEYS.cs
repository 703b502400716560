/*
 * Defines the XML shape of a key document with a header and a single key entry, and serializes it
 * to a string. Serialization reports ISO-8859-1 as the encoding.
 */
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace Truck.Unity
{
    [XmlRoot(Namespace = "", IsNullable = false)]
    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_KEYS
    {
        public string ToXML()
        {
            // The writer's Encoding property controls what XmlSerializer writes in the XML
            // declaration, so the output declares ISO-8859-1 even though the result is an ordinary
            // .NET string.
            var sw = new ISO8859stringWriter();
            var x = new XmlSerializer(this.GetType());
            x.Serialize(sw, this);
            return sw.ToString();
        }

        public class ISO8859stringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.GetEncoding("ISO-8859-1"); }
            }
        }

        public object header { get; set; }

        public TORBETOR_XSECURE_KEYSKeys keys { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_KEYSKeys
    {
        /// <summary>
        /// The keys element holds exactly one key, not a collection.
        /// </summary>
        public TORBETOR_XSECURE_KEYSKeysKey key { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_KEYSKeysKey
    {
        public byte key_nb { get; set; }

        public string key_id { get; set; }
    }
}
