using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Truck.Themes
{
    /// <summary>
    /// The style configure xml reading and writing
    /// </summary>
    [XmlRoot("StyleConfig", IsNullable = false)]
    [Serializable]
    public class StyleConfig
    {
        /// <summary>
	    /// The style list.
	    /// </summary>
	    /// <value>
	    ///  style key defined
	    /// </value>
        [XmlIgnore]
        private List<StyleModel> styleList = new List<StyleModel>();

        /// <summary>
		/// Gets or sets the Style List
		/// </summary>
		/// <value> list  </value>
        [XmlElement("StyleModel", typeof(StyleModel), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public List<StyleModel> StyleList
        {
            // The list starts empty, so a file with no StyleModel elements gives an empty list
            // rather than null.
            get { return this.styleList; }
            set { this.styleList = value; }
        }
    }
}
