namespace Lib.Common
{
    /// <summary>
    /// 二级编码器类型
    /// 似乎AVID配置一直到8级....
    /// 暂时定义一级别就够了.
    /// </summary>
    public enum CodecSubType
    {
        /// <summary>
        /// JPEG Standard
        /// </summary>
        JPEG_Standard=0,
        /// <summary>
        /// JPEG LowRes
        /// </summary>
        JPEG_LowRes=1,
        /// <summary>
        /// DNx Low Bit Rate
        /// </summary>
        Dnx_Low_Bit_Rate=2,
        /// <summary>
        /// DNx High Bit Rate
        /// </summary>
        Dnx_High_Bit_Rate=3,
        /// <summary>
        /// ProRes Standard quality
        /// </summary>
        ProRes_Standard_quality=4,
        /// <summary>
        /// ProRes High quality
        /// </summary>
        ProRes_High_quality=5,
        /// <summary>
        /// N/A
        /// </summary>
        Unkown = 6,
    }
}
