/*
 * Shared enums: an archive state, and aspect ratios whose Description attributes carry display
 * labels and whose XmlEnum attributes carry the serialized text.
 */
using System.ComponentModel;

namespace Lib.Common
{
    public enum ArchiveStatus
    {
        Nothing = 0,
        ToArchive = 1,
        Archived = 2,
    }

    public enum AspectRatio
    {
        /// <summary>
        /// Numbering starts at 1, so default(AspectRatio), which is 0, matches no named member.
        /// </summary>
        [Description("4:3 Letter box")]
        Aspect_4_3_Letter_box = 1,

        [Description("16:9")]
        Aspect16_9 = 2,

        [Description("4:3 Crop")]
        Aspect4_3_Crop = 3,

        [Description("2.21:1 Crop")]
        Aspect221_1_Crop = 4,
    }

    public enum AspectRatioStr
    {
        /// <summary>
        /// XmlSerializer writes "1.0", "4/3" and so on in place of the member names.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("1.0")]
        Item10,

        [System.Xml.Serialization.XmlEnumAttribute("4/3")]
        Item43,

        [System.Xml.Serialization.XmlEnumAttribute("16/9")]
        Item169,

        [System.Xml.Serialization.XmlEnumAttribute("2.21/1")]
        Item2211,
    }
}
