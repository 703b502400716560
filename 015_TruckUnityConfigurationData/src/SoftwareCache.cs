/*
 * Keeps one process-wide, in-memory copy of a device and software catalogue, read from an XML file
 * in the wizard configuration folder, and writes it back on request. The first GetData call (or an
 * explicit Init) installs the file from the program folder if it is absent, then deserializes it
 * into a Data tree: Data holds Devices, and each Device holds a Softwares list. AddDevice and
 * AddSoftware change only that tree and skip entries whose key already exists; SaveXmlData
 * serializes the whole tree over the file. Every method except Init locks on the single instance,
 * so calls from different threads run one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Truck.Unity.Configuration.Data
{
    public class SoftwareCache
    {
        /// <summary>
        /// Created eagerly; the constructor only computes the path, so no file is touched until
        /// Init runs.
        /// </summary>
        public static SoftwareCache Instance = new SoftwareCache();
        private readonly string xmlfile;
        /// <summary>
        /// Null until Init succeeds; AddDevice, AddSoftware, ExistDevice and SaveXmlData use it
        /// directly without loading it, so GetData or Init has to run first.
        /// </summary>
        private Data _data;

        private SoftwareCache()
        {
            xmlfile = Path.Combine(FileUnity.WizardConfigurationPath, "TORBETORSoftware.xml");
        }

        public void Init()
        {
            // Makes repeated calls cheap and keeps edits made through AddDevice or AddSoftware
            // from being replaced by a fresh read of the file.
            if (_data != null) return;
            // The copy shipped beside the program is installed on first use, as
            // FileUnity.PluginWorkingPath does for StyleConfig.xml.
            if (!File.Exists(xmlfile))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wizard", "TORBETORSoftware.xml"), xmlfile);
            var xmlConfig = File.ReadAllText(xmlfile);
            // If reading or deserializing throws, the assignment never happens, _data stays null,
            // and the next GetData tries again.
            _data = xmlConfig.ToObjectFromXmlInTM<Data>();
        }

        /// <summary>
        /// Locking makes two concurrent first callers load only once; the shared tree itself is
        /// returned, so a caller that edits it edits the cached copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Data GetData()
        {
            if (_data == null) Init();
            return _data;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDevice(string name, string customDeviceType, string devicefamily, string deviceType,
            string version = "1.0.0.0")
        {
            // Devices are keyed by family plus custom device type, compared case-sensitively;
            // name, deviceType and version play no part, so AddDevice("A","X","F","T") does
            // nothing once a device with family F and custom type X exists.
            if (ExistDevice(devicefamily, customDeviceType))
                return;
            // IsHostNameReadOnly stays false and the Softwares list starts empty.
            var device = new Device
            {
                Name = name,
                CustomDeviceType = customDeviceType,
                DeviceFamily = devicefamily,
                Version = version,
                Type = deviceType
            };
            // Only the memory copy grows; the file changes when SaveXmlData is called.
            _data.Devices.DevicesList.Add(device);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSoftware(string devicefamily, string customDeviceType, string type, string name)
        {
            // Looks up the owning device by the same family and custom-type key that AddDevice
            // uses; if none matches, the software is dropped without error.
            var device =
                _data.Devices.DevicesList.FirstOrDefault(item =>
                    item.DeviceFamily.Equals(devicefamily) && item.CustomDeviceType.Equals(customDeviceType));
            if (device == null)
                return;
            // Software is unique per device by type and name; version is not compared.
            if (device.Softwares.SoftwaresList.Any(item => item.Type.Equals(type) && item.Name.Equals(name)))
                return;
            var software = new Software
            {
                Name = name,
                Type = type,
                Version = "1.0.0.0"
            };
            device.Softwares.SoftwaresList.Add(software);
        }

        /// <summary>
        /// The Synchronized lock is re-entrant for the same thread, so the call from AddDevice,
        /// which already holds it, does not block.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool ExistDevice(string devicefamily, string type)
        {
            return _data.Devices.DevicesList.Any(item =>
                item.DeviceFamily.Equals(devicefamily) && item.CustomDeviceType.Equals(type));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SaveXmlData()
        {
            try
            {
                // Writes the whole tree, loaded entries included, over the same file Init read.
                _data.ToXmlFileInTM(xmlfile);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller is not told the file was left
                // unwritten, and the memory copy keeps the unsaved changes.
                Logger.Error("TruckManager.log", "SaveXml data error", ex);
            }
        }
    }

    /// <summary>
    /// Its list items are written as repeated Software elements directly inside the Softwares
    /// element, with no extra level for the list itself.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Softwares", IsNullable = false)]
    public class Softwares
    {
        /// <summary>
        /// Starts as an empty list, so a device built in code can take software at once.
        /// </summary>
        [XmlIgnore] private List<Software> _softwares = new List<Software>();

        [XmlElement(ElementName = "Software", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Type = typeof(Software))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public List<Software> SoftwaresList
        {
            get => _softwares;
            set => _softwares = value;
        }
    }

    /// <summary>
    /// Its three strings map to the lowercase child elements version, type and name, and stay empty
    /// when an element is missing from the file.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Software", IsNullable = false)]
    public class Software
    {
        [XmlIgnore]
        private string _version = string.Empty;

        [XmlIgnore]
        private string _type = string.Empty;

        [XmlIgnore]
        private string _name = string.Empty;

        [XmlElement(ElementName = "version", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Version
        {
            get => _version;
            set => _version = value;
        }

        [XmlElement(ElementName = "type", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Type
        {
            get => _type;
            set => _type = value;
        }


        [XmlElement(ElementName = "name", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Name
        {
            get => _name;
            set => _name = value;
        }
    }

    /// <summary>
    /// Same wrapper pattern as Softwares: each Device is a repeated Device element inside Devices.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Devices", IsNullable = false)]
    public class Devices
    {
        [XmlIgnore] private List<Device> _devices = new List<Device>();

        [XmlElement(ElementName = "Device", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(Device))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public List<Device> DevicesList
        {
            get => _devices;
            set => _devices = value;
        }
    }


    /// <summary>
    /// DeviceFamily and CustomDeviceType together form the key SoftwareCache searches by; Type,
    /// Name and Version are only stored.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Device", IsNullable = false)]
    public class Device
    {
        [XmlIgnore]
        private string _devicefamily = string.Empty;

        [XmlIgnore]
        private string _type = string.Empty;

        [XmlIgnore]
        private string _customDeviceType = string.Empty;

        [XmlIgnore]
        private string _name = string.Empty;

        [XmlIgnore]
        private string _version = string.Empty;

        [XmlIgnore]
        private bool _isHostNameReadOnly;

        [XmlIgnore]
        private Softwares _softwares = new Softwares();

        [XmlElement(ElementName = "devicefamily", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string DeviceFamily
        {
            get => _devicefamily;
            set => _devicefamily = value;
        }

        [XmlElement(ElementName = "type", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Type
        {
            get => _type;
            set => _type = value;
        }

        [XmlElement(ElementName = "customDeviceType", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string CustomDeviceType
        {
            get => _customDeviceType;
            set => _customDeviceType = value;
        }

        [XmlElement(ElementName = "name", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        [XmlElement(ElementName = "version", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(string))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string Version
        {
            get => _version;
            set => _version = value;
        }


        /// <summary>
        /// Unlike its lowercase siblings this element name is PascalCase, and XML names are
        /// case-sensitive, so files must use exactly this spelling.
        /// </summary>
        [XmlElement(ElementName = "IsHostNameReadOnly", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Type = typeof(bool))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsHostNameReadOnly
        {
            get => _isHostNameReadOnly;
            set => _isHostNameReadOnly = value;
        }

        [XmlElement(ElementName = "Softwares", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Type = typeof(Softwares))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Softwares Softwares
        {
            get => _softwares;
            set => _softwares = value;
        }
    }

    /// <summary>
    /// Root of the tree; XmlRoot names the document element Data.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Data", IsNullable = false)]
    public class Data
    {
        [XmlIgnore] private Devices _devices = new Devices();

        [XmlElement(ElementName = "Devices", IsNullable = false, Form = XmlSchemaForm.Qualified, Type = typeof(Devices))]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Devices Devices
        {
            get => _devices;
            set => _devices = value;
        }
    }
}
