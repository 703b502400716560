/*
 * Queries WMI classes named by HardwareType and collects their properties into HardwareInfo
 * objects, either a chosen set of properties or all of them. GetHardwareInfoNormally runs four
 * fixed queries in a fixed order. GetHardwareInfoNormallyByString reads the results by list and
 * property position, so the query order and each property-name list must stay in step with the
 * indices used there. HardwareInfo holds a name plus a flat list of PropertyData and formats them
 * as "Name:value" lines. A query failure is logged, and whatever was collected before the error is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Lib.AppLog;

namespace Lib.Common
{
    public static class HardwareHelper
    {
        /// <summary>
        /// Shared logger for both query overloads; failures are written here instead of being
        /// thrown to callers.
        /// </summary>
        static readonly LogWraper _log = new LogWraper("HardwareHelper", true);

        /// <summary>
        /// 获取硬件信息
        /// </summary>
        /// <param name="hardwareType">硬件类型</param>
        /// <param name="props">属性</param>
        /// <returns>具体信息</returns>
        public static HardwareInfo GetHardwareInfo(HardwareType hardwareType, List<string> props)
        {
            HardwareInfo info = new HardwareInfo();
            info.Name = hardwareType.ToString();
            try
            {
                // The query is built from the enum member's name, so each member must match a WMI
                // class name.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardwareType);
                ManagementObjectCollection moc = searcher.Get();
                // Every returned instance adds one entry per requested name, in request order; two
                // processors queried for ["Name"] give two entries, one per processor.
                foreach (ManagementObject mo in moc)
                {
                    foreach (string prop in props)
                    {
                        info.Properties.Add(mo.Properties[prop]);
                    }
                }
            }
            catch(Exception ex) 
            {
                // Any exception, including one during enumeration, ends the loop; the partly
                // filled info is still returned.
                _log.Error("GetHardwareInfo0 failed.", ex);
                return info;
            }
            return info;
        }

        /// <summary>
        /// 获取硬件信息
        /// </summary>
        /// <param name="hardwareType">硬件类型</param>
        /// <returns>具体信息</returns>
        public static HardwareInfo GetHardwareInfo(HardwareType hardwareType)
        {
            HardwareInfo info = new HardwareInfo();
            info.Name = hardwareType.ToString();
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardwareType);
                ManagementObjectCollection moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    // Unlike the overload above, every property of every instance is added, so the
                    // instances sit back to back in one list with no separator.
                    foreach (PropertyData prop in mo.Properties)
                    {
                        info.Properties.Add(prop);
                    } 
                }
            }
            catch (Exception ex)
            {
                _log.Error("GetHardwareInfo1 failed.", ex);
                return info;
            }
            return info;
        }

        /// <summary>
        /// 得到通常关注的硬件信息
        /// </summary>
        /// <returns>列表</returns>
        public static List<HardwareInfo> GetHardwareInfoNormally()
        {
            // The four entries are added in this order: processor, computer system, operating
            // system, display configuration. GetHardwareInfoNormallyByString reads them as
            // infos[0] to infos[3].
            List<HardwareInfo> infos = new List<HardwareInfo>();
            List<string> onlyName = new List<string>();
            onlyName.Add("Name");
            infos.Add(GetHardwareInfo(HardwareType.Win32_Processor, onlyName));

            List<string> systemTypes = new List<string>();
            systemTypes.Add("UserName");
            systemTypes.Add("TotalPhysicalMemory");
            infos.Add(GetHardwareInfo(HardwareType.Win32_ComputerSystem, systemTypes));

            // Positions matter to the string report: Caption is 0, OSArchitecture 2,
            // WindowsDirectory 3 and Version 4.
            List<string> opTypes = new List<string>();
            opTypes.Add("Caption");
            opTypes.Add("MUILanguages");
            opTypes.Add("OSArchitecture");
            opTypes.Add("WindowsDirectory");
            opTypes.Add("Version");
            infos.Add(GetHardwareInfo(HardwareType.Win32_OperatingSystem, opTypes));

            List<string> cardTypes = new List<string>();
            cardTypes.Add("Caption");
            infos.Add(GetHardwareInfo(HardwareType.Win32_DisplayConfiguration, cardTypes));
            return infos;
        }

        /// <summary>
        /// 得到通常关注的硬件信息字符串
        /// </summary>
        /// <returns>信息字符串</returns>
        public static string GetHardwareInfoNormallyByString()
        {
            // Every value is taken by fixed list and property index, so each query must have
            // returned at least its first instance; when several instances exist, index 0 belongs
            // to the first.
            List<HardwareInfo> infos = GetHardwareInfoNormally();
            string info = "";
            info += "Cpu:                  " + infos[0].Properties[0].Value;
            info += "\r\n";
            // TotalPhysicalMemory is in bytes; dividing by 1024 three times gives gigabytes
            // rounded to one decimal, e.g. 17179869184 gives "16 G".
            double totalMemoryGb = System.Math.Round(double.Parse(infos[1].Properties[1].Value.ToString()) / 1024 / 1024 / 1024,1);
            info += "TotalPhysicalMemory:  " + totalMemoryGb + " G";
            info += "\r\n";
            info += "DisplayCard:          " + infos[3].Properties[0].Value;
            info += "\r\n";
            info += "OperatingSystem:      " + infos[2].Properties[0].Value + ", " + infos[2].Properties[4].Value;
            info += "\r\n";
            info += "OSArchitecture:       " + infos[2].Properties[2].Value;
            info += "\r\n";
            info += "WindowsDirectory:     " + infos[2].Properties[3].Value;
            info += "\r\n";
            info += "LoginUser:            " + infos[1].Properties[0].Value;
            info += "\r\n";
            return info;
        }
    }
    public class HardwareInfo
    {
        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list so the query methods can Add without a null check; the setter
        /// can replace it.
        /// </summary>
        private List<PropertyData> _properties = new List<PropertyData>();
        public List<PropertyData> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes one line per property: a null value leaves nothing after the colon, and an array
        /// value is joined with ", ", e.g. MUILanguages {"en-US","zh-CN"} gives
        /// "MUILanguages:en-US, zh-CN".
        /// </summary>
        public string ToPropertiesString()
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (PropertyData property in Properties)
            {
                strBuilder.Append(property.Name);
                strBuilder.Append(":");
                if (property.Value == null)
                {
                    strBuilder.AppendLine("");
                }
                else
                {
                    if (property.IsArray)
                    {
                        var joined = "";
                        var hasItems = false;
                        foreach (var item in (Array)property.Value)
                        {
                            joined += item + ", ";
                            hasItems = true;
                        }
                        // Strips the final ", "; an empty array skips this and leaves the value
                        // empty.
                        if (hasItems)
                            joined = joined.Substring(0, joined.Length - 2);
                        strBuilder.AppendLine(joined);
                    }
                    else
                    {
                        strBuilder.AppendLine(property.Value.ToString());
                    }
                }
            }
            return strBuilder.ToString();
        } 
        #endregion

        public override string ToString()
        {
            // Puts a header line with the name above the property lines.
            return string.Format("-------- [{0}] --------\r\n{1}", Name, ToPropertiesString());
        }
    }
}
