/*
 * Defines the shape that XmlSerializer uses to read or write an identification document with a
 * header, customer details and a list of keys. There are no XmlElement names, so each element
 * takes its name from its property name, and the root element takes its name from the class name.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Truck.Unity
{
    /// <summary>
    /// AnonymousType keeps these classes from appearing as named types in a generated schema.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class TORBETOR_XSECURE_IDENTIFICATION
    {
        public TORBETOR_XSECURE_IDENTIFICATIONHeader header { get; set; }

        public TORBETOR_XSECURE_IDENTIFICATIONCustomer_info customer_info { get; set; }

        /// <summary>
        /// The keys are serialized as a keys wrapper element holding one key element per array
        /// item.
        /// </summary>
        [XmlArrayItem("key", IsNullable = false)]
        public TORBETOR_XSECURE_IDENTIFICATIONKey[] keys { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_IDENTIFICATIONHeader
    {
        public string creation_date { get; set; }

        /// <summary>
        /// Stored as xs:time, so only the time of day is written and read. The date is kept
        /// separately as text in creation_date.
        /// </summary>
        [XmlElement(DataType = "time")]
        public DateTime creation_time { get; set; }

        public string XSecure_version { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_IDENTIFICATIONCustomer_info
    {
        public string company_name { get; set; }

        public string last_name { get; set; }

        public string first_name { get; set; }

        public string email { get; set; }

        public string phone { get; set; }

        public string computer_name { get; set; }

        /// <summary>
        /// Byte fields accept only values from 0 to 255, and a larger value in the XML makes
        /// deserialization fail.
        /// </summary>
        public byte reserved_1 { get; set; }

        public string system_ID { get; set; }

        public string serial_nb { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class TORBETOR_XSECURE_IDENTIFICATIONKey
    {
        public byte key_nb { get; set; }

        public string application { get; set; }

        public byte application_ID { get; set; }

        public string module { get; set; }

        public byte module_ID { get; set; }

        public string start_date { get; set; }

        public string expiration_date { get; set; }

        public string key_id { get; set; }
    }
}
