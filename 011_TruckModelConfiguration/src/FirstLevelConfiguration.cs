using System.Collections.Generic;

#pragma warning disable 1591

namespace Truck.Model.Configuration.XML
{
    /// <summary>
    /// Root of FirstLevelConfigurationValues.xml: the labels of the values (FirstLevelConfigurationValues)
    /// and the tree of allowed combinations (FirstLevelConfigurationTree). A plugin's copy replaces
    /// the local one only when its Version is higher.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class FirstLevelConfiguration
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Version { get; set; }

        public FirstLevelConfigurationValues FirstLevelConfigurationValues { get; set; }

        public FirstLevelConfigurationTree FirstLevelConfigurationTree { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FieldRate
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string label { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CodecIntra
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string label { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FirstLevelConfigurationTree
    {
        public AllowedNumberOfAudioTracks AllowedNumberOfAudioTracks { get; set; }

        public AllowedFieldRates AllowedFieldRates { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedNumberOfAudioTracks
    {
        [System.Xml.Serialization.XmlElementAttribute("NumberOfAudioTracks")]
        public List<int> NumberOfAudioTracks { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int @default { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedFieldRates
    {
        [System.Xml.Serialization.XmlElementAttribute("AllowedFieldRate")]
        public List<AllowedFieldRate> AllowedFieldRate { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @default { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedFieldRate
    {
        public AllowedResolutions AllowedResolutions { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedResolutions
    {
        [System.Xml.Serialization.XmlElementAttribute("AllowedResolution")]
        public List<AllowedResolution> AllowedResolution { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @default { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedResolution
    {
        public AllowedCodecsIntra AllowedCodecsIntra { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedCodecsIntra
    {
        [System.Xml.Serialization.XmlElementAttribute("AllowedCodecIntra")]
        public List<AllowedCodecIntra> AllowedCodecIntra { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @default { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllowedCodecIntra
    {
        public Bitrate Bitrate { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class Bitrate
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int @default { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int min { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int max { get; set; }
    }
}

#pragma warning restore 1591
