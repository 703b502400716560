using System.Xml.Serialization;

namespace Truck.Themes
{
    /// <summary>
    /// Each attribute defaults to an empty string, which the loader treats the same as absent.
    /// </summary>
    [XmlRoot("StyleModel", IsNullable = false)]
    [System.SerializableAttribute()]
    public class StyleModel
    {
        /// <summary>
        /// theme type
        /// </summary>
        [XmlIgnore]
        private string _themeType = string.Empty;

        /// <summary>
        /// isenable
        /// </summary>
        [XmlIgnore]
        private string _isenable = string.Empty;

        /// <summary>
        /// The language
        /// </summary>
        [XmlIgnore]
        private string _language = string.Empty;

        /// <summary>
        /// The value must be a member name of ThemeManager.ThemeType.
        /// </summary>
        [XmlAttribute]
        public string ThemeType
        {
            get
            {
                return this._themeType;
            }

            set
            {
                this._themeType = value;
            }
        }

        /// <summary>
        /// The value must match a Language member name exactly, including case.
        /// </summary>
        [XmlAttribute]
        public string Language
        {
            get
            {
                return this._language;
            }

            set
            {
                this._language = value;
            }
        }
    }
}
