using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Truck.Model.Configuration
{
    [Serializable]
    [XmlRoot(ElementName = "devices", IsNullable = false)]
    public class Devices
    {
        [XmlIgnore]
        private List<Device> devicesList = new List<Device>();

        [XmlElement(ElementName = "device", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(Device))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public List<Device> DevicesList { get => devicesList; set => devicesList = value; }
    }

    [Serializable]
    [XmlRoot(ElementName = "device", IsNullable = false)]
    public class Device
    {
        [XmlIgnore]
        private string deviceId = string.Empty;
        [XmlElement(ElementName = "deviceId", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string DeviceId { get => deviceId; set => deviceId = value; }

        [XmlIgnore]
        private string devicedata = string.Empty;
        [XmlElement(ElementName = "devicedata", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string DeviceData { get => devicedata; set => devicedata = value; }
        [XmlIgnore]
        private plugins plugins = new plugins();
        [XmlElement(ElementName = "plugins", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(Model.Configuration.plugins))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public plugins Plugins { get => plugins; set => plugins = value; }


        [XmlIgnore]
        private string path = string.Empty;
        [XmlElement(ElementName = "path", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Path { get => path; set => path = value; }
    }

    [Serializable]
    [XmlRoot(ElementName = "plugins", IsNullable = false)]
    public class plugins
    {

        [XmlIgnore]
        private List<string> plugindatas = new List<string>();
        [XmlElement(ElementName = "plugindata", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public List<string> Plugindatas { get => plugindatas; set => plugindatas = value; }
    }
    [Serializable]
    [XmlRoot(ElementName = "config", IsNullable = false)]
    public class config
    {
        [XmlIgnore]
        private string dataname = string.Empty;
        [XmlElement(ElementName = "dataname", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string DataName { get => dataname; set => dataname = value; }

        [XmlIgnore]
        private string path = string.Empty;
        [XmlElement(ElementName = "path", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Path { get => path; set => path = value; }
    }

    [Serializable]
    [XmlRoot(ElementName = "TMConfig", IsNullable = false)]
    public class TMConfig
    {
        [XmlIgnore]
        private config config = new config();
        [XmlElement(ElementName = "config", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(Model.Configuration.config))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public config Config { get => config; set => config = value; }


        [XmlIgnore]
        private Devices devices = new Devices();

        [XmlElement(ElementName = "devices", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(Model.Configuration.Devices))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Devices Devices { get => devices; set => devices = value; }

    }
}
namespace Truck.Model.Configuration.XML
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Resolutions
    {
        private List<Resolution> resolutionField;

        [System.Xml.Serialization.XmlElementAttribute("Resolution")]
        public List<Resolution> Resolution
        {
            get
            {
                return this.resolutionField;
            }
            set
            {
                this.resolutionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Resolution
    {

        private string valueField;

        private string labelField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class FirstLevelConfigurationValues
    {
        private List<FieldRate> fieldRatesField;

        private List<Resolution> resolutionsField;

        private List<CodecIntra> codecsIntraField;

        [System.Xml.Serialization.XmlArrayItemAttribute("FieldRate", IsNullable = false)]
        public List<FieldRate> FieldRates
        {
            get
            {
                return this.fieldRatesField;
            }
            set
            {
                this.fieldRatesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Resolution", IsNullable = false)]
        public List<Resolution> Resolutions
        {
            get
            {
                return this.resolutionsField;
            }
            set
            {
                this.resolutionsField = value;
            }
        }
        [System.Xml.Serialization.XmlArrayItemAttribute("CodecIntra", IsNullable = false)]
        public List<CodecIntra> CodecsIntra
        {
            get
            {
                return this.codecsIntraField;
            }
            set
            {
                this.codecsIntraField = value;
            }
        }
    }

}

#pragma warning restore 1591
