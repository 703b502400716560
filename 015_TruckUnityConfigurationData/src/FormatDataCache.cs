/*
 * Holds the first-level configuration parsed from FirstLevelConfigurationValues.xml in the folder
 * given by FileUnity.XmlPath. Init installs the shipped copy if none exists, checks the file
 * against its DTD through ValidateDoc, and only then deserializes it into FormatData.
 * GetFormatData runs Init on every call, so readers get the file's current content.
 * UpdateFirstLevelConfig accepts a newer version from a plugin and replaces both the in-memory
 * value and the file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Truck.Model.Configuration.XML;
using Lib.Base;

namespace Truck.Unity.Configuration.Data
{
    public class FormatDataCache
    {
        public static FormatDataCache Instance = new FormatDataCache();

        private FormatDataCache()
        {
            _firstLevelXmlFilePath = Path.Combine(FileUnity.XmlPath, "FirstLevelConfigurationValues.xml");
        }

        public static Action UpdateFirstLevelAction { get; set; }

        private FirstLevelConfiguration FormatData { get; set; }

        private bool ValidateDoc(XmlDocument doc)
        {
            bool isXmlValid = true;
            StringBuilder xmlValMsg = new StringBuilder();

            StringWriter stringwriter = new StringWriter();

            // The document is turned back into text so that an XmlReader can run the DTD check
            // while it reads.
            doc.Save(stringwriter);

            // Warnings are reported too, so a warning alone also marks the file invalid.
            XmlReaderSettings settings = new XmlReaderSettings { ProhibitDtd = false, ValidationType = ValidationType.DTD, ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings };
            settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs args)
            {
                isXmlValid = false;
                xmlValMsg.AppendLine(args.Message);
            };

            using (XmlReader xmlreader = XmlReader.Create(new StringReader(stringwriter.ToString()), settings))
            {
                try
                {
                    // Reading to the end drives validation. An exception only stops the read; the
                    // result changes only through validation events.
                    while (xmlreader.Read())
                    { }
                }
                catch (Exception)
                {
                }
            }

            if (!isXmlValid)
            {
                Logger.Error("TruckManager.log", "xml DTD error:" + xmlValMsg);
            }

            return isXmlValid;
        }

        public void Init()
        {
            try
            {
                // The copy shipped beside the program is installed on first use, as
                // FileUnity.PluginWorkingPath does for StyleConfig.xml.
                if (!File.Exists(_firstLevelXmlFilePath))
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML", "FirstLevelConfigurationValues.xml"), _firstLevelXmlFilePath);
                XmlDocument doc = new XmlDocument();
                doc.Load(_firstLevelXmlFilePath);

                // On a failed check FormatData keeps its previous value, which is null before the
                // first successful load.
                if (!ValidateDoc(doc))
                {
                    Logger.Error("TruckManager.log", "first level config values xml is not correct due to DTD validataion falied");
                    return;
                }

                string xml = File.ReadAllText(_firstLevelXmlFilePath);
                FormatData = Extension.ToObjectFromXmlInTM<FirstLevelConfiguration>(xml);
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Read First level A/V setting xml file failed, please check the xml format ", e);
            }
           
        }
 

        private readonly String _firstLevelXmlFilePath;

        public void UpdateFirstLevelConfig(string strXml, string pluginType)
        {
            if (string.IsNullOrEmpty(strXml))
                return;
            try
            {
               FirstLevelConfiguration formatxml = Extension.ToObjectFromXmlInTM<FirstLevelConfiguration>(strXml);

                // Only a strictly greater Version replaces the data, and an equal or older one is
                // ignored. While FormatData is still null this line throws, and the catch block
                // handles it.
                if (formatxml.Version.CompareTo(FormatData.Version) > 0)
                {
                    FormatData = formatxml;
                    File.WriteAllText(_firstLevelXmlFilePath, strXml, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                // The rejected XML is kept beside the main file, under a name ending in the
                // current time as a file time, and that path is written to the log.
                string usererrorsxmlpath = _firstLevelXmlFilePath + "." +DateTime.Now.ToFileTime();
                File.WriteAllText(usererrorsxmlpath, strXml, Encoding.UTF8);

                Logger.Error("TruckManager.log", string.Format("Update the First level A/V setting xml file from plugin({0}) failed, please check the xml({1}) format ",pluginType, usererrorsxmlpath), e);
            }

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public FirstLevelConfiguration GetFormatData()
        {
            // Re-reads and revalidates the file each time; if that fails, the last successfully
            // loaded data is returned.
            Init();
            return FormatData;
        }


 
    }
}
