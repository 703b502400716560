using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Truck.Model.Configuration.XML
{
    /// <summary>
    /// GlobalSummary.sm: the setup's A/V settings, networks and devices with their products, as
    /// name/value parameters.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "GlobalSummary", IsNullable = false)]
    public class GlobalSummry
    {
        /// <summary>
        /// TM and Device stay null when the file lacks the element. The lists below start empty
        /// instead.
        /// </summary>
        public TM TM { get; set; }

        /// <summary>
        /// The wrapper element takes this property's name, so devices are written as &lt;Device&gt;
        /// elements inside a &lt;Device&gt; element.
        /// </summary>
        public Devices Device { get; set; }
    }

    [Serializable]
    public class Parameter
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    [Serializable]
    public class TM
    {
        public AVSetting AVSetting { get; set; }

        public Ethernets Ethernets { get; set; }

        public XNets XNets { get; set; }
    }

    [Serializable]
    public class AVSetting
    {
        /// <summary>
        /// XmlElement writes each parameter as a repeated &lt;Parameter&gt; child with no wrapping
        /// list element. The initializer keeps the list empty, not null, when none is present.
        /// </summary>
        [XmlElement("Parameter")]
        public List<Parameter> Parameter { get; set; } = new List<Parameter>();
    }

    [Serializable]
    public class Ethernets
    {
        [XmlElement("Ethernet")]
        public List<Ethernet> Ethernet { get; set; } = new List<Ethernet>();
    }

    [Serializable]
    public class Ethernet
    {
        [XmlElement("Parameter")]
        public List<Parameter> Parameter { get; set; } = new List<Parameter>();
    }

    [Serializable]
    public class XNets
    {
        [XmlElement("XNet")]
        public List<XNet> XNet { get; set; } = new List<XNet>();
    }

    [Serializable]
    public class XNet
    {
        [XmlElement("Parameter")]
        public List<Parameter> Parameter { get; set; } = new List<Parameter>();
    }

    [Serializable]
    public class Devices
    {
        [XmlElement("Device")]
        public List<Device> DeviceCollection { get; set; } = new List<Device>();
    }

    [Serializable]
    public class Device
    {
        [XmlElement("Parameter")]
        public List<Parameter> Parameter { get; set; } = new List<Parameter>();

        /// <summary>
        /// As with devices, products are &lt;Product&gt; elements inside a &lt;Product&gt; element.
        /// </summary>
        public Products Product { get; set; }
    }

    [Serializable]
    public class Products
    {
        [XmlElement("Product")]
        public List<Product> ProductCollection { get; set; } = new List<Product>();
    }

    /// <summary>
    /// One product's summary, as its plug-in writes it into &lt;type&gt;_&lt;version&gt;_plugindata.sm.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Product", IsNullable = false)]
    public class Product
    {
        [XmlElement("Parameter")]
        public List<Parameter> Parameter { get; set; } = new List<Parameter>();
    }
}
