/*
 * A ResourceDictionary that records which language it holds, so the manager can find and replace
 * it among the merged dictionaries and choose its file path.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// 语言类型
    /// </summary>
    [XmlType]
    public class LanguageResource:ResourceDictionary
    {
        private LanguageType _languageType;

        /// <summary>
        /// 语言
        /// </summary>
        [DefaultValue(LanguageType.English)]
        public LanguageType LanguageType
        {
            get { return _languageType; }
            set { _languageType = value; }                    
        }
    }
}
