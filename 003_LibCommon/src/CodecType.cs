using System.ComponentModel;

namespace Lib.Common
{
    /// <summary>
    /// 编码器的类型
    /// </summary>
    public enum CodecType
    {
        /// <summary>
        /// JPEG(SD 1 HD4)
        /// </summary>
        /// <remarks>sdi了一个标清一个高清的编解码器</remarks>
        [Description("JPEG (SD 1 HD4)")]
        JPEG_SD_1_HD4          = 0,

        /// <summary>
        /// JPEG(SD4 HD1)
        /// </summary>
        /// <remarks>4个标清1个高清</remarks>
        [Description("JPEG (SD4 HD1)")]
        JPEG_SD4_HD1          = 1,

        /// <summary>
        /// MPEG2 Field
        /// </summary>
        [Description("MPEG2 Field")]
        MPEG2_Field = 2,

        /// <summary>
        /// MPEG2 Frame
        /// </summary>
        [Description("MPEG2 Frame")]
        MPEG2_Frame = 3,

        /// <summary>
        /// DNX
        /// </summary>
        [Description("DNX")]
        DNX = 4,

        /// <summary>
        /// ProRes
        /// </summary>
        [Description("ProRes")]
        ProRes = 5,

        /// <summary>
        /// DVCPRO100 Field
        /// </summary>
        [Description("DVCPRO100 fld")]
        DVCPRO100_fld = 6,

        /// <summary>
        /// DVCPRO100 Frame
        /// </summary>
        [Description("DVCPRO100 Frm")]
        DVCPRO100_Frm = 7,

        /// <summary>
        /// DVCPRO50
        /// </summary>
        [Description("DVCPRO50")]
        DVCPRO50 = 8,

        /// <summary>
        /// AVC-Intra 100 progressive
        /// </summary>
        [Description("AVC-Intra 100 progressive")]
        AVC_Intra_100_Progressive = 9,

        /// <summary>
        /// AVC-Intra 100 interlaced
        /// </summary>
        [Description("AVC-Intra 100 interlaced")]
        AVC_Intra_100_Interlaced = 10,

        /// <summary>
        /// AVC-Intra 50 progressive
        /// </summary>
        [Description("AVC-Intra 50 progressive")]
        AVC_Intra_50_Progressive = 11,

        /// <summary>
        /// AVC-Intra 50 interlaced
        /// </summary>
        [Description("AVC-Intra 50 interlaced")]
        AVC_Intra_50_Interlaced = 12,

        /// <summary>
        /// X AVC100 Field Progressive
        /// </summary>
        [Description("X AVC100 Field Progressive")]
        X_AVC100_Field_Progressive = 13,

        /// <summary>
        /// X AV100 Frame Interlaced
        /// </summary>
        [Description("X AV100 Frame Interlaced")]
        X_AV100_Frame_Interlaced = 14,

        /// <summary>
        /// X AVC50 Field Progressive
        /// </summary>
        [Description("X AVC50 Field Progressive")]
        X_AVC50_Field_Progressive = 15,

        /// <summary>
        /// X AVC50 Frame Interlaced
        /// </summary>
        [Description("X AVC50 Frame Interlaced")]
        X_AVC50_Frame_Interlaced = 16,
    }
}
