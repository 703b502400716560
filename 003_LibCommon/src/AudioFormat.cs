namespace Lib.Common
{
    /// <summary>音频编码格式</summary>
    public enum AudioFormat
    {
        /// <summary>模拟</summary>
        Analog = 0,
        /// <summary>杜比数码</summary>
        Dolby_Digital = 1,
        /// <summary>嵌入式杜比</summary>
        Dolby_Embedded = 2,
        /// <summary>AES</summary>
        AES = 3,
        /// <summary>嵌入式</summary>
        Embedded = 4
    }
}
